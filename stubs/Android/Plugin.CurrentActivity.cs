// Stand-in for Plugin.CurrentActivity.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            /// <summary>
            /// A plain property here that holds only what is assigned, whereas the plugin sets it
            /// itself from activity lifecycle callbacks once initialized.
            /// </summary>
            public Activity Activity { get; set; }
        }
    }
}
