/*
 * Lets the user browse the folders of the current Talvora file browser, tick one folder, and
 * return its full path to the calling activity. OnCreate wires the views and then moves the
 * browser to its root on a worker thread, where InitBrowser builds the adapter. Opening a folder,
 * going up, or creating a folder swaps adapter.Items for a fresh GetAllItems list and then calls
 * UpdateUI, which redraws the list and enables the start button only while an item is checked.
 * StartCopyButton_Click puts the checked item's path in the "Path" extra and finishes with
 * Result.Ok.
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
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.Player;
using Conductor.Adapters;
using Conductor.Util;

namespace Conductor.Activities {
    /// <summary>
    /// Touch listener whose OnTouch returns true for every event, so it consumes every touch on any
    /// view it is attached to.
    /// </summary>
    class TouchListener : Java.Lang.Object, View.IOnTouchListener {
        public bool OnTouch(View v, MotionEvent e) {
            return true;
        }
    }

    [Activity(Label = "SelectCopyTargetActivity")]
    public class SelectCopyTargetActivity : TalvoraBaseActivity
    {
        /// <summary>
        /// Taken from TalvoraHelper.CurrentTalvora, and stays null when no instance is current.
        /// </summary>
        private ITalvora talvora;
        private IFileBrowser fileBrowser;
        private View newFolder;
        private View upButton;
        /// <summary>
        /// Null until InitBrowser runs on the worker task, so code that can run earlier reaches it
        /// with the null-conditional operator.
        /// </summary>
        private CopyFolderAdapter adapter;
        private RecyclerView recyclerView;
        private Button startCopyButton;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_copy_select);
            newFolder = FindViewById<View>(Resource.Id.copySelect_newFolder);
            newFolder.Click += NewFolder_Click;
            recyclerView = FindViewById<RecyclerView>(Resource.Id.copySelect_recycler);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.SetItemAnimator(new DefaultItemAnimator());
            var scroller = FindViewById<FastScroller>(Resource.Id.copySelect_fastScroller);
            scroller.SetRecyclerView(recyclerView);
            upButton = FindViewById<View>(Resource.Id.copySelect_up);
            upButton.Click += UpButton_Click;
            startCopyButton = FindViewById<Button>(Resource.Id.copySelect_startCopy);
            startCopyButton.Click += StartCopyButton_Click;

            talvora = TalvoraHelper.CurrentTalvora;
            // Without a current Talvora, fileBrowser and adapter are never created, and the
            // visibility and button updates below are skipped.
            if (talvora == null) return;
            fileBrowser = talvora.CreateFileBrowser();
            Task.Run(() =>
            {
                // Blocks this worker thread until the browser has moved to its root, so
                // GetAllItems in InitBrowser lists the root.
                var rootFolder = fileBrowser.MoveToRoot().Result;

                InitBrowser();
            });

            // These can run before the worker task creates the adapter, so UpdateUI may only
            // disable the start button at first.
            UpdateUpButtonVisibility();
            UpdateUI();
        }

        private async void NewFolder_Click(object sender, EventArgs e)
        {
            // The dialog cannot be cancelled, so only its two buttons complete this task: true to
            // create and false to abort.
            var confirmTask = new TaskCompletionSource<bool>();
            var (layout, editText, _) = DialogBuilder.CreateEditor(this, 0, GetString(Resource.String.newfolder_default_text), Android.Text.InputTypes.ClassText);
            DialogBuilder.Create(this)
                .SetTitle(Resource.String.newfolder_dialog_title)
                .SetView(layout)
                .SetCancelable(false)
                .SetPositiveButton(Resource.String.dialog_confirm, (_s, _e) => confirmTask.TrySetResult(true))
                .SetNegativeButton(Resource.String.dialog_cancel, (_s, _e) => confirmTask.TrySetResult(false))
                .Show();
            if (await confirmTask.Task == false) return;

            var name = editText.Text;
            var success = await this.RunOnBackgroundWithDialog(fileBrowser.CreateFolder(name));
            // The result dialog is shown whether creation succeeded or failed, and the name fills
            // its message text.
            DialogBuilder.Create(this)
                .SetTitle(Resource.String.newfolder_result_dialog_title)
                .SetMessage(GetString(success ? Resource.String.newfolder_result_dialog_text_success : Resource.String.newfolder_result_dialog_text_error, name))
                .SetPositiveButton(Resource.String.newfolder_result_dialog_yes, (_s, _e) => { })
                .Show();
            if (success == false) return;
            var currentFolderName = fileBrowser.GetCurrentFolderName();
            // The listing is re-read so the new folder shows up before the items are rebuilt.
            var refreshSuccess = await this.RunOnBackgroundWithDialog(fileBrowser.Refresh());
            if (refreshSuccess && fileBrowser.IsWorking() == false)
            {
                adapter.Items = GetAllItems();
                UpdateUpButtonVisibility();
                UpdateUI();
            }
        }

        IList<IFolderUIItem> GetAllItems()
        {
            var folders = fileBrowser.Folders;
            // Below the root only folders are listed. At the root only entries whose name starts
            // with "Music" are listed, so "Music" and "MusicBackup" appear and "Podcasts" does
            // not.
            return !fileBrowser.IsRootFolder() ? folders.Where(folder => folder.IsFolder).ToList() : folders.Where(folder=>folder.Name.StartsWith("Music")).ToList();
        }
        /// <summary>
        /// Runs on the worker task from OnCreate, so only the SetAdapter call is handed to the UI
        /// thread.
        /// </summary>
        void InitBrowser()
        {
            adapter = new CopyFolderAdapter
            {
                Items = GetAllItems(),
                FileBrowser = fileBrowser
            };
            adapter.ItemClick += OnItemClicked;
            adapter.ItemLongClick += OnItemLongClick;
            adapter.CheckBoxClick += Adapter_CheckBoxClick;
            RunOnUiThread(() => recyclerView.SetAdapter(adapter));
        }

        void UpdateUI()
        {
            // Posting to the RecyclerView keeps NotifyDataSetChanged on the UI thread, after the
            // Items swap UpButton_Click hands from its worker task to that thread.
            recyclerView.PostDelayed(() =>
            {
                // The adapter is null-checked because UpdateUI can run before InitBrowser has made
                // it.
                adapter?.NotifyDataSetChanged();
            }, 0);
            UpdateCapability();
        }

        void UpdateUpButtonVisibility()
        {
            if (fileBrowser == null)
                return;
            // At the root, both the up and new-folder buttons are hidden.
            var visibility = fileBrowser.IsRootFolder() ? ViewStates.Gone : ViewStates.Visible;
            upButton.Visibility = visibility;
            newFolder.Visibility = visibility;
        }

        void OnItemLongClick(object sender, EventArgs e) {
        }

        async void OnItemClicked(object sender, EventArgs e)
        {
            // The clicked row's adapter position is used as an index into Items, so Items must
            // match what the RecyclerView shows.
            var itemPosition = recyclerView.GetChildAdapterPosition(sender as View);
            var item = adapter.Items[itemPosition];
            // Clicking an item that is not a folder does nothing.
            if (item.IsFolder)
            {
                var success = await this.RunOnBackgroundWithDialog(fileBrowser.EnterTo(item.Name));
                // The list is rebuilt only if entering succeeded and the browser reports no other
                // work in progress.
                if (success && fileBrowser.IsWorking() == false)
                {
                    adapter.Items = GetAllItems();
                    UpdateUpButtonVisibility();
                    UpdateUI();
                }
            }
        }

        private void Adapter_CheckBoxClick(object sender, EventArgs e)
        {
            var items = adapter.Items;
            var checkBox = sender as View;
            var position = recyclerView.GetChildAdapterPosition(checkBox);
            var targetItem = items[position];


            // Clears every other item's check, so at most one folder is checked at a time. The
            // clicked item keeps whatever state the adapter gave it.
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (position == i) continue;
                item.Checked = false;
            }
            UpdateUI();
        }

        async void UpButton_Click(object sender, EventArgs e)
        {
            // The parent folder is fetched on a worker thread, and Items is replaced on the UI
            // thread before the UI gets a notification. The up button's visibility is recomputed
            // even when going up fails.
            var success = await this.RunOnBackgroundWithDialog(Task.Run(async () => {
                if (fileBrowser == null) return false;
                // At the root there is nothing to go up to, so the list and UI are left as they
                // are.
                if (fileBrowser.IsRootFolder()) return false;

                if (await fileBrowser.GoUp() && fileBrowser.IsWorking() == false)
                {
                    RunOnUiThread(() => adapter.Items = GetAllItems());
                    return true;
                }
                return false;
            }));
            if (success)
                UpdateUI();
            UpdateUpButtonVisibility();
        }

        void StartCopyButton_Click(object sender, EventArgs e) {
            // Takes the first checked item. UpdateCapability enables this button only while at
            // least one item is checked.
            var targetItem = adapter.Items.Where(x => x.Checked).FirstOrDefault();
            var path = fileBrowser.GetFullPath(targetItem);

            var intent = new Intent();
            intent.PutExtra("Path", path);
            // The caller reads the chosen folder from the "Path" extra of the Result.Ok intent.
            SetResult(Result.Ok, intent);
            Finish();
        }
        void UpdateCapability() {
            // With no adapter or no Items, the lifted comparison null > 0 gives false, so the
            // button is disabled and drawn at half opacity.
            var enabled= adapter?.Items?.Where(x=>x.Checked)?.Count() > 0;
            startCopyButton.Enabled = enabled;
            startCopyButton.Alpha = enabled ? 1.0f : 0.5f;
        }
    }
}
