using System.Xml;

namespace CyvaVio.Desktop.Agent.ADC
{
  /// <summary>
  /// An XML element written in the "DAV:" namespace, with no text value of its own.
  /// </summary>
  public class DAVRequestParameter : WebServiceRequestParameter
  {
    public DAVRequestParameter(string name, params WebServiceRequestParameter[] children)
        : base(name, null, children)
    {
    }

    protected override void WriteStartElement(XmlTextWriter writer)
    {
      writer.WriteStartElement(_name, "DAV:");
    }
  }

  /// <summary>
  /// A DAV: element with an optional "name" attribute; a null attrib leaves the attribute out.
  /// </summary>
  public class DAVRequestAttribParameter : WebServiceRequestParameter
  {
    private string _attrib;

    public DAVRequestAttribParameter(string name, string value, string attrib, params WebServiceRequestParameter[] children)
        : base(name, value, children)
    {
      _attrib = attrib;
    }

    protected override void WriteStartElement(XmlTextWriter writer)
    {
      writer.WriteStartElement(_name, "DAV:");
      if (_attrib != null)
      {
        writer.WriteAttributeString("name", null, _attrib);
      }
    }
  }
}
