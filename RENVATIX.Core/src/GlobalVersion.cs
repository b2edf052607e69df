/*
 * Collects compile-time version strings and product names along with process-wide mode flags. Most
 * version constants are built by joining the four Internal parts. Changing those parts therefore
 * updates every dependent constant at compile time. LicenseVersion is computed once when the type
 * initializes, and FormatFullDisplayVersion turns a runtime Version into display text.
 */
using System;
using System.Windows.Forms;

namespace RENVATIX
{
    public static class GlobalVersion
    {
        #region Internal Version
        /// <summary>
        /// Must stay integer text, because LicenseVersion parses Major and Minor with int.Parse
        /// during type initialization and a non-numeric value makes that throw.
        /// </summary>
        private const string InternalMajor = "24";
        private const string InternalMinor = "1";
        private const string InternalBuild = "0";
        private const string InternalRevision = "1107";
        private const string InternalSuffix = "";

        private const string InternalSuffix2 = ""; // Nur für die Service-Version
        #endregion

        public static bool HandbuchMode = false;
        /// <summary>
        /// Unlike the static mode flags below, this is const and cannot be switched at run time.
        /// </summary>
        public const bool IsTestversion = false;
        public static bool TestMode = false;
        public static bool OemMode = false;
        public static bool DevMode = false;
        public static bool DpiMode = false;
        public static bool DemoMode = false;
        public static bool ResellerMode = false;
        public static DateTime LicenseValidDate = new DateTime(2000, 1, 1);

        public const string Copyright = "Mobile Obdario GmbH © 2006-2024";
        public const int HandbuchBedienrechteSeite = 629;
        public const string HandbuchBedienrechteKapitel = "5.21";
        public const bool TestUpdatePhp = false;

        public static bool SeparateConnectionPools = true;

        public static bool AllowZippedBackupTransfer = false;

        /// <summary>
        /// With Major "24" and Minor "1" this is 20000 + 240 + 1 = 20241.
        /// </summary>
        public static readonly int LicenseVersion = 20000 + int.Parse(InternalMajor) * 10 + int.Parse(InternalMinor);

        #region internal 
        public const string InternalVersion = InternalMajor + "." + InternalMinor + "." + InternalBuild + "." + InternalRevision; // build number, laut MS muss das vorhanden sein, der Vergleichsoperator erlaubt nur Integer

        public static string FormatFullDisplayVersion(Version ver, string suffix)
        {
            if (ver.Major >= 17) return "20" + ver.Major.ToString("00") + (ver.Minor == 0 ? "" : "." + ver.Minor.ToString()) + (ver.Build == 0 ? "" : " SR" + ver.Build.ToString()) + suffix;
            else return ver.ToString() + (suffix == "" ? "" : " " + suffix);
        }

        public const string InternalVersionAbout = InternalMajor + "." + InternalMinor + "." + InternalBuild + "." + InternalRevision;

        public const string InternalMainDllVersion = InternalMajor + "." + InternalMinor;
        /// <summary>
        /// Yields "2024.1" from the current parts, matching FormatFullDisplayVersion for a zero
        /// Build.
        /// </summary>
        public const string MainDisplayVersion = "20" + InternalMajor + "." + InternalMinor;
        #endregion

        #region Suffix
        public static bool LightMode = false;

        public const string Suffix = "";
        public const string LightModeSuffix = "";
        #endregion

        #region Common
        public const string Company = "Mobile Obdario GmbH";
        public const string Trademark = "Mobile Obdario";
        public const string CommonProductName = "Mobile Obdario 2024.1";
        public const string CommonDescription = "Mobile Obdario 2024.1 Component";
        public const string CommonVersion = InternalVersion;
        #endregion

        #region Setup
        public const string SetupAssemblyVersion = "7.0.1.0";
        public const string SetupDisplayVersion = "7.0.1";
        public const int SetupVersionNumber = 25;
        #endregion

        #region FirewallAdjuster
        public const string FirewallAdjusterVersion = InternalVersion;
        public const string FirewallAdjusterDisplayVersion = MainDisplayVersion;
        #endregion

        #region QuadeVel
        public const string QuadeVelVersion = InternalVersion;
        public const string QuadeVelFileVersion = InternalVersion;
        public const string QuadeVelVersionSuffix = "";
        public const string QuadeVelProductName = "Mobile Obdario Database Configurator 2024.1";
        #endregion

        #region LANNEZO
        public const string LannezoDisplaySubVersion = "";
        public const string LannezoDisplayFullVersion = MainDisplayVersion + LannezoDisplaySubVersion;
        /// <summary>
        /// Appends the revision, for example "2024.1 (1107)".
        /// </summary>
        public const string LannezoDisplayFullVersion2 = MainDisplayVersion + " (" + InternalRevision + ")";
        public const string LannezoFileVersion = InternalVersion;
        public const string SelleNexSuffix = "";
        public const string LannezoProductName = "Mobile Obdario Manager 2024.1";
        #endregion

        #region LannezoCommunicator
        public const string LannezoCommunicatorDisplayFullVersion = MainDisplayVersion + "";
        public const string LannezoCommunicatorVersion = InternalVersion;
        public const string LannezoCommunicatorVersionSuffix = "";
        public const string LannezoCommunicatorProductName = "Mobile Obdario Communicator 2024.1";
        #endregion

        #region LannezoService
        public const string ServiceVersion = InternalVersion;
        public const string ServiceVersionSuffix = InternalSuffix2 + "";
        public const string ServiceProductName = "Mobile Obdario Service 2024.1";
        public const string ServiceConfigProductName = "Mobile Obdario Service Configurator 2024.1";
        /// <summary>
        /// While InternalSuffix2 is empty, this equals MainDisplayVersion.
        /// </summary>
        public const string ServiceFullVersion = MainDisplayVersion + "" + "" + InternalSuffix2;
        public const string ServiceVersionAbout = InternalMajor + "." + InternalMinor + "." + InternalBuild + "." + InternalRevision + "" + "";
        public const string ServiceVersionInternalSuffix = "";
        public const string ServiceFileVersion = InternalVersion;
        #endregion
    }
}
