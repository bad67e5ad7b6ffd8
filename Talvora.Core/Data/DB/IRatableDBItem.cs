namespace Talvora.Core.Data.DB
{
    public interface IRatableDBItem
    {
        /// <summary>0 to 5 stars, 0 for none.</summary>
        byte Rating { get; }
    }
}
