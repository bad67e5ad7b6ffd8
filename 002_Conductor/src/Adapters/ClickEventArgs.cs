using System;

namespace Conductor.Adapters
{
    public class ClickEventArgs : EventArgs
    {
        /// <summary>The row's adapter position.</summary>
        public int Position { get; set; }
    }
}
