/*
 * Declares a callback that supplies the pin text for a range bar tick index.
 */
namespace Conductor.Components.RangeBar
{
    using System;

    interface IOnRangeBarTextListener
    {
        String GetPinValue(RangeBar rangeBar, Int32 tickIndex);
    }
}
