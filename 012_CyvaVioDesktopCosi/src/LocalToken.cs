namespace CyvaVio.DesktopCosi
{
    /// <summary>
    /// An access token kept in the local store for one product, environment and product key.
    /// </summary>
    public class LocalToken
    {
        public string AccessToken { get; set; }
        public OnePassEnvironment OnePassEnvironment { get; set; }
        public string ProductName { get; set; }
        public string RegistrationKey { get; set; }
        public string ProductKey { get; set; }
    }
}
