/*
 * Selects between two string format choices: GenericDefault or GenericTypographic.
 */
namespace RenviTix
{
    public enum StringFormatEnum
    {
        GenericDefault,
        GenericTypographic,
    }
}
