/*
 * Animated element driven by a Storyboard, with start, pause, resume and stop.
 */
namespace Ixtelin.Toolkit.Controls
{
    using System.Windows.Media.Animation;

    public interface ISprite
    {
        void Pause();
        void Resume();
        void Start(Storyboard story);
        void Stop();
    }
}
