/*
 * Edits the browser's library filter: how recently items were added, DSD rates, sampling rates
 * read as PCM or MQA, bit width and a rating range. OnCreate binds the widgets and then calls
 * LoadFilterInformation, which copies BrowserFragment.Instance.Filter into the old* fields and the
 * widgets. The click handlers keep the DSD, sampling-rate and bit-width groups from contradicting
 * one another. UpdateNewFilterStatus rebuilds the new* fields from the widgets. OnBackPressed
 * compares them with the old* fields before leaving, and Apply_Click sends them to the fragment.
 * RangeBarChangeListener feeds slider moves into NewRatingFilter, and ChipExtensions map chips to
 * positions.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Talvora.Core;
using Talvora.Core.Contents;
using Conductor.Components.RangeBar;
using Conductor.Fragments;
using Conductor.Util;
using Google.Android.Material.Chip;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using static Android.Views.View;
using Chip = Google.Android.Material.Chip.Chip;

namespace Conductor.Activities
{
    [Activity(Label = "FilterActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class FilterActivity : TalvoraBaseActivity
    {
        // -- Constants --
        private static readonly int[] RecentlyAddedValues = {1, 3, 7, 15, 30, 45};

        // -- Fields --
        private ImageView close;

        /// <summary>
        /// Chip positions line up with RecentlyAddedValues, so the chip at index i stands for
        /// RecentlyAddedValues[i] days.
        /// </summary>
        private ChipGroup recentlyAdded;

        private ToggleButton dsd64;
        private ToggleButton dsd128;
        private ToggleButton dsd256;
        private ToggleButton dsd512;
        private ToggleButton dsdNon;

        private CheckBox selectAll;
        private CheckBox sampling44_1kHz;
        private CheckBox sampling88_2kHz;
        private CheckBox sampling176_4kHz;
        private CheckBox sampling352_8kHz;
        private CheckBox sampling48kHz;
        private CheckBox sampling96kHz;
        private CheckBox sampling192kHz;
        private CheckBox sampling384kHz;

        private ToggleButton bitAll;
        private ToggleButton bit16;
        private ToggleButton bit24;
        private ToggleButton bitMQA;

        private RangeBar ratingSlider;
        
        /// <summary>
        /// The lists group the buttons of each section so handlers can clear or test a whole
        /// section at once. OnCreate replaces these empty instances with the real views.
        /// </summary>
        private List<ToggleButton> dsdFilter = new List<ToggleButton>();
        private List<CheckBox> samplingRateFilter = new List<CheckBox>();
        private List<ToggleButton> bitWidthFilter = new List<ToggleButton>();

        private Button apply;

        /// <summary>
        /// The old* members hold the filter as loaded, and the new* members hold what the widgets
        /// show when last read. CheckingChanges compares the two sets; -1 means no recently-added
        /// limit.
        /// </summary>
        private int oldDayFilter = -1;
        /// <summary>
        /// Replaced in LoadFilterInformation by the fragment's current rating range. The
        /// OneStar..NotRated pair is the full slider span, which Apply_Click treats as no rating
        /// filter.
        /// </summary>
        public Talvora.Core.Contents.RatingFilterRange oldRatingFilter = new Talvora.Core.Contents.RatingFilterRange(RatingFilter.OneStar, RatingFilter.NotRated);
        private AudioPropertyFilter oldAudioFilter;
        
        private int newDayFilter = -1;
        /// <summary>
        /// Written both by RangeBarChangeListener on every pin move and by UpdateNewFilterStatus,
        /// so it can change before Apply is pressed.
        /// </summary>
        public Talvora.Core.Contents.RatingFilterRange NewRatingFilter { get; set; } = Talvora.Core.Contents.RatingFilterRange.All;
        private AudioPropertyFilter newAudioFilter;

        // -- Lifecycle --
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_filter);

            close = FindViewById<ImageView>(Resource.Id.close);
            close.Click += Close_Click;

            recentlyAdded = FindViewById<ChipGroup>(Resource.Id.recentlyAdded);
            // Labels each chip with a pluralised day count taken from RecentlyAddedValues by
            // position. The group must not hold more chips than that array has values. For
            // example, chip 2 gets the value 7.
            foreach(var (c, i) in recentlyAdded.Children().Select((x, i) => (x, i)))
            {
                var value = RecentlyAddedValues[i];
                c.Text = this.Resources.GetQuantityString(Resource.Plurals.day, value, value);
            }
            
            dsd64 = FindViewById<ToggleButton>(Resource.Id.dsd64);
            dsd128 = FindViewById<ToggleButton>(Resource.Id.dsd128);
            dsd256 = FindViewById<ToggleButton>(Resource.Id.dsd256);
            dsd512 = FindViewById<ToggleButton>(Resource.Id.dsd512);
            dsdNon = FindViewById<ToggleButton>(Resource.Id.dsdNon);
            // Every DSD button, dsdNon included, shares one handler. Dsd_OnClick tells them apart
            // by reference.
            dsdFilter = new List<ToggleButton> { dsd64, dsd128, dsd256, dsd512, dsdNon };
            dsdFilter.ForEach(button => button.Click += Dsd_OnClick);
                
            selectAll = FindViewById<CheckBox>(Resource.Id.selectAll);
            selectAll.Click += SelectAll_Click;

            sampling44_1kHz = FindViewById<CheckBox>(Resource.Id.sampling44_1kHz);
            sampling88_2kHz = FindViewById<CheckBox>(Resource.Id.sampling88_2kHz);
            sampling176_4kHz = FindViewById<CheckBox>(Resource.Id.sampling176_4kHz);
            sampling352_8kHz = FindViewById<CheckBox>(Resource.Id.sampling352_8kHz);
            sampling48kHz = FindViewById<CheckBox>(Resource.Id.sampling48kHz);
            sampling96kHz = FindViewById<CheckBox>(Resource.Id.sampling96kHz);
            sampling192kHz = FindViewById<CheckBox>(Resource.Id.sampling192kHz);
            sampling384kHz = FindViewById<CheckBox>(Resource.Id.sampling384kHz);
            samplingRateFilter = new List<CheckBox>()
            {
                sampling44_1kHz, sampling88_2kHz, sampling176_4kHz, sampling352_8kHz,
                sampling48kHz, sampling96kHz, sampling192kHz, sampling384kHz
            };
            samplingRateFilter.ForEach(button => button.Click += SamplingRate_OnClick);

            bitAll = FindViewById<ToggleButton>(Resource.Id.bitAll);
            bit16 = FindViewById<ToggleButton>(Resource.Id.bit16);
            bit24 = FindViewById<ToggleButton>(Resource.Id.bit24);
            bitMQA = FindViewById<ToggleButton>(Resource.Id.bitMQA);
            bitWidthFilter = new List<ToggleButton>{bitAll, bit16, bit24, bitMQA};
            bitWidthFilter.ForEach(button => button.Click += BitWidth_OnClick);
                
            ratingSlider = FindViewById<RangeBar>(Resource.Id.ratingSlider);
            // The listener holds this activity so slider moves can update NewRatingFilter
            // directly.
            ratingSlider.setOnRangeBarChangeListener(new RangeBarChangeListener() {FilterActivity = this});

            apply = FindViewById<Button>(Resource.Id.apply);
            apply.Click += Apply_Click;

            // Must run last, because it writes into every widget bound above.
            LoadFilterInformation();
        }

        // -- Initializer --
        private void LoadFilterInformation()
        {
            var filter = BrowserFragment.Instance.Filter;

            oldDayFilter = filter.AddedDateFilter;
            // Array.IndexOf gives -1 when the stored day count is not one of RecentlyAddedValues,
            // such as the default -1. GetChildAt(-1) returns null, so no chip is checked in that
            // case.
            var index = Array.IndexOf(RecentlyAddedValues, oldDayFilter);
            var chip = (Chip) recentlyAdded.GetChildAt(index);
            if(chip != null)
                chip.Checked = true;
            
            oldAudioFilter = filter.AudioPropertyFilter;
            dsd64.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Dsd64);
            dsd128.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Dsd128);
            dsd256.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Dsd256);
            dsd512.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Dsd512);
            dsdNon.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.DsdNon);

            // The same eight checkboxes serve both PCM and MQA rates. Any MQA rate flag decides
            // which family the boxes show.
            var mqa = oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_44k) ||
                 oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_88k) ||
                 oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_176k) ||
                 oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_352k) ||
                 oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_48k) ||
                 oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_96k) ||
                 oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_192k) ||
                 oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_384k);
            
            if (mqa)
            {
                selectAll.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.All_Mqa);
                sampling44_1kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_44k);
                sampling88_2kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_88k);
                sampling176_4kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_176k);
                sampling352_8kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_352k);
                sampling48kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_48k);
                sampling96kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_96k);
                sampling192kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_192k);
                sampling384kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Mqa_384k);
            }
            else
            {
                selectAll.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.All_Pcm);
                sampling44_1kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Pcm_44k);
                sampling88_2kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Pcm_88k);
                sampling176_4kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Pcm_176k);
                sampling352_8kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Pcm_352k);
                sampling48kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Pcm_48k);
                sampling96kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Pcm_96k);
                sampling192kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Pcm_192k);
                sampling384kHz.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Pcm_384k);
            }

            // Overrides the value set in the branch above, so select-all ends checked only when
            // all eight rate boxes are checked.
            selectAll.Checked = sampling44_1kHz.Checked && sampling88_2kHz.Checked && sampling176_4kHz.Checked && sampling352_8kHz.Checked && sampling48kHz.Checked && sampling96kHz.Checked && sampling192kHz.Checked && sampling384kHz.Checked;
            
            oldRatingFilter = filter.RatingFilter;
            // Slider pins use positions 0 to 5. GetIndex maps OneStar to 0 and NotRated to 5.
            ratingSlider.mLeftIndex = GetIndex(oldRatingFilter.Item1);
            ratingSlider.mRightIndex = GetIndex(oldRatingFilter.Item2);
            
            // The bit-width buttons act like one choice. The first match wins and returns, so
            // later buttons keep their layout state. 16-bit and 24-bit are shown only when DsdNon
            // is off, because DsdNon drives the "all" button at the end.
            bit16.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Bit16) && !oldAudioFilter.HasFlag(AudioPropertyFilter.DsdNon);
            if (bit16.Checked)
                return;

            bit24.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.Bit24) && !oldAudioFilter.HasFlag(AudioPropertyFilter.DsdNon);
            if (bit24.Checked)
                return;

            bitMQA.Checked = mqa;
            if (bitMQA.Checked)
                return;
            
            bitAll.Checked = oldAudioFilter.HasFlag(AudioPropertyFilter.DsdNon);
        }
        
        // -- Member Functions --
        private bool CheckingChanges() =>
            false ||
            oldDayFilter != newDayFilter ||
            oldAudioFilter != newAudioFilter ||
            oldRatingFilter.Item1 != NewRatingFilter.Item1 ||
            oldRatingFilter.Item2 != NewRatingFilter.Item2;

        /// <summary>
        /// The close icon goes through the same unsaved-changes check as the back key.
        /// </summary>
        private void Close_Click(object sender, EventArgs e)
        {
            OnBackPressed();
        }

        public override void OnBackPressed()
        {
            // The new* fields are refreshed from the widgets first, because only the rating is
            // kept current while editing.
            UpdateNewFilterStatus();

            if (CheckingChanges())
            {
                // Positive leaves without applying and drops the edits. Negative does nothing, so
                // the activity stays open.
                DialogBuilder.Create(this)
                    .SetTitle(Resource.String.alert)
                    .SetMessage(Resource.String.filter_desc)
                    .SetPositiveButton(Resource.String.okay, (_s, _e) =>
                    {
                        base.OnBackPressed();
                    })
                    .SetNegativeButton(Resource.String.dialog_cancel, (_s, _e) => { })
                    .Show();
            }
            else
                base.OnBackPressed();
        }

        private void Dsd_OnClick(object sender, EventArgs e)
        {
            if (!(sender is ToggleButton toggleButton))
                return;

            // Choosing any of the four DSD rates excludes DsdNon.
            if (toggleButton == dsd64 || toggleButton == dsd128 || toggleButton == dsd256 || toggleButton == dsd512)
            {
                if (dsd64.Checked || dsd128.Checked || dsd256.Checked || dsd512.Checked)
                {
                    dsdNon.Checked = false;
                }
            }
            
            if (toggleButton == dsdNon)
            {
                // Turning DsdNon on clears the four DSD rates and every bit-width button, and then
                // checks bitAll again. The loop includes bitAll, which is why it is set
                // afterwards. Turning DsdNon off also unchecks bitAll.
                if (dsdNon.Checked)
                {
                    dsd64.Checked = false;
                    dsd128.Checked = false;
                    dsd256.Checked = false;
                    dsd512.Checked = false;
                    
                    foreach (var bitButton in bitWidthFilter)
                    {
                        bitButton.Checked = false;
                    }
                    
                    bitAll.Checked = true;
                }
                else
                {
                    bitAll.Checked = false;
                }
                return;
            }
            
            // A DSD rate that was just checked clears all sampling-rate boxes and bit-width
            // buttons, so DSD and PCM/MQA choices do not mix. Unchecking it leaves the other
            // sections alone.
            if (toggleButton.Checked)
            {
                selectAll.Checked = false;
                samplingRateFilter.ForEach(button => button.Checked = false);
                bitWidthFilter.ForEach(button => button.Checked = false);
            }
        }

        private void SelectAll_Click(object sender, EventArgs e)
        {
            // Any change to the sampling section clears the four DSD rates but keeps DsdNon.
            ClearDSDOptionsWithoutNon();
            
            if (!(sender is CheckBox checkbox))
                return;
            
            // Copies the select-all state onto all eight rate boxes. Unchecking it clears every
            // rate.
            samplingRateFilter.ForEach(button => button.Checked = checkbox.Checked);
        }

        private void SamplingRate_OnClick(object sender, EventArgs e)
        {
            ClearDSDOptionsWithoutNon();
            
            // Keeps select-all in step with the boxes. It is checked only when all eight boxes
            // are.
            if (samplingRateFilter.Count((button) => button.Checked) == samplingRateFilter.Count)
                selectAll.Checked = true;
            else
                selectAll.Checked = false;
        }

        private void BitWidth_OnClick(object sender, EventArgs e)
        {
            if (!(sender is ToggleButton toggleButton))
                return;
            
            // Gives the bit-width buttons single-choice behaviour. The clicked button keeps
            // whatever state the click gave it, so unchecking it can leave no bit width selected.
            foreach(var button in bitWidthFilter)
            {
                if (button != toggleButton)
                    button.Checked = false;
            }
            
            // bitAll is tied to DsdNon. Checking it clears every DSD button and then checks
            // DsdNon, and unchecking it clears DsdNon. Any other bit width clears all DSD buttons,
            // including DsdNon.
            if (toggleButton == bitAll)
            {
                if (bitAll.Checked)
                {
                    dsdFilter.ForEach(button => button.Checked = false);
                    dsdNon.Checked = true;
                }
                else
                    dsdNon.Checked = false;
            }
            else
            {
                dsdFilter.ForEach(button => button.Checked = false);
            }
        }

        private async void Apply_Click(object sender, EventArgs e)
        {
            UpdateNewFilterStatus();
            // The rating counts as changed unless it spans the full OneStar..NotRated range.
            var ratingFilterChanged = !(NewRatingFilter.Item1 == RatingFilter.OneStar && NewRatingFilter.Item2 == RatingFilter.NotRated);
            var browserFragment = BrowserFragment.Instance;
            // The filter icon shows as active when any of the three parts is set. A day count of
            // -1 and an empty audio flag set both count as unset.
            if (newDayFilter > 0 || newAudioFilter != 0 || ratingFilterChanged)
                browserFragment.FilterButton.SetIcon(Resource.Drawable.ic_filter_activated);
            else
                browserFragment.FilterButton.SetIcon(Resource.Drawable.ic_filter);
            
            // The three updates run one after another and are awaited before Finish. The last
            // argument of each call tells whether that part is active.
            await browserFragment.UpdateFilter(FilterTypes.Recent, newDayFilter, newDayFilter != -1);
            await browserFragment.UpdateFilter(FilterTypes.AudioProperty, newAudioFilter, newAudioFilter != 0);
            await browserFragment.UpdateFilter(FilterTypes.Rating, NewRatingFilter, ratingFilterChanged);
            Finish();
        }

        private void UpdateNewFilterStatus()
        {
            // CheckedIndex gives -1 when no chip is checked. That maps to -1, meaning no day
            // limit. Otherwise the chip position picks the day count, so index 4 gives 30.
            var index = recentlyAdded.CheckedIndex();
            newDayFilter = index != -1 ? RecentlyAddedValues[index] : -1;
            // The audio flags are rebuilt from zero each time, so cleared widgets drop their
            // flags.
            newAudioFilter = 0;
            
            if (dsd64.Checked)
                newAudioFilter |= AudioPropertyFilter.Dsd64;
            
            if (dsd128.Checked)
                newAudioFilter |= AudioPropertyFilter.Dsd128;
            
            if (dsd256.Checked)
                newAudioFilter |= AudioPropertyFilter.Dsd256;
            
            if (dsd512.Checked)
                newAudioFilter |= AudioPropertyFilter.Dsd512;
            
            if (dsdNon.Checked)
                newAudioFilter |= AudioPropertyFilter.DsdNon;

            // bitMQA decides whether the eight rate boxes give Pcm_* or Mqa_* flags; they never
            // give both. For example, 96 kHz with bitMQA off adds only Pcm_96k.
            var isPcm = !bitMQA.Checked;
            if (isPcm && sampling44_1kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Pcm_44k;
            
            if (isPcm && sampling88_2kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Pcm_88k;
            
            if (isPcm && sampling176_4kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Pcm_176k;
            
            if (isPcm && sampling352_8kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Pcm_352k;
            
            if (isPcm && sampling48kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Pcm_48k;
            
            if (isPcm && sampling96kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Pcm_96k;
            
            if (isPcm && sampling192kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Pcm_192k;
            
            if (isPcm && sampling384kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Pcm_384k;
            
            var isMqa = bitMQA.Checked;
            if (isMqa && sampling44_1kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Mqa_44k;
            
            if (isMqa && sampling88_2kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Mqa_88k;
            
            if (isMqa && sampling176_4kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Mqa_176k;
            
            if (isMqa && sampling352_8kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Mqa_352k;
            
            if (isMqa && sampling48kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Mqa_48k;
            
            if (isMqa && sampling96kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Mqa_96k;
            
            if (isMqa && sampling192kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Mqa_192k;
            
            if (isMqa && sampling384kHz.Checked)
                newAudioFilter |= AudioPropertyFilter.Mqa_384k;
            
            var anySelectedToMqa =
                sampling44_1kHz.Checked || sampling88_2kHz.Checked || sampling176_4kHz.Checked || sampling352_8kHz.Checked || sampling48kHz.Checked || sampling96kHz.Checked ||
                sampling192kHz.Checked || sampling384kHz.Checked;

            // MQA chosen with no rate box checked means every MQA rate, which is stored as
            // All_Mqa. No such fallback exists for PCM.
            if (isMqa && !anySelectedToMqa)
            {
                newAudioFilter |= AudioPropertyFilter.All_Mqa;
            }

            if (bit16.Checked)
                newAudioFilter |= AudioPropertyFilter.Bit16;
            if (bit24.Checked)
                newAudioFilter |= AudioPropertyFilter.Bit24;

            // Writes each flag that HasFlag reports as set to the debug log. The result is not
            // changed.
            foreach (AudioPropertyFilter flag in Enum.GetValues(newAudioFilter.GetType()))
            {
                if (newAudioFilter.HasFlag(flag))
                {
                    Android.Util.Log.Debug("FilterActivity", flag.ToString());
                }
            }
            
            var lowerBound = GetValue(ratingSlider.mLeftIndex);
            var upperBound = GetValue(ratingSlider.mRightIndex);

            // At the full slider span, NewRatingFilter is left as the listener or the initializer
            // last set it.
            if (lowerBound == RatingFilter.OneStar && upperBound == RatingFilter.NotRated)
                return;

            NewRatingFilter = new Talvora.Core.Contents.RatingFilterRange(lowerBound, upperBound);
        }

        /// <summary>
        /// Turns a slider position into a rating. 0 to 4 are one to five stars and 5 is NotRated.
        /// Any other position yields default(RatingFilter).
        /// </summary>
        public RatingFilter GetValue(int index)
        {
            switch (index)
            {
                case 0:
                    return RatingFilter.OneStar;
                case 1:
                    return RatingFilter.TwoStar;
                case 2:
                    return RatingFilter.ThreeStar;
                case 3:
                    return RatingFilter.FourStar;
                case 4:
                    return RatingFilter.FiveStar;
                case 5:
                    return RatingFilter.NotRated;
            }

            return default(RatingFilter);
        }

        /// <summary>
        /// The inverse of GetValue. A rating outside the six handled values gives -1.
        /// </summary>
        public int GetIndex(RatingFilter value)
        {
            switch (value)
            {
                case RatingFilter.OneStar:
                    return 0;
                case RatingFilter.TwoStar:
                    return 1;
                case RatingFilter.ThreeStar:
                    return 2;
                case RatingFilter.FourStar:
                    return 3;
                case RatingFilter.FiveStar:
                    return 4;
                case RatingFilter.NotRated:
                    return 5;
            }

            return -1;
        }

        /// <summary>
        /// Used by the sampling-rate handlers. DsdNon is kept because it only pairs with bitAll.
        /// </summary>
        private void ClearDSDOptionsWithoutNon()
        {
            dsdFilter.ForEach(button =>
            {
                if (button != dsdNon) 
                    button.Checked = false;
            });
        }

        // -- Activity Transitions --
        protected override void OnStart()
        {
            base.OnStart();
            
            // Sets the enter animation when the activity becomes visible.
            OverridePendingTransition(Resource.Animation.enter, Resource.Animation.exit_all);
        }

        public override void Finish()
        {
            // The slider is disposed once the activity is finishing. Apply_Click calls Finish only
            // after its awaited updates, so the slider is not released while they run.
            base.Finish();
            
            ratingSlider.Dispose();
            
            // Overrides the default close transition with this activity's exit animations.
            OverridePendingTransition(Resource.Animation.exit_all, Resource.Animation.exit);
        }
    }

    /// <summary>
    /// Bridges RangeBar callbacks to the activity. The string pin values are ignored and only the
    /// indices are used.
    /// </summary>
    internal class RangeBarChangeListener : IOnRangeBarChangeListener
    {
        public FilterActivity FilterActivity { get; set; }
        /// <summary>
        /// Maps both pin indices through GetValue, so pins at 1 and 3 set NewRatingFilter to
        /// TwoStar..FourStar.
        /// </summary>
        public void OnRangeChangeListener(RangeBar rangeBar, int leftPinIndex, int rightPinIndex, string leftPinValue, string rightPinValue)
        {
            var leftPinValueEnum = FilterActivity.GetValue(leftPinIndex);
            var rightPinValueEnum = FilterActivity.GetValue(rightPinIndex);

            if (FilterActivity != null)
            {
                FilterActivity.NewRatingFilter = new RatingFilterRange(leftPinValueEnum, rightPinValueEnum);
            }
        }
    }

    static class ChipExtensions
    {
        /// <summary>
        /// CheckedChipId has no match when nothing is checked, so the lookup then yields null.
        /// </summary>
        public static Chip CheckedChip(this ChipGroup chipGroup)
        {
            return chipGroup.FindViewById<Chip>(chipGroup.CheckedChipId);
        }
        
        /// <summary>
        /// Gives the checked chip's position among the group's children, or -1 when none is
        /// checked. UpdateNewFilterStatus relies on this to index RecentlyAddedValues.
        /// </summary>
        public static int CheckedIndex(this ChipGroup chipGroup)
        {
            var checkedChip = chipGroup.CheckedChip();
            return checkedChip != null ? chipGroup.IndexOfChild(checkedChip) : -1;
        }
        
        /// <summary>
        /// Yields the children lazily in layout order and casts each one to Chip, so the group is
        /// expected to contain only chips.
        /// </summary>
        public static IEnumerable<Chip> Children(this ChipGroup chipGroup)
        {
            for (var index = 0; index < chipGroup.ChildCount; index++)
                yield return (Chip) chipGroup.GetChildAt(index);
        }
    }
}
