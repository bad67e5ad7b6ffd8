using System;

namespace Talvora.Core.Utility
{
    public static class Translator
    {
        /// <summary>The app's string resources (Resource.String), for the core to find strings by name.</summary>
        public static Type StringResourceType { get; set; }
    }
}
