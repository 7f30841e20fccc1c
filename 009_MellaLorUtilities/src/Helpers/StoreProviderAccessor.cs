using CyvaVio.DesktopCosi;

namespace MellaLor.Utilities.Helpers
{
    /// <summary>Static access to the user's sign-on token store (StoreProvider in its default folder).</summary>
    public static class StoreProviderAccessor
    {
        public static void DeleteToken(string productName, OnePassEnvironment onePassEnvironment, string productKey)
        {
            new StoreProvider().DeleteToken(productName, onePassEnvironment, productKey);
        }

        public static System.Configuration.Configuration GetUserConfigurationFile()
        {
            return new StoreProvider().GetUserConfigurationFile();
        }
    }
}
