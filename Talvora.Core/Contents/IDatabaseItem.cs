namespace Talvora.Core.Contents
{
    /// <summary>An item of the player's library database.</summary>
    public interface IDatabaseItem
    {
        int dbID { get; }
    }
}
