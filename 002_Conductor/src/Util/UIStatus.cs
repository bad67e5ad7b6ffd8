using Conductor.Fragments;

namespace Conductor.Util
{
    public static class UIStatus
    {
        /// <summary>Whether the browser's library filter narrows the lists.</summary>
        public static bool IsFiltered => BrowserFragment.Instance?.Filter?.Count > 0;
    }
}
