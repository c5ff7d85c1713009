/*
 * A Timeline subclass with no behavior of its own; CreateInstanceCore returns a fresh
 * NullAnimation so cloning and freezing work.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace MessageEditor_WPF.AnimationItems
{
public class NullAnimation : Timeline
    {
        public NullAnimation()
            : base() { }
        protected override Freezable CreateInstanceCore()
        {
            return new NullAnimation();
        }
    }
}
