/*
 * Declares a back-press handler that reports its outcome as a Boolean result.
 */
namespace Conductor.Fragments
{
    interface IOnBackPressed
    {
        bool OnBackPressed();
    }
}
