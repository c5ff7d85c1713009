/*
 * Easing choices; each numeric value doubles as a combo-box index and lookup index.
 */
namespace MessageEditor_WPF.AnimationItems
{
    public enum StoryboardConfigurationEasing
    {
        ExtremeAcceleration = 0,
        Acceleration = 1,
        None = 2,
        Deceleration = 3,
        ExtremeDeceleration = 4,
    }
}
