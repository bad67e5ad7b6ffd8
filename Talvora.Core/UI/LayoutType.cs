namespace Talvora.Core.UI
{
    /// <summary>
    /// How albums are laid out. The album layout popup casts its item ids 0, 1 and 2 to it; the
    /// album screens and the adapter name the same three layouts their own way.
    /// </summary>
    public enum LayoutType
    {
        /// <summary>Large covers in a grid of as many columns as the screen takes.</summary>
        Large = 0,
        /// <summary>Smaller covers, three columns.</summary>
        Medium = 1,
        List = 2,

        Grid = Large,
        Small = Medium,
        Cover = Medium,
    }
}
