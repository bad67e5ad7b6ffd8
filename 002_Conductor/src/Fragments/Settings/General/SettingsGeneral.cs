using AndroidX.Fragment.App;

namespace Conductor.Fragments.Settings.General
{
    /// <summary>
    /// The general app settings page: MainSettingsFragment pushes it under its title. No line of the app names its
    /// content yet, so it shows nothing.
    /// </summary>
    class SettingsGeneral : Fragment
    {
    }
}
