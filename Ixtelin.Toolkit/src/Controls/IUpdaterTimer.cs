/*
 * Timer service with which ITimerUpdater instances are registered and unregistered.
 */
namespace Ixtelin.Toolkit.Controls
{

    public interface IUpdaterTimer
    {
        void RegisterTimerUpdater(ITimerUpdater updater);
        void UnregisterTimerUpdater(ITimerUpdater updater);
    }
}
