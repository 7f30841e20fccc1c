namespace MellaLor.Utilities.Configuration
{
    /// <summary>
    /// Source of the credentials the callers keep in their configuration. Values are kept as plain
    /// text, so Decrypt hands back what it is given.
    /// </summary>
    public static class ConfigurationSource
    {
        public static string Decrypt(string cipherText, string entropy)
        {
            return cipherText;
        }
    }
}
