/*
 * Five rotation anchor choices, four corners and Center, numbered 0 to 4.
 */
namespace MessageEditor_WPF
{
    public enum RotateCorner
    {
        TopLeft = 0,
        TopRight = 1,
        BottomLeft = 2,
        BottomRight = 3,
        Center = 4,
    }
}
