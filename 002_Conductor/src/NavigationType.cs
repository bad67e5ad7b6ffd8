namespace Conductor
{
    /// <summary>
    /// The main screen's bottom navigation, in menu order; also the index of each item's badge in
    /// MainActivityHelper.Badges.
    /// </summary>
    public enum NavigationType
    {
        Browser,
        Search,
        Queue,
        Settings
    }
}
