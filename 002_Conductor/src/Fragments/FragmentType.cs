namespace Conductor.Fragments
{
    /// <summary>The tabs of the queue screen, by position.</summary>
    public enum FragmentType
    {
        Queue = 0,
        Playlist = 1
    }
}
