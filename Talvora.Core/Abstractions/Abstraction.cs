using System;
using System.Threading.Tasks;
using Talvora.Core.Player;

namespace Talvora.Core.Abstractions
{
    /// <summary>What the app hands the core at start-up.</summary>
    public static class Abstraction
    {
        /// <summary>The app's current player, or null.</summary>
        internal static Func<ITalvora> GetCurrentTalvora { get; private set; }

        /// <summary>Shows the app's waiting dialog until the task ends.</summary>
        internal static Func<Task, Task> RunWithWaitingDialog { get; private set; }

        public static void Init(Func<ITalvora> getCurrentTalvora, Func<Task, Task> runWithWaitingDialog)
        {
            GetCurrentTalvora = getCurrentTalvora;
            RunWithWaitingDialog = runWithWaitingDialog;
        }
    }
}
