/*
 * Two colour choices, Primary and Secondary, with explicit values 1 and 2.
 */
namespace PrinterSupport
{
    public enum EpsonColors
    {
        Primary = 1,
        Secondary = 2
    }
}
