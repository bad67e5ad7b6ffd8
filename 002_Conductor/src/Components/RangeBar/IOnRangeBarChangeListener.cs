/*
 * Declares a callback that receives a range bar's left and right pin indexes and their string
 * values.
 */
namespace Conductor.Components.RangeBar
{
    using System;

    interface IOnRangeBarChangeListener
    {
        void OnRangeChangeListener(RangeBar rangeBar,
            Int32 leftPinIndex, Int32 rightPinIndex, String leftPinValue, String rightPinValue);
    }
}
