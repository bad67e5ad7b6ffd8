using Android.App;
using AndroidX.AppCompat.App;

namespace Conductor.Fragments.Settings.NAS
{
    /// <summary>
    /// The network storage page, started by MainSettingsFragment; it opens under the title of its
    /// menu entry and shows nothing yet.
    /// </summary>
    [Activity(Label = "Network storage")]
    class SettingsNASList : AppCompatActivity
    {
    }
}
