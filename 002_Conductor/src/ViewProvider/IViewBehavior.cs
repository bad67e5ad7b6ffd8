/*
 * Declares hooks for when a handle is grabbed or released and when scrolling starts or finishes.
 */
namespace Conductor.ViewProvider
{
    public interface IViewBehavior
    {
        void OnHandleGrabbed();

        void OnHandleReleased();

        void OnScrollStarted();

        void OnScrollFinished();
    }
}
