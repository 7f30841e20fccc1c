/*
 * Wraps an array of file types, each holding only a FileExtension string, and is tied to the
 * FileTypesListData.xslt resource.
 */
using System.Xml.Serialization;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using MellaLor.Utilities;
namespace MellaLor.JabberAgentService.ADC
{
    [XMLSerializerTransform(ResourceName = "FileTypesListData.xslt")]
    public class FileTypesListData
    {
        public FileTypesData[] FileTypesDataList { get; set; }
    }

    public class FileTypesData
    {
        public string FileExtension { get; set; }
    }
}
