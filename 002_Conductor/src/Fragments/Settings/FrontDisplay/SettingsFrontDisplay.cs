using AndroidX.Fragment.App;

namespace Conductor.Fragments.Settings.FrontDisplay
{
    /// <summary>
    /// The front display page: MainSettingsFragment pushes it under its title. No line of the app names its
    /// content yet, so it shows nothing.
    /// </summary>
    class SettingsFrontDisplay : Fragment
    {
    }
}
