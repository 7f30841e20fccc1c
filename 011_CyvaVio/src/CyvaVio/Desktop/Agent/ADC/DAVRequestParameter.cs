using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace CyvaVio.Desktop.Agent.ADC
{
  /// <summary>
  /// An XML element written in the "DAV:" namespace, with no text value of its own.
  /// </summary>
  public class DAVRequestParameter : WebServiceRequestParameter
  {
    /// <summary>
    /// Extra attributes written on the element, e.g. ["xmlns:x"] = "PersonalAgent:".
    /// </summary>
    private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();

    public DAVRequestParameter(string name, params WebServiceRequestParameter[] children)
        : base(name, null, children)
    {
    }

    /// <summary>
    /// An element holding a text value. The value is typed object so that a bare null second
    /// argument still picks the children constructor.
    /// </summary>
    public DAVRequestParameter(string name, object value)
        : base(name, value == null ? null : System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture))
    {
    }

    /// <summary>
    /// Null entries of the list are left out, so optional children can be written inline.
    /// </summary>
    public DAVRequestParameter(string name, IEnumerable<WebServiceRequestParameter> children)
        : base(name, null, children.Where(child => child != null).ToArray())
    {
    }

    public string this[string attribute]
    {
      get { return _attributes[attribute]; }
      set { _attributes[attribute] = value; }
    }

    protected override void WriteStartElement(XmlTextWriter writer)
    {
      writer.WriteStartElement(_name, "DAV:");
      foreach (var attribute in _attributes)
      {
        var parts = attribute.Key.Split(':');
        if (parts.Length == 2 && parts[0] == "xmlns")
        {
          writer.WriteAttributeString("xmlns", parts[1], null, attribute.Value);
        }
        else
        {
          writer.WriteAttributeString(attribute.Key, attribute.Value);
        }
      }
    }
  }

  /// <summary>
  /// A DAV: element with an optional "name" attribute; a null attrib leaves the attribute out.
  /// </summary>
  public class DAVRequestAttribParameter : WebServiceRequestParameter
  {
    private string _attrib;

    public DAVRequestAttribParameter(string name, string value = null, string attrib1 = null, params WebServiceRequestParameter[] parameterItems)
        : base(name, value, parameterItems)
    {
      _attrib = attrib1;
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
