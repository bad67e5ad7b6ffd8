/*
 * Base types for the streaming list adapters. ViewType names the two row kinds, Item = 1 and
 * Loading = 2. The generic form counts rows from Items and exposes Items as an
 * IStreamingObjectCollection, or null when it is not one.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Talvora.Core.Contents.Streaming;

namespace Conductor.Adapters
{
    public abstract class StreamingAdapter : RecyclerView.Adapter
    {
        public enum ViewType
        {
            Item = 1,
            Loading
        }
    }

    public abstract class StreamingAdapter<T> : StreamingAdapter where T : IStreamingServiceObject
    {
        protected abstract IReadOnlyList<T> Items { get; }

        public override int ItemCount => Items.Count;

        protected IStreamingObjectCollection<T> Collection => Items as IStreamingObjectCollection<T>;
    }
}
