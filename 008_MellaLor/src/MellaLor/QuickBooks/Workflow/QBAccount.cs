/*
 * XML-deserialized list of QuickBooks accounts, read through an XSLT resource into AccountType
 * records. Each record holds the name, type and subtype names, classification, QuickBooks ID and a
 * type-match flag.
 */
using System.Xml.XPath;
using System.Xml.Serialization;
using MellaLor.QuickBooks.Models;

namespace MellaLor.QuickBooks.Workflow
{
    [XmlRoot(ElementName="QBAccounts")]
    [XMLDeserializerTransform(ResourceName = "AccountsGet.xslt")]
    public class QBAccounts: SerializeableContainer<AccountType>
    {
    }

    
    public class AccountType
    {
        public string Name {get;set;}
        public string AccountTypeName {get;set;}
        public string SubTypeName {get;set;}
        public string TypeName {get;set;}
        public string Classification { get; set; }
        public string QBAccountId { get; set; }
        public bool AccountTypeMatch { get; set;}
    }
    
}
