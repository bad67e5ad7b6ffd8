using System;

namespace Talvora.Core.Utility
{
    public static class FileSystemUtility
    {
        /// <summary>The folder the core keeps its files in; the app sets it at start-up.</summary>
        public static Func<string> GetDataFolderPath { get; set; }
    }
}
