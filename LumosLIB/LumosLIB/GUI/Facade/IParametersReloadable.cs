/*
 * Lets an object be told, through a single method, to reload its parameters.
 */
namespace LumosLIB.GUI.Facade
{
    public interface IParametersReloadable
    {
        void reloadParameters();
    }
}
