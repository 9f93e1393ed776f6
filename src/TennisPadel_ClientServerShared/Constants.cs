/*
 * String constants shared by client and server: sport names, a side-change marker and placeholder
 * tokens. The nested API class adds custom HTTP header names, special identifiers and relative
 * route prefixes.
 */
namespace TennisPadel_ClientServerShared;

public static class Constants
{
    public const string NO_SIDECHANGE = "NoSideChange";
    public const string SERVER = "<Server>";
    public const string PLAYER1 = "<Player1>";
    public const string TENNIS = "Tennis";
    public const string PADEL = "Padel";
    public const string PELAAJATUNNUS = "Pelaajatunnus";
    public const string OHJELMATUNNUS = "Ohjelmatunnus";

    public static class API
    {
        public const string TP_HEADER = "X-TennisPadel";
        public const string TP_DEMO_HEADER = "X-TennisPadelDemo";
        public const string TP_MAINTENANCE_HEADER = "X-TennisPadelMaintenance";
        public const string TP_PARTITION_KEY_HEADER = "X-TennisPadelPartition";
        public const string TP_APP_ID_HEADER = "X-TennisPadelAppId";
        public const string DEMO_ID = "<DEMO_ID>";
        public const string MAINTENANCE_ID = "<MAINTENANCE_ID>";
        /// <summary>
        /// Each route prefix ends with a slash, so the next path segment can be appended directly.
        /// </summary>
        public const string DEMO_API = "demo/";
        public const string MAINTENANCE_API = "maintenance/";
        public const string STORAGE_API = "storage/";
    }
}
