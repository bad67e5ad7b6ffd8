/*
 * Formats byte counts for display.
 */
namespace Talvora.Core.Utility
{
    public static class ByteConverter
    {
        private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>A size for people, in steps of 1024, e.g. "1.5 MB".</summary>
        public static string ToSize(long bytes)
        {
            double size = bytes;
            var unit = 0;
            // Stops at TB, so larger sizes show as thousands of TB; for example, 1536 becomes "1.5
            // KB" and 1023 stays "1023 B".
            while (size >= 1024 && unit < Units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? $"{bytes} B" : $"{size:0.#} {Units[unit]}";
        }
    }
}
