/*
 * Kinds of live value an item can show; Date is 0, the default.
 */
namespace MessageEditor_WPF.DesignItems
{
    public enum LiveDataTypes
    {
        Date,
        Time,
        Temperature
    }
}
