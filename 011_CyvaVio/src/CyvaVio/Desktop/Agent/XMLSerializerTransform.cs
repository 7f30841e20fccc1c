/*
 * Attribute that may be placed on a class several times, each instance carrying a ResourceName
 * string and a Key string.
 */
using System;

namespace CyvaVio.Desktop.Agent
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class XMLSerializerTransform : Attribute
    {
        public XMLSerializerTransform()
        {
        }

        public string ResourceName
        {
            get;
            set;
        }

        public string Key
        {
            get;
            set;
        }
    }
}
