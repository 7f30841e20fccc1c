/*
 * Wraps an array of categories, each with Id, Name, Color and Scope held as strings, and ties the
 * list to CategoriesListData.xslt.
 */
using System.Xml.Serialization;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using MellaLor.Utilities;
namespace MellaLor.JabberAgentService.ADC
{
    [XMLSerializerTransform(ResourceName = "CategoriesListData.xslt")]
    public class CategoriesListData
    {
        public CategoriesData[] CategoriesDataList { get; set; }
    }

    public class CategoriesData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public string Scope { get; set; }
    }
}
