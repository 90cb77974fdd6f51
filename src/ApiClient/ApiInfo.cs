using BetterPlayerPrefs;

namespace ApiClient
{
    public static class ApiInfo
    {
        /// <summary>
        /// Fallbacks used when no private pref overrides the key. Each property reads Prefs on
        /// every access, so a stored override applies at once, and every access throws once Prefs
        /// is inactive.
        /// </summary>
        private const string DefaultTetraSwapUrl = "https://node1.service.example:13000";
        private const string DefaultTalmeroAccountUrl = "https://node1.service.example:12000";
        private const string DefaultBppSyncUrl = "ws://node1.service.example:22001";

        /// <summary>
        /// The base API url
        /// </summary>
        public static string TetraSwapUrl => Prefs.Get("TetraSwapUrl", DefaultTetraSwapUrl, true);

        /// <summary>
        /// The account API url
        /// </summary>
        public static string TalmeroAccountUrl => Prefs.Get("TalmeroAccountUrl", DefaultTalmeroAccountUrl, true);

        /// <summary>
        /// The bpp sync websocket url
        /// </summary>
        public static string BppSyncUrl => Prefs.Get("BppSyncUrl", DefaultBppSyncUrl, true);
    }
}
