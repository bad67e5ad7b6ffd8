/*
 * Shows the current play queue in a RecyclerView, with controls for shuffling the items, clearing,
 * saving, repeat, random and consume, and a summary line with total duration and position.
 * OnCreateView finds the widgets and wires their handlers, and OnViewCreated subscribes to the
 * static TalvoraHelper events before calling InitQueue. InitQueue reads
 * TalvoraHelper.CurrentTalvora into the talvora, controller, status and queue fields, attaches to
 * status.PropertyChanged, refreshes the controls and builds a new adapter and drag helper. Status
 * and helper events may arrive off the UI thread, so their handlers push widget updates through
 * RunOnUiThread. Every handler checks the shared fields for null before it acts, and OnDestroyView
 * removes the subscriptions.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.OS;
using Android.Util;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using AndroidX.AppCompat.Widget;
using Talvora.Core.Player;
using Talvora.Core.Utility;
using Conductor.Activities;
using Conductor.Adapters;
using Conductor.UI;
using Conductor.Util;
using PopupMenu = AndroidX.AppCompat.Widget.PopupMenu;

#pragma warning disable CS1998 // Async method lacks 'await' operators and will run synchronously

namespace Conductor.Fragments
{
    public class QueueFragment : Fragment, IStackFragment
    {
        #region Fields

        /// <summary>
        /// Explicit interface implementation, so the flag is reachable only through an
        /// IStackFragment reference.
        /// </summary>
        bool IStackFragment.ShouldPopBackStack { get; set; }

        private RecyclerView recyclerView;

        private ImageView swap;
        private ImageView clear;
        private ImageView save;

        private ImageView repeat;
        private ImageView shuffle;
        private Switch consume;

        private TextView summary;

        /// <summary>
        /// These four fields are filled by InitQueue. A disconnect clears only talvora and
        /// controller, so status and queue keep their last values.
        /// </summary>
        private ITalvora talvora;
        private IPlayerController controller;
        private ITalvoraStatus status;
        private IPlaylist queue;

        private QueueAdapter adapter;
        private ItemTouchHelper itemTouchHelper;

        #endregion

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_queue_with_options, null);

            swap = view.FindViewById<ImageView>(Resource.Id.queue_swap);
            swap.Click += Swap_Click;

            clear = view.FindViewById<ImageView>(Resource.Id.queue_clear);
            clear.Click += Clear_Click;

            save = view.FindViewById<ImageView>(Resource.Id.queue_save);
            save.Click += Save_Click;

            repeat = view.FindViewById<ImageView>(Resource.Id.queue_repeat);
            repeat.Click += Repeat_Click;

            shuffle = view.FindViewById<ImageView>(Resource.Id.queue_shuffle);
            shuffle.Click += Shuffle_Click;


            consume = view.FindViewById<Switch>(Resource.Id.queue_consume);
            // InitConsume detaches this handler while it copies the status value into the switch.
            // Without that, a refresh from the status would be sent straight back to the
            // controller as a SetConsume call.
            consume.CheckedChange += Consume_CheckedChanged;

            summary = view.FindViewById<TextView>(Resource.Id.queue_playtime);
            
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.queue_recyclerview);

            recyclerView.SetLayoutManager(new CenterLayoutManager(this.Context));
            recyclerView.SetItemAnimator(new DefaultItemAnimator());
            // Tells the RecyclerView that adapter changes do not alter its own size, so it does
            // not need to re-measure itself on every item update.
            recyclerView.HasFixedSize = true;
            
            recyclerView.ScrollChange += RecyclerView_ScrollChange;

            InitTimer();
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // These are static events, so each subscription here must be removed in OnDestroyView.
            // Otherwise the helper keeps this fragment alive and calls handlers whose views are
            // gone.
            TalvoraHelper.TalvoraConnected += OnTalvoraConnected;
            TalvoraHelper.SongChanged += OnCurrentSongChanged;
            TalvoraHelper.PlaylistUpdated += Controller_PlaylistUpdated;
            TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;

            // When no connection exists yet, InitQueue leaves the list empty, and
            // OnTalvoraConnected calls it again later.
            InitQueue();
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);

            if (hidden)
                return;

            // A missing adapter means no connection was available earlier, so the whole queue
            // setup is retried instead of only scrolling.
            if (adapter == null)
            {
                InitQueue();
                return;
            }

            // Posted with a 500 ms delay on the RecyclerView's message queue before jumping to the
            // current track.
            recyclerView.PostDelayed(() => ScrollToPosition(recyclerView, status), 500);
        }


        public override void OnDestroyView()
        {
            base.OnDestroyView();

            TalvoraHelper.TalvoraConnected -= OnTalvoraConnected;
            TalvoraHelper.SongChanged -= OnCurrentSongChanged;
            TalvoraHelper.PlaylistUpdated -= Controller_PlaylistUpdated;
            TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;

            // The status handler is attached only in InitQueue, so it is removed only when a
            // status was captured.
            if (status != null)
                status.PropertyChanged -= Status_PropertyChanged;
        }

        #region Initialization

        private void InitQueue()
        {
            talvora = TalvoraHelper.CurrentTalvora;

            // All three must exist. Otherwise every field keeps its previous value and the view is
            // left as it was.
            if (talvora != null && talvora.Controller != null && talvora.Status != null)
            {
                // InitQueue runs again on connect, show and resume, so the handler is first taken
                // off the status bound before; it stays attached once.
                if (this.status != null)
                    this.status.PropertyChanged -= Status_PropertyChanged;

                this.controller = talvora.Controller;
                this.status = talvora.Status;
                this.queue = talvora.Controller.Queue;

                status.PropertyChanged += Status_PropertyChanged;

                InitConsume(status);
                InitRepeat(status);
                InitShuffle(status);
                InitSummary(status, queue);

                // A new adapter is built on every call, and its click events are wired before
                // SetAdapter replaces the previous adapter.
                adapter = new QueueAdapter(this.Context, queue, controller);
                adapter.ItemClick += Adapter_ItemClick;
                adapter.MoreClick += Adapter_MoreClick;

                recyclerView.SetAdapter(adapter);

                // The previous drag helper is detached first, so only one ItemTouchHelper acts on
                // the list after repeated InitQueue calls.
                itemTouchHelper?.AttachToRecyclerView(null);

                RecyclerViewItemCallback helper = new RecyclerViewItemCallback(adapter);

                itemTouchHelper = new ItemTouchHelper(helper);
                itemTouchHelper.AttachToRecyclerView(recyclerView);
                // The call is async void and is not awaited; it returns at its first await.
                ScrollToPosition(recyclerView, status);
            }
        }

        private void Controller_PlaylistUpdated(object sender, PlaylistUpdatedEventArgs e)
        {
            FragmentActivity activity = this.Activity;

            if (status == null || activity == null)
                return;

            // The event's sender is taken as the updated playlist, and that playlist, not the
            // queue field, feeds the summary.
            IPlaylist queue = (IPlaylist)sender;
            // A null Activity means the fragment is detached, so the event is dropped instead of
            // being marshalled.
            activity.RunOnUiThread(() => InitSummary(status, queue));
        }

        private void InitConsume(ITalvoraStatus status)
        {
            consume.CheckedChange -= Consume_CheckedChanged;
            consume.Checked = status.IsConsume;
            consume.CheckedChange += Consume_CheckedChanged;
        }

        private void InitShuffle(ITalvoraStatus status)
        {
            // Full opacity when random is on, half opacity when it is off.
            shuffle.Alpha = status.IsRandom ? 1 : 0.5f;
        }

        private void InitRepeat(ITalvoraStatus status)
        {
            OptionForRepeat repeatMode = status.RepeatMode;
            // Off and All share the same drawable, so only the 0.5 alpha tells them apart. Unknown
            // gets its own drawable, and any other value throws.
            float alpha = repeatMode == OptionForRepeat.Off ? 0.5f : 1f;

            var icon = repeatMode switch
            {
                OptionForRepeat.Off      => Resource.Drawable.baseline_repeat_24,
                OptionForRepeat.All      => Resource.Drawable.baseline_repeat_24,
                OptionForRepeat.One      => Resource.Drawable.baseline_repeat_one_24,
                OptionForRepeat.Unknown  => Resource.Drawable.baseline_repeat_24_pink,
                _                        => throw new NotImplementedException()
            };

            repeat.Alpha = alpha;
            repeat.SetImageResource(icon);
        }

        private void InitSummary(ITalvoraStatus status, IPlaylist queue)
        {
            var queueTimeString = queue.TotalDuration.ToTimeString();

            // CurrentTrackIndex is zero-based, so 1 is added for display. Index 2 with a
            // PlaylistLength of 10 gives "<duration>, 3/10". The N0 format adds group separators,
            // so 1234 shows as "1,234" under an en-US culture.
            int currentIndex = status.CurrentTrackIndex + 1;
            int length = status.PlaylistLength;

            // The count comes from status.PlaylistLength, not queue.Count. A length of 0 or less
            // clears the text.
            summary.Text = length > 0
                ? $"{queueTimeString}, {currentIndex:N0}/{length:N0}"
                : "";
        }

        private void InitTimer()
        {
        }

        #endregion

        public void RestartTimer()
        {
        }

        /// <summary>
        /// The position is read once at the start. The method scrolls only while the list is idle,
        /// so a scroll the user is making is never overridden. It jumps instantly, waits one
        /// second, and then smooth-scrolls to the same position, again only if the list is still
        /// idle.
        /// </summary>
        public async void ScrollToPosition(RecyclerView recyclerView, ITalvoraStatus status)
        {
            int position = status.CurrentTrackIndex;

            if (recyclerView.ScrollState != RecyclerView.ScrollStateIdle)
                return;

            recyclerView.ScrollToPosition(position);

            await Task.Delay(1000);

            if (recyclerView.ScrollState != RecyclerView.ScrollStateIdle)
                return;

            recyclerView.SmoothScrollToPosition(position);
        }

        private void RecyclerView_ScrollChange(object sender, View.ScrollChangeEventArgs e)
        {
            RestartTimer();
        }

        #region Events

        private void Adapter_MoreClick(object sender, ClickEventArgs e)
        {
            if (queue == null)
                return;

            int position = e.Position;
            // The adapter position is used directly as the queue index.
            var item = queue[position];

            ContentPopupFragment fragment = ContentPopupFragment.NewInstance;
            fragment.Item = item;

            // The popup is shown as a child of this fragment under the tag
            // "QueueFragmentBottomSheet".
            fragment.Show(this.ChildFragmentManager.BeginTransaction(), "QueueFragmentBottomSheet");
        }


        private void Adapter_ItemClick(object sender, ClickEventArgs e)
        {
            if (controller == null || queue == null)
                return;

            int position = e.Position;
            // Play returns a task, which RunOnBackgroundWithDialog receives. Its result is not
            // awaited here.
            var task = controller.Play(queue[position]);

            ActivityHelper.RunOnBackgroundWithDialog(this.Context, task);
        }

        private void Status_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            FragmentActivity activity = this.Activity;

            if (activity == null)
                return;

            ITalvoraStatus status = (ITalvoraStatus)sender;

            // Only these four properties are handled, and any other property change is ignored.
            // CurrentTrackIndex refreshes only the summary, because rebinding the rows is left to
            // OnCurrentSongChanged.
            switch (e.PropertyName)
            {
                case nameof(ITalvoraStatus.IsConsume):
                    activity.RunOnUiThread(() => InitConsume(status));
                    break;

                case nameof(ITalvoraStatus.RepeatMode):
                    activity.RunOnUiThread(() => InitRepeat(status));
                    break;

                case nameof(ITalvoraStatus.IsRandom):
                    activity.RunOnUiThread(() => InitShuffle(status));
                    break;

                case nameof(ITalvoraStatus.CurrentTrackIndex):
                    if (queue == null)
                        break;

                    // The lambda reads the queue field when it runs on the UI thread, not when the
                    // event is raised.
                    activity.RunOnUiThread(() => InitSummary(status, queue));
                    break;
            }
        }

        private void OnCurrentSongChanged(object sender, SongChangedEventArgs e)
        {   
            FragmentActivity activity = this.Activity;

            if (activity == null)
                return;

            if (queue == null)
                return;

            // The sender of SongChanged is cast to the status interface.
            ITalvoraStatus status = (ITalvoraStatus)sender;

            int previousIndex = e.PreviousIndex;
            int currentIndex = e.CurrentIndex;

            Log.Info("QueueFragment", $"Called OnCurrentSongChanged({previousIndex}, {currentIndex})");

            activity.RunOnUiThread(() =>
            {
                // Moving from track 4 to 5 rebinds rows 4 and 5. When both indices are equal, the
                // single row is rebound once.
                if (previousIndex != currentIndex)
                    adapter.NotifyItemChanged(previousIndex);

                adapter.NotifyItemChanged(currentIndex);

                ScrollToPosition(recyclerView, status);
                InitSummary(status, queue);
            });
        }

        private void OnTalvoraConnected(object sender, EventArgs e)
        {
            this.Activity?.RunOnUiThread(() => InitQueue());
        }

        private void OnTalvoraDisconnected(object sender, EventArgs e)
        {
            // Clearing these fields right away makes the button handlers return early. The UI
            // reset is posted to the view's message queue.
            this.talvora = null;
            this.controller = null;
            
            recyclerView.Post(() => 
            {
                recyclerView.SetAdapter(null);
                summary.Text = string.Empty;

                // After the adapter is removed and the summary is emptied, the fragment pops
                // itself through its IStackFragment helper on the parent manager.
                this.PopBackStack(ParentFragmentManager);
            });
        }

        private void Consume_CheckedChanged(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            if (status == null || controller == null)
                return;

            controller.SetConsume(e.IsChecked);
        }

        private void Shuffle_Click(object sender, EventArgs e)
        {
            if (status == null || controller == null)
                return;

            // The returned value sets the alpha immediately, without waiting for the IsRandom
            // change event.
            var value = controller.ToggleRandomWithDialog(Context);
            shuffle.Alpha = value ? 1 : 0.5f;
        }

        private void Repeat_Click(object sender, EventArgs e)
        {
            if (status == null || controller == null)
                return;

            // The icon mapping matches InitRepeat, except that any unlisted value throws
            // ArgumentOutOfRangeException.
            var value = controller.NextRepeatModeWithDialog(Context);
            repeat.Alpha = value == OptionForRepeat.Off ? 0.5f : 1;

            var resource = value switch
            {
                OptionForRepeat.Off      => Resource.Drawable.baseline_repeat_24,
                OptionForRepeat.All      => Resource.Drawable.baseline_repeat_24,
                OptionForRepeat.One      => Resource.Drawable.baseline_repeat_one_24,
                OptionForRepeat.Unknown  => Resource.Drawable.baseline_repeat_24_pink,
                _                        => throw new ArgumentOutOfRangeException("option")
            };

            repeat.SetImageResource(resource);
        }

        private void Save_Click(object sender, EventArgs e)
        {
            // Only a connection is required. PlaylistSaveActivity is started with no extras.
            if (talvora == null)
                return;

            var intent = new Intent(Context, typeof(PlaylistSaveActivity));
            StartActivity(intent);
        }

        /// <summary>
        /// Cancel is 0, so it is the default value. ShowClearOption maps the menu item ids 0 and 1
        /// to Clear and ClearExceptCurrentlyPlaying explicitly, so menu ids and enum values are not
        /// interchangeable.
        /// </summary>
        private enum ClearOption
        {
            Cancel = 0,

            Clear,
            ClearExceptCurrentlyPlaying
        }

        private async void Clear_Click(object sender, EventArgs e)
        {
            if (talvora == null || status == null || controller == null || queue == null)
                return;

            // The second option appears only while playing with a queue size other than one.
            // Playing with 5 items offers both options; paused, or playing a single item, offers
            // only Clear.
            bool showClearExceptCurrentlyPlaying = status.State == PlayState.Playing && queue.Count != 1;

            var value = await ShowClearOption(showClearExceptCurrentlyPlaying);
            // talvora is checked again because a disconnect may clear it while the menu is open.
            if (value == ClearOption.Cancel || talvora == null)
                return;

            var task = Task.CompletedTask;
            if (value == ClearOption.Clear)
                task = controller.ClearAsync();
            else if (value == ClearOption.ClearExceptCurrentlyPlaying)
                task = controller.ClearExceptCurrentlyPlayingAsync();

            await ActivityHelper.RunOnBackgroundWithDialog(this.Context, task);
            // After the clear finishes, the whole adapter is refreshed, because individual
            // removals are not tracked.
            recyclerView.GetAdapter()?.NotifyDataSetChanged();
        }


        /// <summary>
        /// Bridges the popup's callbacks into a Task that Clear_Click can await. TrySetResult keeps
        /// only the first result, so the Cancel set by DismissEvent does not replace a choice
        /// already made by an item click.
        /// </summary>
        private Task<ClearOption> ShowClearOption(bool showClearExceptCurrentlyPlaying = true)
        {
            PopupMenu popup = new PopupMenu(Context, clear);

            popup.Menu.Add(0, 0, 0, Resource.String.clear);

            if (showClearExceptCurrentlyPlaying)
                popup.Menu.Add(0, 1, 1, Resource.String.clear_except_currently_playing);

            var taskCompletionSource = new TaskCompletionSource<ClearOption>();

            popup.MenuItemClick += (sender, e) =>
            {
                if (e.Item.ItemId == 0)
                {
                    taskCompletionSource.TrySetResult(ClearOption.Clear);
                    return;
                }

                if (e.Item.ItemId == 1)
                    taskCompletionSource.TrySetResult(ClearOption.ClearExceptCurrentlyPlaying);
            };

            popup.DismissEvent += (sender, e) => taskCompletionSource.TrySetResult(ClearOption.Cancel);
            popup.Show();

            return taskCompletionSource.Task;
        }

        private async void Swap_Click(object sender, EventArgs e)
        {
            if (talvora == null || controller == null)
                return;

            // The shuffle runs only after the user confirms the Okay/Cancel dialog.
            bool value = await DialogBuilder.ShowOkayCancelDialog(this.Context, Resource.String.shuffle_playlist, Resource.String.shuffle_playlist_message);

            if (!value)
                return;

            var task = controller.ShuffleItems();
            await ActivityHelper.RunOnBackgroundWithDialog(this.Context, task);

            // After the shuffle task finishes, the adapter is fully refreshed so the new order is
            // shown.
            recyclerView.GetAdapter()?.NotifyDataSetChanged();
        }

        #endregion

        public override void OnResume()
        {
            base.OnResume();
            // The parent fragment manager is passed to the IStackFragment resume helper before the
            // queue is rebound.
            this.OnResume(this.ParentFragmentManager);

            // The queue is rebound on every resume, so state changed while paused is picked up.
            InitQueue();
        }   
    }
}
