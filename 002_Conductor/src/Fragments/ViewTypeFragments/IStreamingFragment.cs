/*
 * Declares a fragment that exposes a streaming object collection and an asynchronous title filter,
 * awaited through the returned Task.
 */
namespace Conductor.Fragments.ViewTypeFragments
{
    using Talvora.Core.Contents.Streaming;
    using System;
    using System.Threading.Tasks;

    interface IStreamingFragment
    {
        IStreamingObjectCollection<IStreamingServiceObject> Collection { get; }

        Task ApplyFilter(String title);
    }
}
