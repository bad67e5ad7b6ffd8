/*
 * Whenever a preference screen is assigned, turns off the reserved icon space on its top-level
 * entries so titles are not indented. Preferences nested inside categories are not reached by this
 * loop.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;
using Java.Lang;
using AndroidX.Preference;

namespace Conductor.Fragments.Settings
{
    abstract class WrapPreferenceFragmentCompat : PreferenceFragmentCompat
    {
        public override PreferenceScreen PreferenceScreen
        {
            get => base.PreferenceScreen;
            set
            {
                base.PreferenceScreen = value;

                if (PreferenceScreen != null)
                {
                    var preferenceCount = PreferenceScreen.PreferenceCount;

                    for (int i = 0; i < preferenceCount; i++)
                        PreferenceScreen.GetPreference(i).IconSpaceReserved = false;
                }
            }
        }
    }
}
