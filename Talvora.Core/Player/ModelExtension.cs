using System;

namespace Talvora.Core.Player
{
    /// <summary>Which models have each section of the advanced settings.</summary>
    public static class ModelExtension
    {
        private static readonly Version NativeDsdSince = new Version(3, 0);

        public static readonly Model[] SupportSpdifMode = { Model.DS, Model.DS2018, Model.DSJr, Model.W20, Model.W20SE };
        public static readonly Model[] SupportNativeDsd = { Model.DS, Model.DS2018, Model.DSJr, Model.W20, Model.W20SE };
        public static readonly Model[] SupportDsdToPcm = { Model.DS, Model.DS2018, Model.DSJr, Model.W20, Model.W20SE };

        /// <summary>The W family: dual wire.</summary>
        public static readonly Model[] W = { Model.W20, Model.W20SE };

        public static readonly Model[] SupportMasterClock = { Model.W20, Model.W20SE };

        /// <summary>The A family: volume behaviour, analog and digital filters.</summary>
        public static readonly Model[] A = { Model.A10, Model.A20, Model.A100 };

        public static readonly Model[] SupportUpsample = { Model.A10, Model.A20, Model.A100, Model.W20SE, Model.DSJr, Model.DS2018 };
        public static readonly Model[] SupportCriticalListenMode = { Model.A20, Model.W20SE, Model.DS2018 };

        public static bool IsACS(this Model model) => model == Model.ACS;

        /// <summary>Native DSD output needs system software 3.0 or later as well.</summary>
        public static bool IsSupportNativeDsd(this Model model, Version systemSoftwareVersion) =>
            Array.IndexOf(SupportNativeDsd, model) >= 0 && systemSoftwareVersion != null && systemSoftwareVersion >= NativeDsdSince;
    }
}
