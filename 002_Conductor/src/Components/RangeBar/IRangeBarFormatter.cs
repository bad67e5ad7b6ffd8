namespace Conductor.Components.RangeBar
{
    using System;

    /// <summary>
    /// Formats range bar values for display.
    /// </summary>
    interface IRangeBarFormatter
    {
        /// <summary>
        /// Returns the string to display from the given value.
        /// </summary>
        String Format(String value);
    }
}
