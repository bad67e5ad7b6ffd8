using System;
using System.Collections.Generic;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Conductor.ViewHolders;

namespace Conductor.Adapters
{
    /// <summary>
    /// Recent search keywords, shown from the caller's own list. ItemClick passes the row view;
    /// CloseClick passes the remove button, a direct child of the row.
    /// </summary>
    class KeywordAdapter : RecyclerView.Adapter
    {
        private readonly List<string> keywords;

        public KeywordAdapter(List<string> keywords)
        {
            this.keywords = keywords;
        }

        public event EventHandler ItemClick;
        public event EventHandler CloseClick;

        public override int ItemCount => keywords.Count;

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is KeywordViewHolder viewHolder)
                viewHolder.Keyword.Text = keywords[position];
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_keyword, parent, false);
            var viewHolder = new KeywordViewHolder(view);

            var itemView = viewHolder.ItemView;
            itemView.Click += (s, e) => ItemClick?.Invoke(itemView, e);
            viewHolder.Close.Click += (s, e) => CloseClick?.Invoke(s, e);

            return viewHolder;
        }
    }
}
