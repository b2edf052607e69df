using System.Net;
using System.Windows.Forms;

namespace MekmGlobals {
    /// <summary>
    /// The proxy that the product's HTTP calls use, and the search for a new address of the
    /// incident service after a call failed.
    /// </summary>
    public static class MekmGlobalHttp {
        public enum MekmGlobalHttpProxySearchType {
            /// <summary>Nobody is asked; the search runs on a worker thread.</summary>
            Silent = 0,
            RemoteRepeat = 1,
        }

        public enum NewGlobalMekmHttpDirResult {
            Success,
            NoNewDir,
            ProxyRequired,
            ProxyFailed,
        }

        public static bool UseGlobalProxy = false;
        public static IWebProxy GlobalProxy = null;

        /// <summary>
        /// No directory of other incident service addresses is configured, so the address stays
        /// as it is and the caller tries it once more.
        /// </summary>
        public static NewGlobalMekmHttpDirResult GetNewIncidentApiDir(IWin32Window owner, MekmGlobalHttpProxySearchType searchType, ref string apiUri) {
            return NewGlobalMekmHttpDirResult.NoNewDir;
        }
    }
}
