/*
 * Speed choices; each numeric value doubles as a combo-box index and duration lookup index.
 */
namespace MessageEditor_WPF.AnimationItems
{
    public enum StoryboardConfigurationSpeeds
    {
        Slow = 0,
        Normal = 1,
        Fast = 2,
        Extreme = 3,
    }
}
