using AndroidX.Fragment.App;

namespace Conductor.Fragments.Settings.Scanner
{
    /// <summary>
    /// The library scan page: MainSettingsFragment pushes it under its title. No line of the app names its
    /// content yet, so it shows nothing.
    /// </summary>
    class SettingsScanner : Fragment
    {
    }
}
