using AndroidX.Fragment.App;

namespace Conductor.Fragments.Settings.FileShare
{
    /// <summary>
    /// The file sharing page: MainSettingsFragment pushes it under its title. No line of the app names its
    /// content yet, so it shows nothing.
    /// </summary>
    class SettingsTalvoraFileShare : Fragment
    {
    }
}
