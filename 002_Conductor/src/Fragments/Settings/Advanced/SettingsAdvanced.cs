/*
 * Builds the advanced-settings screen for the current playback device and keeps it in step with
 * the device. OnCreatePreferences first looks up every preference by key and attaches its handler.
 * It then stops if there is no current device; otherwise it loads the device's settings in the
 * background, removes the categories and items the model does not support, and fills each control
 * from the loaded values. The change handlers confirm risky changes with dialogs, turn list
 * positions into enum values and send them through the shared advancedSettings object. Switch
 * handlers read Checked before the new state is stored, so they send the negation of what they
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talvora.Core.Player;
using Talvora.Core.Player.DeviceControl;
using AndroidX.AppCompat.App;
using AndroidX.Preference;
using Conductor.Util;
using Java.Lang;

namespace Conductor.Fragments.Settings.Advanced
{
    /// <summary>
    /// A preference fragment whose controls are bound by key from the advanced-preferences XML
    /// resource. It talks to the device only through advancedSettings and, for listening mode, the
    /// player controller.
    /// </summary>
    internal class SettingsAdvanced : PreferenceFragmentCompat
    {
        /// <summary>
        /// Maps a PreferenceCategory key to the models that show that category. In
        /// UpdateCapability, every category whose collection lacks the current model is removed
        /// from the root screen. The gain-filter and MQA categories are listed inline and are kept
        /// only for Model.A20.
        /// </summary>
        private static readonly Dictionary<string, ICollection<Model>> ModelsBySupportedSettings = new Dictionary<string, ICollection<Model>>
        {
            {
                "spdif_section",
                ModelExtension.SupportSpdifMode
            },
            {
                "dsd_output_section",
                ModelExtension.SupportNativeDsd
            },
            {
                "dsd_to_pcm_section",
                ModelExtension.SupportDsdToPcm
            },
            {
                "dual_wire_section",
                ModelExtension.W
            },
            {
                "master_clock_section",
                ModelExtension.SupportMasterClock
            },
            {
                "volume_section",
                ModelExtension.A
            },
            {
                "gain_filter_section",
                new Model[] { Model.A20 }
            },
            {
                "up_sample_section",
                ModelExtension.SupportUpsample
            },
            {
                "mqa_section",
                new Model[] { Model.A20 }
            },
            {
                "analog_filter_section",
                ModelExtension.A
            },
            {
                "digital_filter_section",
                ModelExtension.A
            },
            {
                "reset_filter_section",
                ModelExtension.A
            },
            {
                "listening_mode_section",
                ModelExtension.SupportCriticalListenMode
            },
        };
        /// <summary>
        /// Stays null when there is no current device, because OnCreatePreferences returns before
        /// creating it. Every handler that uses it first checks for null and returns early.
        /// </summary>
        TalvoraAdvancedSettings advancedSettings;

        /// <summary>
        /// Taken from the current device once its settings have loaded.
        /// ListeningMode_PreferenceChange uses it only to pause playback, and skips the pause when
        /// it is null.
        /// </summary>
        private IPlayerController _talvoraController;

        /// <summary>
        /// Used as the parent from which unsupported categories are removed. UpdateCapability does
        /// nothing while this is null.
        /// </summary>
        PreferenceScreen rootPreference;
        ListPreference delay, spdif;
        SwitchPreferenceCompat fade, ravenna, dsdOutput, dsdToPcm, dualWire, masterClock, directOutput, saveLastVolumeLevel,
            a10Upsample, mqa, highSound, heavyLoad, listeningMode;

        ListPreference samplingRateW20, samplingRateW20SE, gain, dsdToPcmFilter, defaultVolumeLevel, a20Upsample,
            currentMode, digitalFilter, gainFilter;

        Preference nativeDsd, resetFilter;
        PreferenceCategory spdifSection, dsdOutputSection, dsdToPcmSection, dualWireSection, masterClockSection,
            volumeSection, upsampleSection, mqaSection, resetFilterSection, analogFilterSection, digitalFilterSection, gainFilterSection, listeningModeSection;
        /// <summary>
        /// Holds the fast/slow part of the analog filter. The high-sound and heavy-load flags are
        /// cached separately beside it, so that UpdateAnalogFilter can rebuild the whole flags
        /// value whenever any one of the three controls changes.
        /// </summary>
        private AnalogFilter currentModeFilter;
        private bool isHighSound, isHeavyLoad;

        /// <summary>
        /// Picks the string array that lists the DSD-to-PCM sampling rates. W20, DS, DSJr and
        /// DS2018 share one array, W20SE has its own, and every other model gets an empty array.
        /// The lookup reads advancedSettings.TalvoraModel, not the parameter.
        /// </summary>
        private string[] SamplingRatesForDsdToPcm(Model model)
        {
            int resId = advancedSettings.TalvoraModel switch
            {
                Model.W20 => Resource.Array.samplings_for_w20,
                Model.DS => Resource.Array.samplings_for_w20,
                Model.DSJr => Resource.Array.samplings_for_w20,
                Model.DS2018 => Resource.Array.samplings_for_w20,
                Model.W20SE => Resource.Array.samplings_for_w20se,
                _ => -1
            };

            return resId == -1 ? System.Array.Empty<string>() : Resources.GetStringArray(resId);
        }

        /// <summary>
        /// Turns the sampling-rate choice of the current model into a D2PFreq. It takes the
        /// position of the selected string in the model's rate array. This only works while each
        /// array lists its rates in the same order as the D2PFreq values.
        /// </summary>
        private D2PFreq DsdToPcmSamplingRate
        {
            get
            {
                var samplingRates = SamplingRatesForDsdToPcm(advancedSettings.TalvoraModel);
                // Reads whichever of the two sampling-rate lists belongs to the model. Models
                // without one yield an empty string, which has no position in an empty array.
                string sampling = advancedSettings.TalvoraModel switch
                {
                    Model.W20 => samplingRateW20.Value,
                    Model.DS => samplingRateW20.Value,
                    Model.DSJr => samplingRateW20.Value,
                    Model.DS2018 => samplingRateW20.Value,
                    Model.W20SE => samplingRateW20SE.Value,
                    _ => string.Empty
                };

                return (D2PFreq)System.Array.IndexOf(samplingRates, sampling);
            }
        }

        /// <summary>
        /// For W20 the filter is always reported as D2PFilter.Off, without reading the filter list.
        /// For other models the result is the position of the selected value in the
        /// dsd_to_pcm_filters array, cast to D2PFilter.
        /// </summary>
        private D2PFilter DsdToPcmFilter
        {
            get
            {
                if (advancedSettings.TalvoraModel == Model.W20)
                {
                    return D2PFilter.Off;
                }

                var filters = Resources.GetStringArray(Resource.Array.dsd_to_pcm_filters);
                return (D2PFilter)System.Array.IndexOf(filters, dsdToPcmFilter.Value);
            }
        }

        /// <summary>
        /// Returns null for W20, so SetDsdToPcmAsync gets no gain for that model. Other models get
        /// the position of the gain preference's value in dsd_to_pcm_gains, cast to D2PGain.
        /// </summary>
        private D2PGain? DsdToPcmGainIndex
        {
            get
            {
                if (advancedSettings.TalvoraModel == Model.W20)
                {
                    return null;
                }

                var gains = Resources.GetStringArray(Resource.Array.dsd_to_pcm_gains);
                return (D2PGain)System.Array.IndexOf(gains, gain.Value);
            }
        }

        /// <summary>
        /// The async void override returns to the framework at the first await, so the preference
        /// screen is already shown while the device settings load. Each handler must therefore work
        /// both before and after loading.
        /// </summary>
        public override async void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            // All FindPreference lookups below depend on this XML defining every key. A missing
            // key gives null, and the handler subscription that follows would then throw.
            AddPreferencesFromResource(Resource.Xml.commend_preference_advanced);

            rootPreference = (PreferenceScreen)FindPreference("settings_advanced");

            delay = (ListPreference)FindPreference("settings_delay");
            delay.PreferenceChange += Delay_PreferenceChange;

            fade = (SwitchPreferenceCompat)FindPreference("settings_fade");
            fade.PreferenceChange += Fade_PreferenceChange;

            ravenna = (SwitchPreferenceCompat)FindPreference("settings_ravenna");
            ravenna.PreferenceChange += Ravenna_PreferenceChange;

            spdifSection = (PreferenceCategory)FindPreference("spdif_section");
            spdif = (ListPreference)FindPreference("settings_spdif");
            spdif.PreferenceChange += Spdif_PreferenceChange;

            dsdOutputSection = (PreferenceCategory)FindPreference("dsd_output_section");
            dsdOutput = (SwitchPreferenceCompat)FindPreference("settings_dsd_output");
            dsdOutput.PreferenceChange += DsdOutput_PreferenceChange;
            nativeDsd = FindPreference("settings_native_dsd");

            dsdToPcmSection = (PreferenceCategory)FindPreference("dsd_to_pcm_section");
            dsdToPcm = (SwitchPreferenceCompat)FindPreference("settings_dsd_to_pcm");
            dsdToPcm.PreferenceChange += DsdToPcm_PreferenceChange;
            samplingRateW20 = (ListPreference)FindPreference("settings_sampling_rate_w20");
            samplingRateW20.PreferenceChange += SamplingRateW20_PreferenceChange;
            samplingRateW20SE = (ListPreference)FindPreference("settings_sampling_rate_w20se");
            samplingRateW20SE.PreferenceChange += SamplingRateW20SE_PreferenceChange;
            gain = (ListPreference)FindPreference("settings_gain");
            gain.PreferenceChange += Gain_PreferenceChange;
            dsdToPcmFilter = (ListPreference)FindPreference("settings_dsd_to_pcm_filter");
            dsdToPcmFilter.PreferenceChange += DsdToPcmFilter_PreferenceChange;

            dualWireSection = (PreferenceCategory)FindPreference("dual_wire_section");
            dualWire = (SwitchPreferenceCompat)FindPreference("settings_dual_wire");
            dualWire.PreferenceChange += DualWire_PreferenceChange;

            masterClockSection = (PreferenceCategory)FindPreference("master_clock_section");
            masterClock = (SwitchPreferenceCompat)FindPreference("settings_master_clock");
            masterClock.PreferenceChange += MasterClock_PreferenceChange;

            volumeSection = (PreferenceCategory)FindPreference("volume_section");
            directOutput = (SwitchPreferenceCompat)FindPreference("settings_volume");
            directOutput.PreferenceChange += DirectOutput_PreferenceChange;
            saveLastVolumeLevel = (SwitchPreferenceCompat)FindPreference("settings_save_last_volume_level");
            saveLastVolumeLevel.PreferenceChange += SaveLastVolumeLevel_PreferenceChange;
            defaultVolumeLevel = (ListPreference)FindPreference("settings_default_volume_level");
            defaultVolumeLevel.PreferenceChange += DefaultVolumeLevel_PreferenceChange;

            upsampleSection = (PreferenceCategory)FindPreference("up_sample_section");
            a20Upsample = (ListPreference)FindPreference("settings_a20_upsample");
            a20Upsample.PreferenceChange += A20Upsample_PreferenceChange;
            a10Upsample = (SwitchPreferenceCompat)FindPreference("settings_a10_upsample");
            a10Upsample.PreferenceChange += A10Upsample_PreferenceChange;
            mqaSection = (PreferenceCategory)FindPreference("mqa_section");
            mqa = (SwitchPreferenceCompat)FindPreference("settings_mqa");
            // The MQA switch shares the A10 upsample handler. That handler works on e.Preference
            // rather than a fixed field, so it changes whichever switch raised the event.
            mqa.PreferenceChange += A10Upsample_PreferenceChange;

            resetFilterSection = (PreferenceCategory)FindPreference("reset_filter_section");
            resetFilter = FindPreference("reset_filter");
            resetFilter.PreferenceClick += ResetFilter_PreferenceClick;
            analogFilterSection = (PreferenceCategory)FindPreference("analog_filter_section");
            currentMode = (ListPreference)FindPreference("settings_current_mode");
            currentMode.PreferenceChange += CurrentMode_PreferenceChange;
            highSound = (SwitchPreferenceCompat)FindPreference("settings_high_sound");
            highSound.PreferenceChange += HighSound_PreferenceChange;
            heavyLoad = (SwitchPreferenceCompat)FindPreference("settings_heavy_load");
            heavyLoad.PreferenceChange += HeavyLoad_PreferenceChange;
            digitalFilterSection = (PreferenceCategory)FindPreference("digital_filter_section");
            digitalFilter = (ListPreference)FindPreference("settings_digital_filter");
            digitalFilter.PreferenceChange += DigitalFilter_PreferenceChange;
            gainFilterSection = (PreferenceCategory)FindPreference("gain_filter_section");
            gainFilter = (ListPreference)FindPreference("settings_gain_filter");
            gainFilter.PreferenceChange += GainFilter_PreferenceChange;

            listeningModeSection = (PreferenceCategory)FindPreference("listening_mode_section");
            listeningMode = (SwitchPreferenceCompat)FindPreference("settings_listening_mode");
            listeningMode.PreferenceChange += ListeningMode_PreferenceChange;

            // With no current device the handlers are already attached, but advancedSettings stays
            // null. The controls then keep their XML defaults and every handler returns without
            // acting.
            var currentTalvora = TalvoraHelper.CurrentTalvora;
            if (currentTalvora == null)
            {
                return;
            }

            // advancedSettings is assigned before the load is awaited, so the null checks in the
            // handlers pass even while LoadInformation is still running.
            advancedSettings = new TalvoraAdvancedSettings(currentTalvora);
            await ActivityHelper.RunOnBackgroundWithDialog(Context, advancedSettings.LoadInformation());
            this._talvoraController = currentTalvora.Controller;

            // Capability pruning has to come after the load, because it reads the model from
            // advancedSettings. The Init calls that follow still write to preferences that have
            // been removed, which only changes objects held in fields and is harmless.
            UpdateCapability(currentTalvora.SystemSoftwareVersion);
            // The delay list drops its first entry only when the device reports the W20SE model;
            // see InitSamplingRateTime.
            InitSamplingRateTime(currentTalvora.Model == Model.W20SE);
            InitFade();
            InitRavenna();
            InitSPDIF();
            InitDsdOutput();
            InitDSDToPCM();
            InitDualWire();
            InitMasterClock();
            InitVolume();
            InitUpsample();
            InitFilters();
            InitListeningMode();
        }

        /// <summary>
        /// When the fragment is shown again, it reloads the device settings but refreshes only the
        /// dual-wire switch and its summary. The other controls keep the values from their last
        /// initialisation.
        /// </summary>
        public override async void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (advancedSettings == null)
            {
                return;
            }

            await ActivityHelper.RunOnBackgroundWithDialog(Context, advancedSettings.LoadInformation());
            InitDualWire();
        }

        /// <summary>
        /// Resets the device filters after the user confirms, then calls InitFilters so the filter
        /// controls show the values that advancedSettings now holds.
        /// </summary>
        private async void ResetFilter_PreferenceClick(object sender, Preference.PreferenceClickEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            // The dialog result is handed to the async flow through a TaskCompletionSource.
            // Because the dialog cannot be cancelled, only the two buttons can complete the task.
            // TrySetResult ignores any second completion.
            var tcs = new TaskCompletionSource<bool>();
            DialogBuilder.Create(Context)
                .SetTitle(Resource.String.warning)
                .SetMessage(Resource.String.finalization_of_filter)
                .SetPositiveButton(Resource.String.ok, (s, _e) => tcs.TrySetResult(true))
                .SetNegativeButton(Resource.String.cancel, (s, _e) => tcs.TrySetResult(false))
                .SetCancelable(false)
                .Show();

            if (!await tcs.Task) return;

            await ActivityHelper.RunOnBackgroundWithDialog(Activity, advancedSettings.ResetFilter());
            InitFilters();
        }

        /// <summary>
        /// Toggles listening mode after a confirmation whose text depends on the direction of the
        /// change. If the user cancels, the switch is written back to its old state, because the
        /// framework has already stored the new value once this async handler first awaited.
        /// </summary>
        private async void ListeningMode_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            bool currentChecked = listeningMode.Checked;
            int message = currentChecked ? Resource.String.disable_playback_destination : Resource.String.enable_playback_destination;

            var tcs = new TaskCompletionSource<bool>();
            DialogBuilder.Create(Context)
                .SetTitle(Resource.String.warning)
                .SetMessage(message)
                .SetPositiveButton(Resource.String.ok, (s, _e) => tcs.TrySetResult(true))
                .SetNegativeButton(Resource.String.cancel, (s, _e) => tcs.TrySetResult(false))
                .SetCancelable(false)
                .Show();

            if (!await tcs.Task)
            {
                listeningMode.Checked = currentChecked;
                return;
            }

            // Pausing and switching run together on a background task behind a progress dialog.
            // Playback is paused before the mode changes, and the pause is skipped when no
            // controller was set.
            await ActivityHelper.RunOnBackgroundWithDialog(Context, Task.Run(async () =>
            {
                if (_talvoraController != null)
                {
                    await _talvoraController.Pause();
                }

                await advancedSettings.SetListeningMode(!currentChecked);
            }));
        }

        /// <summary>
        /// Only the first entry of the gain-filter list means Off; any other position, including a
        /// value that is not found (-1), sends GainFilter.On. ConfigureAwait(false) lets the rest
        /// of the handler run off the UI thread, and nothing after it touches the UI.
        /// </summary>
        private async void GainFilter_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var strValue = e.NewValue.ToString();
            gainFilter.Summary = strValue;

            var filter = gainFilter.FindIndexOfValue(strValue) == 0 ? GainFilter.Off : GainFilter.On;
            await advancedSettings.SetGainFilter(filter).ConfigureAwait(false);
        }

        /// <summary>
        /// Caches the chosen fast/slow mode as an AnalogFilter by casting its list position. The
        /// position must therefore match the enum value of each mode. The full value is then
        /// rebuilt and sent.
        /// </summary>
        private async void CurrentMode_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            var strValue = e.NewValue.ToString();
            var index = currentMode.FindIndexOfValue(strValue);

            currentMode.Summary = strValue;
            currentModeFilter = (AnalogFilter)index;

            await UpdateAnalogFilter();
        }

        /// <summary>
        /// Checked still holds the value from before the change, so its negation is the new state.
        /// For example, tapping an unchecked switch reads false and caches true.
        /// </summary>
        private async void HighSound_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            isHighSound = !highSound.Checked;
            await UpdateAnalogFilter();
        }

        private async void HeavyLoad_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            isHeavyLoad = !heavyLoad.Checked;
            await UpdateAnalogFilter();
        }

        /// <summary>
        /// Combines the cached mode with the two flags. For example, the mode at position 1 with
        /// high sound on and heavy load off sends (AnalogFilter)1 | AnalogFilter.HighSound. It
        /// returns before sending when there is no device, but the fields set by the callers have
        /// already changed.
        /// </summary>
        private async Task UpdateAnalogFilter()
        {
            if (advancedSettings == null)
            {
                return;
            }

            var filter = currentModeFilter;
            if (isHighSound)
            {
                filter |= AnalogFilter.HighSound;
            }
            if (isHeavyLoad)
            {
                filter |= AnalogFilter.HeavyLoad;
            }

            await advancedSettings.SetAnalogFilter(filter);
        }

        private async void DigitalFilter_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var strValue = e.NewValue.ToString();
            digitalFilter.Summary = strValue;

            // The list position is cast directly to DigitalFilter, so the entries must be ordered
            // like the enum.
            var filter = (DigitalFilter)digitalFilter.FindIndexOfValue(strValue);
            await advancedSettings.SetDigitalFilter(filter);
        }

        /// <summary>
        /// On W20SE without user-set dual wire, ASRC_DSD512 is refused. An information dialog with
        /// only an OK button is shown, and the earlier value, read before the first await, is
        /// written back. All other choices update the summary and are sent to the device.
        /// </summary>
        private async void A20Upsample_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var oldValue = a20Upsample.Value;
            var strValue = e.NewValue.ToString();
            var upsampling = (A20Upsampling)a20Upsample.FindIndexOfValue(strValue);

            if (upsampling == A20Upsampling.ASRC_DSD512 &&
                advancedSettings.TalvoraModel == Model.W20SE &&
                !advancedSettings.UserSetDualWire)
            {
                var tcs = new TaskCompletionSource<bool>();
                DialogBuilder.Create(Context)
                    .SetTitle(Resource.String.info)
                    .SetMessage(Resource.String.need_dsd1024_pcm384_dual_wire_warning)
                    .SetPositiveButton(Resource.String.ok, (s, _e) => tcs.TrySetResult(false))
                    .Show();

                await tcs.Task;
                a20Upsample.Value = oldValue;
                return;
            }

            a20Upsample.Summary = strValue;
            await advancedSettings.SetA20Upsample(upsampling);
        }

        /// <summary>
        /// Serves both the A10 upsample and the MQA switches. Checked is the value from before the
        /// change, so a false value means the user is turning the switch on, and only that
        /// direction asks for confirmation.
        /// </summary>
        private async void A10Upsample_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var sw = (SwitchPreferenceCompat)e.Preference;
            var currentValue = sw.Checked;

            if (!currentValue)
            {
                var tcs = new TaskCompletionSource<bool>();
                DialogBuilder.Create(Context)
                    .SetTitle(Resource.String.warning)
                    .SetMessage(GetString(Resource.String.affect_hibit_stream) + "\n" + GetString(Resource.String.after_check_click_unit_power))
                    .SetPositiveButton(Resource.String.ok, (s, _e) => tcs.TrySetResult(true))
                    .SetNegativeButton(Resource.String.cancel, (s, _e) => tcs.TrySetResult(false))
                    .SetCancelable(false)
                    .Show();

                if (!await tcs.Task)
                {
                    sw.Checked = currentValue;
                    return;
                }
            }

            // The negated old value is the new state. Turning off goes straight here with no
            // dialog.
            await ActivityHelper.RunOnBackgroundWithDialog(Context, advancedSettings.SetA10Upsample(!currentValue));
        }

        /// <summary>
        /// Shows the chosen level as the summary and passes the list value on to SetVolume, which
        /// maps it to a number.
        /// </summary>
        private async void DefaultVolumeLevel_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var strValue = e.NewValue.ToString();
            defaultVolumeLevel.Summary = strValue;

            await SetVolume(advancedSettings, strValue);
        }

        /// <summary>
        /// Turning the switch on saves the last volume. Turning it off falls back to the level
        /// currently selected in the default-volume list (see SetLastVolumeLevel).
        /// </summary>
        private async void SaveLastVolumeLevel_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var currentValue = saveLastVolumeLevel.Checked;
            await SetLastVolumeLevel(advancedSettings, !currentValue);
        }

        /// <summary>
        /// Checked is still the old state. Turning direct output on requires confirmation, disables
        /// both volume controls and tells the device to use direct output. Turning it off switches
        /// to saving the last volume instead. Either path ends by having the device check its
        /// volume controller again.
        /// </summary>
        private async void DirectOutput_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var directOutputChecked = directOutput.Checked;
            if (!directOutputChecked)
            {
                var tcs = new TaskCompletionSource<bool>();
                DialogBuilder.Create(Context)
                    .SetTitle(Resource.String.warning)
                    .SetMessage(Resource.String.direct_output_confirm_message)
                    .SetPositiveButton(Resource.String.ok, (s, _e) => tcs.TrySetResult(true))
                    .SetNegativeButton(Resource.String.cancel, (s, _e) => tcs.TrySetResult(false))
                    .SetCancelable(false)
                    .Show();

                if (!await tcs.Task)
                {
                    // The change was already stored when the handler first awaited, so cancelling
                    // has to write the old value back explicitly.
                    directOutput.Checked = directOutputChecked;
                    return;
                }

                saveLastVolumeLevel.Enabled = false;
                defaultVolumeLevel.Enabled = false;

                await ActivityHelper.RunOnBackgroundWithDialog(Context, advancedSettings.SetDirectOutput());
            }
            else
            {
                await SetLastVolumeLevel(advancedSettings, true);
            }

            await ActivityHelper.RunOnBackgroundWithDialog(Context, TalvoraHelper.CurrentTalvora.CheckVolumeController());
        }

        private async Task SetLastVolumeLevel(TalvoraAdvancedSettings advancedSettings, bool @checked)
        {
            if (@checked)
            {
                saveLastVolumeLevel.Enabled = true;
                saveLastVolumeLevel.Checked = true;
                defaultVolumeLevel.Enabled = false;

                await ActivityHelper.RunOnBackgroundWithDialog(Context, advancedSettings.SaveLastVolume());
            }
            else
            {
                await SetVolume(advancedSettings, defaultVolumeLevel.Value);
            }
        }

        /// <summary>
        /// The first list position maps to 60 and every other position to 30. For example, a value
        /// at position 1 gives 30, and so does a value that is not found (-1). This matches
        /// InitVolume, which shows Volume60 at position 0 and Volume30 at position 1.
        /// </summary>
        private async Task SetVolume(TalvoraAdvancedSettings advancedSettings, string value)
        {
            var lastVolume = defaultVolumeLevel.FindIndexOfValue(value) == 0 ? 60 : 30;

            saveLastVolumeLevel.Enabled = true;
            defaultVolumeLevel.Enabled = true;

            await ActivityHelper.RunOnBackgroundWithDialog(Context, advancedSettings.SetLastVolume(lastVolume));
        }

        /// <summary>
        /// WordClockMode gets the negation of the pre-change Checked value, which is the new state
        /// of the switch.
        /// </summary>
        private async void MasterClock_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }
            var value = masterClock.Checked;
            await advancedSettings.WordClockMode(!value);
        }

        /// <summary>
        /// When turning dual wire off (isChecked is the old state, true), the two settings that
        /// need dual wire are lowered first: a DSD512 DSD-to-PCM rate becomes DSD256, and
        /// ASRC_DSD512 upsampling becomes PCM384K. Only then is the new dual-wire state sent and
        /// the settings reloaded.
        /// </summary>
        private async void DualWire_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var isChecked = dualWire.Checked;
            // The summary uses the WorkingDualWire state from before the change; the checkmark
            // already shows the new choice.
            UpdateDualWireMessage(advancedSettings?.WorkingDualWire ?? false, !isChecked);
            
            if (isChecked && advancedSettings.DsdToPcmSamplingRate == D2PFreq.DSD512)
            {
                var samplingRate = D2PFreq.DSD256;
                var samplingRates = Resources.GetStringArray(Resource.Array.samplings_for_w20se);
                // The fallback rate is selected by its enum value as a list position in the W20SE
                // list, so the samplings_for_w20se order must match D2PFreq.
                samplingRateW20SE.SetValueIndex((int)samplingRate);
                samplingRateW20SE.Summary = samplingRates[(int)samplingRate];
                await advancedSettings.SetDsdToPcmAsync(dsdToPcm.Checked, samplingRate, DsdToPcmFilter, DsdToPcmGainIndex);
            }

            if (isChecked && advancedSettings.A20Upsampling == A20Upsampling.ASRC_DSD512)
            {
                var upsampling = A20Upsampling.PCM384K;
                a20Upsample.SetValueIndex((int)upsampling);
                a20Upsample.Summary = a20Upsample.Value;
                await advancedSettings.SetA20Upsample(upsampling);
            }

            // Setting and reloading run in one background task, so the dialog stays up until the
            // refreshed state is available.
            await ActivityHelper.RunOnBackgroundWithDialog(Context, Task.Run(async () =>
            {
                await advancedSettings.SetDualWire(!isChecked);
                await advancedSettings.LoadInformation();
            }));
        }

        /// <summary>
        /// This handler reads the requested state from e.NewValue instead of negating Checked.
        /// Enabling native DSD asks for confirmation first; on cancel the switch is set back to
        /// off.
        /// </summary>
        private async void DsdOutput_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var enable = (bool)e.NewValue;
            if (enable)
            {
                var result = await DialogBuilder.ShowOkayCancelDialog(Context, Resource.String.native_dsd_output, Resource.String.native_dsd_warning);
                if (!result)
                {
                    dsdOutput.Checked = !enable;
                    return;
                }
            }

            // The switch ends up showing what the device reports as actually enabled. When an
            // enable request comes back false, an error dialog explains that native DSD is not
            // supported.
            var enabled =
                await ActivityHelper.RunOnBackgroundWithDialog(Context, advancedSettings.SetUsingNativeDsdOutputAsync(enable));
            if (enable && !enabled)
            {
                DialogBuilder.Create(Context)
                    .SetTitle(Resource.String.error)
                    .SetMessage(Resource.String.not_support_native_dsd)
                    .SetPositiveButton(Resource.String.ok, (_s, _e) => { })
                    .Show();
            }
            dsdOutput.Checked = enabled;
        }

        /// <summary>
        /// Sends the whole DSD-to-PCM configuration again, with only the filter taken from the new
        /// value. The other parts come from the current controls through the derived properties.
        /// </summary>
        private async void DsdToPcmFilter_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var enabled = dsdToPcm.Checked;
            var value = e.NewValue.ToString();
            var filter = (D2PFilter)System.Array.IndexOf(Resources.GetStringArray(Resource.Array.dsd_to_pcm_filters), value);
            dsdToPcmFilter.Summary = value;

            await advancedSettings.SetDsdToPcmAsync(enabled, DsdToPcmSamplingRate, filter, DsdToPcmGainIndex);
        }

        /// <summary>
        /// Like the filter handler, this resends the full DSD-to-PCM configuration, with the gain
        /// taken from the new value and the rest read from the current controls.
        /// </summary>
        private async void Gain_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var enabled = dsdToPcm.Checked;
            var value = e.NewValue.ToString();
            var d2pGain = (D2PGain)System.Array.IndexOf(Resources.GetStringArray(Resource.Array.dsd_to_pcm_gains), value);
            gain.Summary = value;

            await advancedSettings.SetDsdToPcmAsync(enabled, DsdToPcmSamplingRate, DsdToPcmFilter, d2pGain);
        }

        /// <summary>
        /// Both sampling-rate lists share UpdateSamplingRate and differ only in the target
        /// preference and its rate array.
        /// </summary>
        private async void SamplingRateW20SE_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var samplingRates = Resources.GetStringArray(Resource.Array.samplings_for_w20se);
            await UpdateSamplingRate(samplingRateW20SE, samplingRates, e.NewValue.ToString());
        }

        private async void SamplingRateW20_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var samplingRates = Resources.GetStringArray(Resource.Array.samplings_for_w20);
            await UpdateSamplingRate(samplingRateW20, samplingRates, e.NewValue.ToString());
        }

        /// <summary>
        /// The new rate is the position of newValue in samplingRates, cast to D2PFreq. DSD512 is
        /// refused unless the user has set dual wire: after the information dialog, the value read
        /// before the await is restored.
        /// </summary>
        private async Task UpdateSamplingRate(ListPreference target, string[] samplingRates, string newValue)
        {
            var samplingRate = (D2PFreq)System.Array.IndexOf(samplingRates, newValue);
            var isChecked = dsdToPcm.Checked;

            if (!advancedSettings.UserSetDualWire && samplingRate == D2PFreq.DSD512)
            {
                var savedValue = target.Value;

                var tcs = new TaskCompletionSource<bool>();
                DialogBuilder.Create(Context)
                    .SetTitle(Resource.String.info)
                    .SetMessage(Resource.String.need_dsd1024_pcm384_dual_wire_warning)
                    .SetPositiveButton(Resource.String.ok, (s, _e) => tcs.TrySetResult(false))
                    .Show();

                await tcs.Task;
                target.Value = savedValue;
                return;
            }

            // The summary is taken from the array at the rate's position, so the summary text
            // always matches the array entry.
            target.Summary = samplingRates[(int)samplingRate];
            // The dsdToPcm state, filter and gain are read on the UI thread before the background
            // task starts; the task then sends them and reloads the device settings.
            await ActivityHelper.RunOnBackgroundWithDialog(Context, Task.Run(async () =>
            {
                await advancedSettings.SetDsdToPcmAsync(isChecked, samplingRate, DsdToPcmFilter, DsdToPcmGainIndex);
                await advancedSettings.LoadInformation();
            }));
        }

        /// <summary>
        /// Enables or disables the rate, gain and filter controls to match the new conversion state
        /// (the negation of the old Checked), then sends the full configuration.
        /// </summary>
        private async void DsdToPcm_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var isChecked = dsdToPcm.Checked;
            UpdateCapability(!isChecked);
            await advancedSettings.SetDsdToPcmAsync(!isChecked, DsdToPcmSamplingRate, DsdToPcmFilter, DsdToPcmGainIndex);
        }

        /// <summary>
        /// Enables or disables the four sub-settings of DSD-to-PCM conversion together. It is not
        /// the same method as the UpdateCapability overload that removes unsupported preferences.
        /// </summary>
        private void UpdateCapability(bool enabled)
        {
            samplingRateW20.Enabled = enabled;
            samplingRateW20SE.Enabled = enabled;
            gain.Enabled = enabled;
            dsdToPcmFilter.Enabled = enabled;
        }

        /// <summary>
        /// Position 0 of spdif_type_values means pro mode; any other position means the other mode.
        /// InitSPDIF uses the same convention when it fills the list.
        /// </summary>
        private async void Spdif_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var value = e.NewValue.ToString();
            var valueList = Resources.GetStringArray(Resource.Array.spdif_type_values);
            var modeIndex = System.Array.IndexOf(valueList, value);
            var modePro = modeIndex == 0;

            spdif.Summary = valueList[modeIndex];

            await advancedSettings.SetSPDIFModePro(modePro);
        }

        /// <summary>
        /// Turning ravenna on only shows a warning. The dialog returns at once, and e.Handled is
        /// set to false before it does, so the change is not applied. The switch is turned on only
        /// in the OK callback, through a post delayed by 100 ms, together with the device call.
        /// Turning it off is sent directly.
        /// </summary>
        private async void Ravenna_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var ravennaChecked = ravenna.Checked;
            if (!ravennaChecked)
            {
                e.Handled = false;
                var message = GetString(Resource.String.after_check_click_unit_power) + "\nRAVENNA supports is still in beta, so if you have any issue, please report to us.";
                DialogBuilder.Create(Context)
                    .SetTitle(Resource.String.warning)
                    .SetMessage(message)
                    .SetPositiveButton(Resource.String.ok, async (_s, _e) =>
                    {
                        e.Handled = true;
                        View.PostDelayed(() => ravenna.Checked = true, 100);
                        await advancedSettings.SetRavenna(true);
                    })
                    .SetNegativeButton(Resource.String.cancel, (_s, _e) => { })
                    .Show();
            }
            else
            {
                await advancedSettings.SetRavenna(false);
            }
        }

        private async void Fade_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var value = fade.Checked;
            await advancedSettings.SetFadeIn(!value);
        }

        /// <summary>
        /// The summary comes from the entry at the position of the new value in the entry values,
        /// and the value itself is parsed as an integer. For example, "10" is sent as 10.
        /// </summary>
        private async void Delay_PreferenceChange(object sender, Preference.PreferenceChangeEventArgs e)
        {
            if (advancedSettings == null)
            {
                return;
            }

            var listPreference = (ListPreference)e.Preference;
            var entries = listPreference.GetEntries();
            var entryValues = listPreference.GetEntryValues();
            var strValue = e.NewValue.ToString();

            var index = System.Array.IndexOf(entryValues, strValue);
            delay.Summary = entries[index];

            var value = int.Parse(strValue);
            await advancedSettings.SetSamplingRateTime(value);
        }

        /// <summary>
        /// Builds the delay list in code: the values are the strings "0" to "5" and "10", paired in
        /// order with the delay_entries texts. For W20SE both lists drop their first item, so "0"
        /// cannot be chosen. If the device's current value has no entry, for example 0 on W20SE,
        /// the list is left with no selection.
        /// </summary>
        private void InitSamplingRateTime(bool isW20SE)
        {
            var entries = Resources.GetStringArray(Resource.Array.delay_entries);
            var entryValues = (new[] { 0, 1, 2, 3, 4, 5, 10 }).Select(x => x.ToString()).ToArray();

            if (isW20SE)
            {
                entries = entries.Skip(1).ToArray();
                entryValues = entryValues.Skip(1).ToArray();
            }

            delay.SetEntries(entries);
            delay.SetEntryValues(entryValues);

            var value = advancedSettings.SamplingRateTime;
            var index = System.Array.IndexOf(entryValues, value.ToString());

            if (index == -1)
            {
                return;
            }

            delay.SetValueIndex(index);
            delay.Summary = entries[index];
        }

        /// <summary>
        /// Removes what the model cannot use. First the categories listed in
        /// ModelsBySupportedSettings are removed, then the native-DSD category when the model does
        /// not support it on the given software version. The switch then removes single items
        /// inside the categories that are kept. Models without a case keep all remaining items.
        /// </summary>
        private void UpdateCapability(System.Version systemSoftwareVersion)
        {
            if (rootPreference == null)
            {
                return;
            }

            var model = advancedSettings.TalvoraModel;
            foreach (var item in ModelsBySupportedSettings)
            {
                var key = item.Key;
                if (!item.Value.Contains(model))
                {
                    rootPreference.RemovePreference(FindPreference(key));
                }
            }

            if (!model.IsSupportNativeDsd(systemSoftwareVersion))
            {
                rootPreference.RemovePreference(dsdOutputSection);
            }

            switch (model)
            {
                case Model.A10:
                case Model.A100:
                    upsampleSection.RemovePreference(a20Upsample);
                    upsampleSection.RemovePreference(FindPreference("description_a20_upsample"));
                    upsampleSection.RemovePreference(FindPreference("description_w20se_upsample"));
                    analogFilterSection.RemovePreference(highSound);
                    analogFilterSection.RemovePreference(heavyLoad);
                    break;

                case Model.A20:
                    upsampleSection.RemovePreference(a10Upsample);
                    upsampleSection.RemovePreference(FindPreference("description_w20se_upsample"));
                    upsampleSection.RemovePreference(FindPreference("description_a10_upsample"));
                    break;

                case Model.DS:
                case Model.W20:
                    dsdToPcmSection.RemovePreference(samplingRateW20SE);
                    dsdToPcmSection.RemovePreference(gain);
                    dsdToPcmSection.RemovePreference(dsdToPcmFilter);
                    dsdToPcmSection.RemovePreference(FindPreference("description_gain"));
                    break;

                case Model.DSJr:
                case Model.DS2018:
                    dsdToPcmSection.RemovePreference(samplingRateW20SE);
                    upsampleSection.RemovePreference(a10Upsample);
                    upsampleSection.RemovePreference(FindPreference("description_a10_upsample"));
                    break;

                case Model.W20SE:
                    dsdToPcmSection.RemovePreference(samplingRateW20);
                    upsampleSection.RemovePreference(a10Upsample);
                    upsampleSection.RemovePreference(FindPreference("description_a10_upsample"));
                    break;
            }
        }

        /// <summary>
        /// Marks the fade switch selectable and sets it from the loaded settings, both inside
        /// RunOnUiThread. It falls back to unchecked when there are no settings.
        /// </summary>
        private void InitFade()
        {
            Activity.RunOnUiThread(() =>
            {
                fade.Selectable = true;
                fade.Checked = advancedSettings?.FadeInOut ?? false;
            });
        }

        private void InitRavenna()
        {
            ravenna.Checked = advancedSettings?.RavennaEnabled ?? false;
        }

        /// <summary>
        /// A pro-mode device selects position 0, and any other device selects position 1. The
        /// summary text comes from the same values array.
        /// </summary>
        private void InitSPDIF()
        {
            if (advancedSettings == null)
            {
                return;
            }

            var values = Resources.GetStringArray(Resource.Array.spdif_type_values);
            if (advancedSettings.SpdifModePro)
            {
                spdif.SetValueIndex(0);
                spdif.Summary = values[0];
            }
            else
            {
                spdif.SetValueIndex(1);
                spdif.Summary = values[1];
            }
        }

        /// <summary>
        /// The summary string depends on the USB DAC's native DSD capability: null means
        /// disconnected, DSD1024 means supported, DSD512 means limited, and any other value is
        /// unknown. The capability's integer value is passed as the format argument, or null when
        /// there is none.
        /// </summary>
        private void InitDsdOutput()
        {
            if (advancedSettings == null)
            {
                return;
            }

            dsdOutput.Checked = advancedSettings.UsingNativeDsdOutput;
            var capability = advancedSettings.NativeDsdCapabilityForUsbDac;
            var resId = capability switch
            {
                null => Resource.String.usb_dac_disconnected,
                NativeDsdCapability.DSD1024 => Resource.String.native_dsd_capability_supported,
                NativeDsdCapability.DSD512 => Resource.String.native_dsd_capability_limited,
                _ => Resource.String.unknown
            };
            nativeDsd.Summary = GetString(resId, capability.HasValue ? (Java.Lang.Object)(int)capability.Value : null);
        }

        /// <summary>
        /// Sets the conversion switch and enables its sub-settings to match. It then stops for
        /// models with an empty rate array. Otherwise the stored rate's enum value picks both the
        /// list position and the summary in that model's array. Filter and gain are filled only for
        /// DSJr, DS2018 and W20SE, which are the models that keep those items in UpdateCapability.
        /// </summary>
        private void InitDSDToPCM()
        {
            if (advancedSettings == null)
            {
                return;
            }

            var enabled = advancedSettings.SupportDsdToPcmConversion;
            dsdToPcm.Checked = enabled;
            UpdateCapability(enabled);

            var model = advancedSettings.TalvoraModel;
            var samplingRates = SamplingRatesForDsdToPcm(model);
            if (samplingRates.Length == 0)
            {
                return;
            }

            var value = (int)advancedSettings.DsdToPcmSamplingRate;
            if (model == Model.W20 || model == Model.DS || model == Model.DSJr || model == Model.DS2018)
            {
                samplingRateW20.SetValueIndex(value);
                samplingRateW20.Summary = samplingRates[value];
            }
            else if (model == Model.W20SE)
            {
                samplingRateW20SE.SetValueIndex(value);
                samplingRateW20SE.Summary = samplingRates[value];
            }

            if (model == Model.DSJr || model == Model.DS2018 || model == Model.W20SE)
            {
                var filters = Resources.GetStringArray(Resource.Array.dsd_to_pcm_filters);
                var filter = (int)advancedSettings.DsdToPcmFilter;
                dsdToPcmFilter.SetValueIndex(filter);
                dsdToPcmFilter.Summary = filters[filter];

                var gains = Resources.GetStringArray(Resource.Array.dsd_to_pcm_gains);
                var gainValue = (int)advancedSettings.DsdToPcmGain;
                gain.SetValueIndex(gainValue);
                gain.Summary = gains[gainValue];
            }
        }

        /// <summary>
        /// With no settings, both flags are false, so the switch is unchecked and shows the summary
        /// for dual wire not being active.
        /// </summary>
        private void InitDualWire()
        {
            var isWorkingDualWire = advancedSettings?.WorkingDualWire ?? false;
            var isUserSetDualWire = advancedSettings?.UserSetDualWire ?? false;
            UpdateDualWireMessage(isWorkingDualWire, isUserSetDualWire);
        }

        /// <summary>
        /// The checkmark follows the user's choice, while the summary follows whether dual wire is
        /// actually working, so the two can differ.
        /// </summary>
        private void UpdateDualWireMessage(bool isWorkingDualWire, bool userSetDualWire)
        {
            dualWire.Checked = userSetDualWire;

            if (isWorkingDualWire)
            {
                dualWire.SetSummary(Resource.String.preference_dual_wire_summary);
            }
            else
            {
                dualWire.SetSummary(Resource.String.preference_dual_wire_not_summary);
            }
        }

        /// <summary>
        /// The checkmark shows the user's word-clock choice. The summary shows the locked rate
        /// divided by 1000, for example 44100 becomes 44.1, followed on a new line by the match or
        /// mismatch text. When the clock is not locked, the summary shows the no-sync text instead.
        /// </summary>
        private void InitMasterClock()
        {
            if (advancedSettings == null)
            {
                return;
            }

            masterClock.Checked = advancedSettings.UserSetWordClock;

            string value;

            if (advancedSettings.WorkingClockLocked)
            {
                var clock = advancedSettings.WorkingClockRate / 1000.0;
                value = Context.GetString(Resource.String.word_clock_working_value_x, clock);

                var matchString = Context.GetString(advancedSettings.WorkingClockMatched
                    ? Resource.String.match
                    : Resource.String.mismatch);
                value = $"{value}\n{matchString}";
            }
            else
            {
                value = Context.GetString(Resource.String.word_clock_no_sync);
            }

            masterClock.Summary = value;
        }

        /// <summary>
        /// Maps the stored volume mode onto the three volume controls. Both LastSaved and
        /// DirectOutput select position 0 of the default level, Volume30 selects position 1, and
        /// Volume60 selects position 0. With no settings, no case matches and the controls keep
        /// their XML state.
        /// </summary>
        private void InitVolume()
        {
            var values = Resources.GetStringArray(Resource.Array.volume_values);

            switch (advancedSettings?.A10Volume)
            {
                case A10Volume.LastSaved:
                    directOutput.Checked = false;
                    saveLastVolumeLevel.Checked = true;
                    defaultVolumeLevel.Enabled = false;
                    defaultVolumeLevel.SetValueIndex(0);
                    defaultVolumeLevel.Summary = values[0];
                    break;

                case A10Volume.Volume30:
                    directOutput.Checked = false;
                    saveLastVolumeLevel.Checked = false;
                    defaultVolumeLevel.Enabled = true;
                    defaultVolumeLevel.SetValueIndex(1);
                    defaultVolumeLevel.Summary = values[1];
                    break;

                case A10Volume.Volume60:
                    directOutput.Checked = false;
                    saveLastVolumeLevel.Checked = false;
                    defaultVolumeLevel.Enabled = true;
                    defaultVolumeLevel.SetValueIndex(0);
                    defaultVolumeLevel.Summary = values[0];
                    break;

                case A10Volume.DirectOutput:
                    directOutput.Checked = true;
                    saveLastVolumeLevel.Enabled = false;
                    defaultVolumeLevel.Enabled = false;
                    defaultVolumeLevel.SetValueIndex(0);
                    defaultVolumeLevel.Summary = values[0];
                    break;
            }
        }

        /// <summary>
        /// A20, W20SE and the DS models get their own option arrays, each used for both the entries
        /// and the values, so the summary can show Value directly. The stored upsampling mode's
        /// enum value is used as the list position. The A10 and MQA switches both show the same
        /// Upsampling flag.
        /// </summary>
        private void InitUpsample()
        {
            if (advancedSettings == null)
            {
                return;
            }

            var model = advancedSettings.TalvoraModel;

            switch (model)
            {
                case Model.A20:
                    a20Upsample.SetEntries(Resource.Array.a20_upsample_options);
                    a20Upsample.SetEntryValues(Resource.Array.a20_upsample_options);
                    break;
                case Model.W20SE:
                    a20Upsample.SetEntries(Resource.Array.w20i2s_upsample_options);
                    a20Upsample.SetEntryValues(Resource.Array.w20i2s_upsample_options);
                    break;
                case Model.DSJr:
                case Model.DS2018:
                    a20Upsample.SetEntries(Resource.Array.ds_upsample_options);
                    a20Upsample.SetEntryValues(Resource.Array.ds_upsample_options);
                    break;
            }

            var upsampling = advancedSettings.A20Upsampling;
            a20Upsample.SetValueIndex((int)upsampling);
            a20Upsample.Summary = a20Upsample.Value;
            a10Upsample.Checked = advancedSettings.Upsampling;
            mqa.Checked = advancedSettings.Upsampling;
        }

        /// <summary>
        /// A10, A100 and A20 load their own option arrays in code; other models keep the entries
        /// from XML. Only A20 fills the gain filter, where position 0 means Off and position 1
        /// means On. The fast/slow mode and the two flags are then split out of the stored
        /// AnalogFilter.
        /// </summary>
        private void InitFilters()
        {
            if (advancedSettings == null)
            {
                return;
            }

            var model = advancedSettings.TalvoraModel;
            AnalogFilter analogFilter;
            DigitalFilter digitalFilter;

            switch (model)
            {
                case Model.A10:
                case Model.A100:
                    var analogEntries = Resource.Array.analog_filter_w20_options;
                    var digitalEntries = Resource.Array.digital_filter_w20_options;
                    currentMode.SetEntries(analogEntries);
                    currentMode.SetEntryValues(analogEntries);
                    this.digitalFilter.SetEntries(digitalEntries);
                    this.digitalFilter.SetEntryValues(digitalEntries);
                    break;

                case Model.A20:
                    var analogEntriesDs = Resource.Array.analog_filter_ds_options;
                    var digitalEntriesDs = Resource.Array.digital_filter_ds_options;
                    var gainFilterEntries = Resource.Array.gain_filter_options;
                    currentMode.SetEntries(analogEntriesDs);
                    currentMode.SetEntryValues(analogEntriesDs);
                    this.digitalFilter.SetEntries(digitalEntriesDs);
                    this.digitalFilter.SetEntryValues(digitalEntriesDs);
                    this.gainFilter.SetEntries(gainFilterEntries);
                    this.gainFilter.SetEntryValues(gainFilterEntries);
                    var gainFilterValue = advancedSettings.GainFilter == GainFilter.Off ? 0 : 1;
                    this.gainFilter.SetValueIndex(gainFilterValue);
                    this.gainFilter.Summary = this.gainFilter.Value;
                    break;

            }

            analogFilter = advancedSettings.AnalogFilter;
            // Masking keeps only the fast/slow part, and its enum value becomes the list position.
            // The high-sound and heavy-load flags are cached in the fields as well as set on the
            // switches, so UpdateAnalogFilter can combine them later.
            currentModeFilter = analogFilter & AnalogFilter.FastSlowMask;
            currentMode.SetValueIndex((int)currentModeFilter);
            currentMode.Summary = currentMode.Value;
            highSound.Checked = isHighSound = analogFilter.HasFlag(AnalogFilter.HighSound);
            heavyLoad.Checked = isHeavyLoad = analogFilter.HasFlag(AnalogFilter.HeavyLoad);

            // The stored digital filter's enum value is used directly as the list position,
            // matching the cast in DigitalFilter_PreferenceChange.
            digitalFilter = advancedSettings.DigitalFilter;
            this.digitalFilter.SetValueIndex((int)digitalFilter);
            this.digitalFilter.Summary = this.digitalFilter.Value;
        }

        /// <summary>
        /// The switch shows the stored listening mode, or unchecked when there are no settings.
        /// </summary>
        private void InitListeningMode()
        {
            listeningMode.Checked = advancedSettings?.IsListeningMode ?? false;
        }
    }
}
