/*
 * Declares three class-level attributes that only carry data. Two are repeatable and hold a
 * resource name and a key; the third is non-repeatable and holds one path.
 */
using System;
using System.IO;

namespace MellaLor.QuickBooks
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class XMLSerializerTransform : Attribute
    {
        public string ResourceName { get; set; }

        public string Key { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class XMLDeserializerTransform : Attribute
    {
        public string ResourceName { get; set; }

        public string Key { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ADCRequestPath : Attribute
    {
        public string Path { get; set; }
    }
}
