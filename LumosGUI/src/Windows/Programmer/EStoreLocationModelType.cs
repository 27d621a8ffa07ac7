/*
 * Values a store location model reports through ModelType: add, update, replace or remove.
 */
namespace Lumos.GUI.Windows.Programmer
{
    public enum EStoreLocationModelType
    {
        ADD,
        UPDATE,
        REPLACE,
        REMOVE,
    }
}
