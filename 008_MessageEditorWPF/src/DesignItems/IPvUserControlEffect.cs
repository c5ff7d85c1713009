/*
 * Contract for an item holding a settable WPF Effect, plus the monochrome flag.
 */
using MessageEditor_WPF.AnimationItems;

namespace MessageEditor_WPF.DesignItems
{
    public interface IPvUserControlEffect : IPvMonochrome
    {
        System.Windows.Media.Effects.Effect MyEffect { get; set; }
    }
}
