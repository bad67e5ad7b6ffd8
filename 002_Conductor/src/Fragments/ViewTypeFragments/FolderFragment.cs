/*
 * Browses the connected core's folders. Tapping a folder enters it, tapping a song queues it, and
 * the up button or a back press moves to the parent folder. The shared _talvora, _fileBrowser and
 * _copyClient fields are set when the view is created or a core connects, and cleared when it
 * disconnects; most handlers return early while they are null. A one-second timer polls the copy
 * client and shows a status bar whenever the copy status is not Idle; tapping the bar opens the
 * copy status screen. Copying picks a target through SelectCopyTargetActivity and then starts
 * CopyStatusActivity with the paths of the checked items.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using Talvora.Core.Player;
using System;
using Talvora.Core;
using AndroidX.RecyclerView.Widget;
using Conductor.Adapters;
using Talvora.Core.Utility.SmartCopier;
using System.Diagnostics;
using Conductor.Util;
using System.Linq;
using Talvora.Core.Utility;
using Conductor.UI;
using Talvora.Core.Contents;
using Android.Content;
using Conductor.Activities;
using Android.Util;
using Fragment = AndroidX.Fragment.App.Fragment;
using Conductor.Fragments.ViewTypeFragments;

namespace Conductor.Fragments.ViewTypeFragments
{
    class FolderFragment : Fragment, ISongFragment, IOnBackPressed
    {
        /// <summary>
        /// True only outside the root folder, and only when at least one listed item is a song.
        /// </summary>
        bool ISongFragment.HasSongs => _fileBrowser != null && _fileBrowser.IsRootFolder() == false && adapter.Items.Any(item => item.IsSong);

        TextView status;
        
        BrowserFragment browser;
        ITalvora _talvora;
        IFileBrowser _fileBrowser;
        CopyClient _copyClient;
        /// <summary>
        /// Polls copy status every 1000 ms. It is cancelled on pause, on disconnect and in
        /// OnDestroyView, and OnDestroyView also drops it.
        /// </summary>
        Timer timer;
        View upButton;
        /// <summary>
        /// Replaced by a new adapter on every UpdateUI call. The handlers read items from it by
        /// adapter position.
        /// </summary>
        FolderAdapter adapter;
        View statusContainer;
        RecyclerView recyclerView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return inflater.Inflate(Resource.Layout.fragment_folder_browser, null);
        }

        private void StatusContainer_Click(object sender, EventArgs e)
        {
            Intent intent = new Intent(Context, typeof(CopyStatusActivity));

            StartActivity(intent);
        }

        void UpButton_Click(object sender, EventArgs e)
        {
            if(_fileBrowser == null)
            {
                return;
            }

            var fileBrowser = _fileBrowser;

            if (fileBrowser.IsRootFolder()) return;

            OnUpButtonPressed(fileBrowser);
        }

        /// <summary>
        /// Runs GoUp in the background behind a dialog. The list is refreshed only if GoUp
        /// succeeded and the browser is no longer busy, but the up button is refreshed either way.
        /// </summary>
        async void OnUpButtonPressed(IFileBrowser fileBrowser)
        {
            var result = await ActivityHelper.RunOnBackgroundWithDialog(Context, fileBrowser.GoUp());

            if (result && !fileBrowser.IsWorking())
            {
                adapter.Items = fileBrowser.GetAllItems();
                UpdateUI(fileBrowser);
            }

            UpdateUpButtonVisibility(fileBrowser);
        }

        /// <summary>
        /// Runs on each timer tick. The copy client is held in a local so that a disconnect
        /// clearing the field during the await does not affect this run.
        /// </summary>
        async void OnCheckCopyStatus()
        {
            if (_talvora == null || _copyClient == null) return;

            Log.Debug("FolderFragment", "OnCheckCopyStatus()");

            var copyClient = _copyClient;

            await copyClient.UpdateProgress();

            var status = copyClient.Status;

            // Posted to the UI thread. Activity?. skips the update once the fragment is detached.
            Activity?.RunOnUiThread(() => UpdateCopyStatusUI(status));
        }

        void UpdateCopyStatusUI(CopyStatus copyStatus)
        {
            // True means a copy is running and the status bar should be shown.
            // Idle hides it.
            var shouldShow = copyStatus != CopyStatus.Idle;

            statusContainer.Visibility = shouldShow ? ViewStates.Visible : ViewStates.Gone;
            status.Text = copyStatus.ToString();
        }

        /// <summary>
        /// Builds a new adapter from the browser's current items instead of updating the old one,
        /// so the handlers are attached only to this adapter. It also refreshes the up button, the
        /// toolbar title and the copy button.
        /// </summary>
        void UpdateUI(IFileBrowser fileBrowser)
        {
            var items = fileBrowser.GetAllItems();

            adapter = new FolderAdapter()
            {
                Items = items,
                FileBrowser = fileBrowser,
            };

            adapter.ItemClick += OnItemClicked;
            adapter.ItemLongClick += OnItemLongClick;
            adapter.CheckBoxClick += Adapter_CheckBoxClick;

            recyclerView.SetAdapter(adapter);

            UpdateUpButtonVisibility(fileBrowser);

            adapter.NotifyDataSetChanged();

            browser.ToolBarTitle = fileBrowser.GetCurrentFolderName();

            UpdateCopyButtonVisibility(fileBrowser);
        }

        void UpdateUpButtonVisibility(IFileBrowser fileBrowser)
        {
            upButton.Visibility = fileBrowser.IsRootFolder() ? ViewStates.Gone : ViewStates.Visible;

            // ISongFragmentUtility.OnViewCreated: the more button shows only for a folder with songs.
            this.OnViewCreated(View);
        }

        void UpdateCopyButtonVisibility(IFileBrowser fileBrowser)
        {
            // Shows the copy button only when the browser reports that copying is enabled.
            // Adapter_CheckBoxClick calls this after every checkbox tap.
            var enabled = fileBrowser.IsCopyEnabled();

            browser.CopyContentsButton?.SetVisible(enabled);
        }

        /// <summary>
        /// The recycler view, up button, status views and browser must all be looked up before
        /// UpdateUI runs, because UpdateUI writes to each of them. If no core is connected yet, the
        /// list stays empty until OnTalvoraConnected fills it.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.folder_recycler_view);

            recyclerView.SetLayoutManager(new LinearLayoutManager(Context));
            recyclerView.SetItemAnimator(new DefaultItemAnimator());

            var fastScroller = view.FindViewById<FastScroller>(Resource.Id.folder_fastscroller);

            fastScroller.SetRecyclerView(recyclerView);

            upButton = view.FindViewById<View>(Resource.Id.folderUp);
            upButton.Click += UpButton_Click;

            statusContainer = view.FindViewById<View>(Resource.Id.status_container);
            statusContainer.Click += StatusContainer_Click; ;

            status = view.FindViewById<TextView>(Resource.Id.status);

            browser = BrowserFragment.Instance;
            _talvora = TalvoraHelper.CurrentTalvora;

            if(_talvora != null)
            {
                _copyClient = new CopyClient(_talvora);
                _copyClient.StartCopyServer();

                _fileBrowser = _talvora.FileBrowser;

                UpdateUI(_fileBrowser);
            }

            // Created even when no core is connected; OnCheckCopyStatus returns early until the
            // client exists.
            timer = new Timer(1000, OnCheckCopyStatus);

            timer.RestartTimer();

            View.FocusableInTouchMode = true;
            View.RequestFocus();

            // These subscriptions are removed in OnDestroyView.
            TalvoraHelper.TalvoraConnected += OnTalvoraConnected; ;
            TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();

            // Nulled as well as cancelled; the next OnViewCreated creates a fresh timer.
            timer?.Cancel();
            timer = null;

            TalvoraHelper.TalvoraConnected -= OnTalvoraConnected;
            TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;
        }

        public override void OnResume()
        {
            base.OnResume();

            if(_fileBrowser == null)
            {
                return;
            }

            // On resume, the up button and the more button are re-checked against the current
            // folder.
            UpdateUpButtonVisibility(_fileBrowser);
        }

        public override void OnPause()
        {
            base.OnPause();

            // Pausing stops polling but keeps the timer object.
            timer?.Cancel();
        }

        /// <summary>
        /// Moves the browser to the folder that holds the given path. If there is no browser or the
        /// move fails, the current view stays unchanged. Before the list is first built, only the
        /// browser moves, and the list then opens on that folder.
        /// </summary>
        public async void GoTo(string path)
        {
            // Falls back to the current core's browser when this fragment has not stored one yet.
            var fileBrowser = _fileBrowser ?? TalvoraHelper.CurrentTalvora?.FileBrowser;

            if(fileBrowser == null)
            {
                return;
            }

            var success = await fileBrowser.MoveToContainerFolder(path);

            if (success == false || adapter == null)
            {
                return;
            }

            adapter.Items = fileBrowser.GetAllItems();

            UpdateUpButtonVisibility(fileBrowser);
            UpdateUI(fileBrowser);
        }

        /// <summary>
        /// Folders are entered in the background and the list is rebuilt. Songs are added to the
        /// core's controller by full path, and any other item shows the not-supported dialog.
        /// Locals keep the core and browser in use even if a disconnect clears the fields during an
        /// await.
        /// </summary>
        async void OnItemClicked(object sender, EventArgs e)
        {
            if (_fileBrowser == null || _talvora == null) return;

            var talvora = _talvora;
            var fileBrowser = _fileBrowser;

            var itemPosition = recyclerView.GetChildAdapterPosition((View)sender);
            var item = adapter.Items[itemPosition];

            if (item.IsFolder)
            {
                var result = await ActivityHelper.RunOnBackgroundWithDialog(Context, fileBrowser.EnterTo(item.Name));

                // Same rule as going up: the list is rebuilt only if entering succeeded and the
                // browser is idle.
                if (result && !fileBrowser.IsWorking())
                {
                    adapter.Items = fileBrowser.GetAllItems();

                    UpdateCopyButtonVisibility(fileBrowser);
                    UpdateUpButtonVisibility(fileBrowser);
                    UpdateUI(fileBrowser);
                }
            }
            else if (item.IsSong)
            {
                var path = fileBrowser.GetFullPath(item);

                // Adding a song shows a dialog while it runs and leaves the list unchanged.
                await ActivityHelper.RunOnBackgroundWithDialog(Context, talvora.Controller.AddAsync(path));
            }
            else
            {
                ShowNotSupportedDialog();
            }
        }

        /// <summary>
        /// Checking or unchecking an item re-evaluates whether the copy button is shown.
        /// </summary>
        void Adapter_CheckBoxClick(object sender, EventArgs e)
        {
            if (_fileBrowser == null) return;

            UpdateCopyButtonVisibility(_fileBrowser);
        }

        void OnItemLongClick(object sender, EventArgs e)
        {
            if (_fileBrowser == null) return;

            var fileBrowser = _fileBrowser;
            var itemPosition = recyclerView.GetChildAdapterPosition((View)sender);
            var item = adapter.Items[itemPosition];

            // A long press on a folder does nothing. A song opens a popup for its full path.
            if (item.IsFolder) return;

            if (item.IsSong)
            {
                ContentPopupFragment.Show(fileBrowser.GetFullPath(item), ParentFragmentManager, "FolderFragmentBottomSheet");
            }
            else
            {
                ShowNotSupportedDialog();
            }
        }

        async void OnTalvoraConnected(object sender, EventArgs e)
        {
            // The sender is the core that just connected. The browser is reset to the root before
            // the list is rebuilt on the UI thread, and a new copy client is started afterwards.
            _talvora = (ITalvora)sender;
            _fileBrowser = _talvora.FileBrowser;

            await _fileBrowser.MoveToRoot();

            Activity?.RunOnUiThread(() => UpdateUI(_fileBrowser));

            _copyClient = new CopyClient(_talvora);

            await _copyClient.StartCopyServer();
        }

        void OnTalvoraDisconnected(object sender, TalvoraDisconnectedEventArgs e)
        {
            // The fields are cleared first so the handlers return early. The UI thread then stops
            // polling, hides the status bar by applying Idle, and empties the list.
            _talvora = null;
            _copyClient = null;
            _fileBrowser = null;

            Activity?.RunOnUiThread(() =>
            {
                timer?.Cancel();
                UpdateCopyStatusUI(CopyStatus.Idle);

                recyclerView.SetAdapter(null);
            });
        }

        void ISongFragment.OnMoreButtonClicked(object sender, EventArgs e)
        {
            if (_fileBrowser == null) return;

            // The more button offers the whole current folder as a single playable item.
            ContentPopupFragment.Show(new PlayableFolder(_fileBrowser), ParentFragmentManager, "FolderFragmentBottomSheet");
        }

        public void OnCopyContentsButtonTapped()
        {
            Intent intent = new Intent(Context, typeof(SelectCopyTargetActivity));

            // Request code 1 is how OnActivityResult recognises this picker's result.
            StartActivityForResult(intent, 1);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Continues only for request 1 with an OK result while a browser is still present.
            if (requestCode != 1 || resultCode != (int)Result.Ok || _fileBrowser == null)
            {
                return;
            }

            // The chosen target folder comes back in the "Path" extra.
            var target = data.GetStringExtra("Path");

            // Example: with items A (checked), B and C (checked), the list holds the full paths of
            // A and C, in adapter order.
            var selectedFileList = adapter.Items.Where(x => x.Checked).Select(x => _fileBrowser.GetFullPath(x)).ToList();

            Intent intent = new Intent(Context, typeof(CopyStatusActivity));

            // The source paths and the target are passed to the copy status screen as extras named
            // "Source" and "Target".
            intent.PutStringArrayListExtra("Source", selectedFileList);
            intent.PutExtra("Target", target);
            StartActivity(intent);
        }

        void ShowNotSupportedDialog()
        {
            // The dialog cannot be cancelled, so OK is the only way to close it, and the button
            // does nothing else.
            DialogBuilder.Create(Context)
               .SetTitle(Resource.String.text_notsupportedfolder)
               .SetMessage(Resource.String.text_notsupportedfoldermessage)
               .SetCancelable(false)
               .SetPositiveButton(Resource.String.text_ok, (sender, e) =>
               {
               })
               .Show();
        }

        /// <summary>
        /// Returns false at the root or when there is no browser, which leaves the back press to
        /// the host. Otherwise it starts going up and returns true immediately, before GoUp has
        /// finished.
        /// </summary>
        public bool OnBackPressed()
        {
            if(_fileBrowser == null)
            {
                return false;
            }

            var fileBrowser = _fileBrowser;

            if (fileBrowser.IsRootFolder()) return false;

            OnUpButtonPressed(fileBrowser);

            return true;
        }
    }
}
