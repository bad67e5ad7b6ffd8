/*
 * Declares a single method that turns a pin value string into another string.
 */
namespace Conductor.Components.RangeBar
{
    using System;

    interface IPinTextFormatter
    {
        String GetText(String value);
    }
}
