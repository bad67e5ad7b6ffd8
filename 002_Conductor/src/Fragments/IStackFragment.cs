/*
 * Declares a read-only saved-state status and a settable flag about popping the back stack.
 */
namespace Conductor.Fragments
{
    using System;

    interface IStackFragment
    {
        Boolean IsStateSaved { get; }

        Boolean ShouldPopBackStack { get; set; }
    }
}
