/*
 * Stores cached access tokens under product name, environment and product key; RequestProcessorV1
 * reads, saves and deletes them.
 */
namespace CyvaVio.DesktopCosi
{
    public interface ILocalStoreProvider
    {
        LocalToken GetToken(string productName, OnePassEnvironment onePassEnvironment, string productKey);
        void SetToken(LocalToken token);
        void DeleteToken(string productName, OnePassEnvironment onePassEnvironment, string productKey);
    }
}
