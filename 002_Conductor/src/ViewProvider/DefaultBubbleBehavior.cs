/*
 * Links a scroller bubble to a VisibilityAnimationManager, showing it while the handle is held and
 * starting its delayed hide on release.
 */
namespace Conductor.ViewProvider
{
    class DefaultBubbleBehavior : IViewBehavior
    {
        private VisibilityAnimationManager animationManager;

        public DefaultBubbleBehavior(VisibilityAnimationManager animationManager)
        {
            this.animationManager = animationManager;
        }

        public void OnHandleGrabbed()
        {
            animationManager.Show();
        }

        public void OnHandleReleased()
        {
            animationManager.Hide();
        }

        /// <summary>
        /// The bubble's visibility follows only the handle, so scroll start and end are ignored.
        /// </summary>
        public void OnScrollFinished()
        {
            //nothing to do
        }

        public void OnScrollStarted()
        {
            //nothing to do
        }
    }
}
