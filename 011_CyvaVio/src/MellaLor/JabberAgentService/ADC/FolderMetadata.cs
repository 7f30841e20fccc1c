/*
 * Describes a set of resources with expiry, delta and date information. ResourceSet is
 * serializable and cloneable, and ResourceItem reuses it unchanged under a separate XSLT resource.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.Caching;

namespace MellaLor.JabberAgentService.ADC
{
    [Serializable]
    [XMLSerializerTransform(ResourceName = "FolderMetadata.xslt")]
    public class ResourceSet : IExpiring, ICloneable
    {
        private string _expires;

        public ResourceSet()
        {
        }

        /// <summary>
        /// A set describing something the caller created, known to it by localId.
        /// </summary>
        public ResourceSet(string localId)
        {
            LocalId = localId;
        }

        public string LocalId { get; set; }

        public MetaDataTypes CollectionType { get; set; }

        public DateTime CreationDate { get; set; }

        public string Expires
        {
            get
            {
                return _expires;
            }
            set
            {
                _expires = value;
            }
        }

        public Resource[] Resources { get; set; }

        /// <summary>
        /// Expires is kept as text and parsed on every read, so "01:30:00" gives 90 minutes, while
        /// null or empty gives null rather than zero.
        /// </summary>
        public TimeSpan? ExpiresIn
        {
            get
            {
                TimeSpan? ret = null;
                if (!string.IsNullOrEmpty(Expires))
                {
                    ret = TimeSpan.Parse(Expires);
                }
                return ret;
            }
        }

        public bool IsDelta { get; set; }

        public DateTime LatestFullRequestDate { get; set; }

        public DateTime LastModifiedDate { get; set; }

        #region ICloneable Members

        /// <summary>
        /// Copies Expires, IsDelta and LatestFullRequestDate plus a clone of every resource;
        /// LocalId, CollectionType, CreationDate and LastModifiedDate keep their default values in
        /// the copy.
        /// </summary>
        public object Clone()
        {

            ResourceSet ToReturn = new ResourceSet
                                       {
                                           Expires = this.Expires,

                                           IsDelta = this.IsDelta,

                                           LatestFullRequestDate = this.LatestFullRequestDate,

                                           Resources = this.Resources.Select(resource => resource.Clone()).ToArray()

                                       };

            return ToReturn;

        }

        #endregion

    }

    /// <summary>
    /// Adds no members; only its transform resource differs from ResourceSet.
    /// </summary>
    [XMLSerializerTransform(ResourceName = "SingleFolderMetadata.xslt")]
    public class ResourceItem : ResourceSet
    {
    }
}
