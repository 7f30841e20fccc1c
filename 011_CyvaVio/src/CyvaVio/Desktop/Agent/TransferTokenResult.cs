/*
 * Carries one transfer token; its attribute names an XSLT resource.
 */
namespace CyvaVio.Desktop.Agent
{
  [XMLSerializerTransform(ResourceName = "TransferTokenCreate.xslt")]
  public class TransferTokenResult
  {
    public string TransferToken { get; set; }
  }
}
