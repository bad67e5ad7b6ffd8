using AndroidX.Fragment.App;

namespace Conductor.Fragments.Settings.Upgrade
{
    /// <summary>
    /// The software update page: MainSettingsFragment pushes it under its title. No line of the app names its
    /// content yet, so it shows nothing.
    /// </summary>
    class SettingsUpgrade : Fragment
    {
    }
}
