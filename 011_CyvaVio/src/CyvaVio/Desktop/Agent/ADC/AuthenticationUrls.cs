namespace CyvaVio.Desktop.Agent.ADC
{
    /// <summary>
    /// Built by the provider factory and by each product connection; nothing reads it.
    /// </summary>
    public class AuthenticationUrls
    {
    }
}
