/*
 * Request naming which ResourceMapper type to map, and the response that carries the resulting
 * mappers; Mappers stays null until a caller assigns it.
 */
using System;

namespace MellaLor.Utilities.ElvoLix.ResourceMapping
{
    public class ResourceMappingRequest 
    {
        /// <summary>
        /// Defined this way for serialization purpose
        /// </summary>
        private ResourceMappingRequest()
        {
        }

        public ResourceMappingRequest(ResourceMapper.Types type)
        {
            this.Type = type;
        }
        public ResourceMapper.Types Type { get; set; }
    }

    public class ResourceMappingResponse
    {
        public System.Collections.Generic.List<ResourceMapper> Mappers { get; set; }
    }
}
