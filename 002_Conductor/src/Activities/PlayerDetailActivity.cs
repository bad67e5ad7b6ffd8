/*
 * Lists the current song's properties as key/value rows and rebuilds them whenever the song
 * changes. UpdateDetails reads the connection's status, turns each known property into text, drops
 * the empty ones and hands the whole list to the nested DetailAdapter. It runs once in OnCreate
 * and then on each SongChanged event, posted to the UI thread. Both helper events are unsubscribed
 * in OnDestroy.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Talvora.Core;
using Talvora.Core.Player;
using Talvora.Core.Utility;
using Conductor.ViewHolders;

namespace Conductor.Activities
{
    /// <summary>
    /// The details of the song playing, one row a property, following the song as it changes.
    /// </summary>
    [Activity(Label = "PlayerDetailActivity", ScreenOrientation = ScreenOrientation.Portrait)]
    public class PlayerDetailActivity : TalvoraBaseActivity
    {
        private readonly DetailAdapter _adapter = new DetailAdapter();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.activity_player_detail);

            FindViewById<ImageView>(Resource.Id.close).Click += (s, e) => Finish();

            var recyclerView = FindViewById<RecyclerView>(Resource.Id.detail_recycler);
            recyclerView.SetLayoutManager(new LinearLayoutManager(this));
            recyclerView.SetAdapter(_adapter);

            // The list is filled once before subscribing, so the screen has rows even if the song
            // never changes.
            UpdateDetails();

            TalvoraHelper.SongChanged += OnSongChanged;
            TalvoraHelper.TalvoraDisconnected += OnTalvoraDisconnected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            TalvoraHelper.SongChanged -= OnSongChanged;
            TalvoraHelper.TalvoraDisconnected -= OnTalvoraDisconnected;
        }

        private void OnSongChanged(object sender, SongChangedEventArgs e)
        {
            // UpdateDetails touches the adapter and the list, so it is posted to the UI thread
            // whatever thread raised the event.
            RunOnUiThread(UpdateDetails);
        }

        /// <summary>Rows whose value the song doesn't have are left out.</summary>
        private void UpdateDetails()
        {
            // With no connection, no status or no song, the list ends up empty rather than
            // failing.
            var status = TalvoraHelper.CurrentTalvora?.Status;
            var song = status?.CurrentSong;
            var rows = new List<(string Key, string Value)>();

            void Add(int keyResId, string value)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    rows.Add((GetString(keyResId), value));
                }
            }

            if (song != null)
            {
                Add(Resource.String.detail_title, song.Title);
                Add(Resource.String.detail_artist, song.ArtistName);
                Add(Resource.String.detail_album, song.AlbumTitle);
                Add(Resource.String.detail_format, song.ContainerFormat);
                // The rate comes from the status, not the song. 44100 shows as 44.1 kHz and 96000
                // as 96 kHz, since the 0.# format drops a zero decimal.
                Add(Resource.String.detail_sampling_rate, status.SamplingRate > 0 ? $"{status.SamplingRate / 1000.0:0.#} kHz" : null);
                Add(Resource.String.detail_bit_width, song.BitWidth > 0 ? $"{song.BitWidth} bit" : null);
                Add(Resource.String.detail_bitrate, song.Bitrate > 0 ? $"{song.Bitrate} kbps" : null);
                // Values of zero or less are passed as null, which Add leaves out, so an unknown
                // number gives no row at all.
                Add(Resource.String.detail_duration, status.Duration > 0 ? status.Duration.ToTimeString() : null);
                Add(Resource.String.detail_size, song.FileSize > 0 ? ByteConverter.ToSize(song.FileSize) : null);
                Add(Resource.String.detail_source, song.ServiceType.GetName());
                Add(Resource.String.detail_path, song.ItemPath);
            }

            // The list is replaced whole and fully redrawn, since rows can appear or vanish
            // between songs.
            _adapter.Rows = rows;
            _adapter.NotifyDataSetChanged();
        }

        private class DetailAdapter : RecyclerView.Adapter
        {
            /// <summary>
            /// The list starts empty, so ItemCount is 0 if the view is bound before the first
            /// update.
            /// </summary>
            public IList<(string Key, string Value)> Rows { get; set; } = new List<(string, string)>();

            public override int ItemCount => Rows.Count;

            public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
            {
                var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_detail, parent, false);
                return new DetailViewHolder(view);
            }

            public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
            {
                // The cast holds because OnCreateViewHolder only ever makes a DetailViewHolder.
                var viewHolder = (DetailViewHolder)holder;
                viewHolder.Key.Text = Rows[position].Key;
                viewHolder.Value.Text = Rows[position].Value;
            }
        }
    }
}
