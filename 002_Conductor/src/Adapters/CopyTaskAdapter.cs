/*
 * Shows copy tasks as cards with source, target, a status text and a progress bar. Status is
 * turned into a string resource by the ToResId extension. For a task that is copying, progress and
 * sizes come from the copy client's single shared progress value rather than from the task itself;
 * other states get a fixed 0% or 100%.
 */
using AndroidX.RecyclerView.Widget;
using Android.Content;
using Android.Views;
using Talvora.Core.Utility;
using Conductor.ViewHolders;
using System.Collections.Generic;
using Talvora.Core.Utility.SmartCopier;
using System;

namespace Conductor.Adapters
{
    internal class CopyTaskAdapter : RecyclerView.Adapter
    {
        private readonly List<CopyTask> tasks;
        private readonly CopyClient copyClient;
        private readonly Context context;

        public override int ItemCount => tasks.Count;

        public CopyTaskAdapter(List<CopyTask> tasks, CopyClient copyClient, Context context)
        {
            this.tasks = tasks;
            this.copyClient = copyClient;
            this.context = context;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if(holder is CopyTaskViewHolder copyTaskViewHolder)
            {
                CopyTask task = tasks[position];
                copyTaskViewHolder.Source.Text = task.Source;
                copyTaskViewHolder.Target.Text = task.Target;

                CopyStatus status = task.Status;
                // The status text is set first; for a copying task with size figures it is
                // replaced below by the detailed summary.
                copyTaskViewHolder.Summary.SetText(CopyTaskAdapterUtility.ToResId(status));

                if (status == CopyStatus.Copying)
                {
                    // Progress is read from the copy client, not the task, so every row in the
                    // Copying state shows the same figures.
                    CopyingProgress? progressForCopying = copyClient.Progress.Value.ProgressForCopying;
                    if (!progressForCopying.HasValue)
                    {
                        // With no progress reported, the bind stops here and the bar and
                        // percentage keep whatever this holder last showed.
                        return;
                    }

                    CopyingProgress copyingProgress = progressForCopying.Value;
                    byte progress = copyingProgress.Progress;
                    copyTaskViewHolder.ProgressBar.Progress = progress;
                    copyTaskViewHolder.ProgressTitle.Text = $"{progress}%";

                    // When all three figures are zero there is nothing to report yet, so the plain
                    // status text stays.
                    if (copyingProgress.CopiedSizeInKb == 0 &&
                        copyingProgress.SourceSizeInKb == 0 &&
                        copyingProgress.SpeedInMBPS == 0)
                        return;

                    // Sizes are given in KB and multiplied to bytes before formatting; for example
                    // 512 KB becomes 524288 bytes.
                    var copiedSummary = ByteConverter.ToSize(copyingProgress.CopiedSizeInKb * 1024);
                    var sourceSummary = ByteConverter.ToSize(copyingProgress.SourceSizeInKb * 1024);
                    var speedSummary = copyingProgress.SpeedInMBPS.ToString() + "MB/s";
                    copyTaskViewHolder.Summary.Text =
                        context.GetString(Resource.String.copyTaskSummaryDescription,
                                        copiedSummary, sourceSummary, speedSummary);
                }
                else if (status != CopyStatus.Finished)
                {
                    // Every state other than Copying and Finished shows an empty bar.
                    copyTaskViewHolder.ProgressBar.Progress = 0;
                    copyTaskViewHolder.ProgressTitle.Text = $"0%";
                }
                else if (status == CopyStatus.Finished)
                {
                    // A finished task always shows a full bar, whatever was last reported.
                    copyTaskViewHolder.ProgressBar.Progress = 100;
                    copyTaskViewHolder.ProgressTitle.Text = "100%";
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View view = LayoutInflater
                .From(parent.Context)
                .Inflate(Resource.Layout.Card_CopyTask, parent, false);

            return new CopyTaskViewHolder(view);
        }
    }

    static class CopyTaskAdapterUtility
    {
        /// <summary>
        /// Maps a copy status to the string resource shown on its card.
        /// </summary>
        public static int ToResId(this CopyStatus status)
        {
            switch (status)
            {
                // Any status not listed falls back to the not-ready text.
                default:
                case CopyStatus.NotReady:
                    return Resource.String.copyTaskNotReady;
                case CopyStatus.Ready:
                    return Resource.String.copyTaskReady;
                case CopyStatus.Pending:
                    return Resource.String.copyTaskPending;
                case CopyStatus.PreparingToCopy:
                    return Resource.String.copyTaskPreparing;
                case CopyStatus.ReadyToCopy:
                    return Resource.String.copyTaskReadyToCopy;
                case CopyStatus.Copying:
                    return Resource.String.copyTaskCopying;
                case CopyStatus.Canceled:
                    return Resource.String.copyTaskCanceled;
                // These three statuses all share the failed text.
                case CopyStatus.Ready2Cancel:
                case CopyStatus.FailedToCancel:
                case CopyStatus.Failed:
                    return Resource.String.copyTaskFailed;
                case CopyStatus.Canceling:
                    return Resource.String.copyTaskCanceling;
                case CopyStatus.Finished:
                    return Resource.String.copyTaskCompleted;
            };
        }
    }
}
