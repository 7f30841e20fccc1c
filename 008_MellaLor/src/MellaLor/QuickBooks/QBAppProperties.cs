/*
 * Process-wide static settings. Country is fixed at "US"; the other properties stay null, 0 or
 * false until some code assigns them.
 */
namespace MellaLor.QuickBooks
{
    public static class QBAppProperties
    {
        public static string Country
        {
            get
            {
                return "US";
            }
        }
        public static string ProductName { get; set; }
        public static string HostMajorVer { get; set; }
        public static string HostMinorVer { get; set; }
        public static short qbXmlSpecVer { get; set; }
        public static bool IsAutoLogin { get; set; }
    }
}
