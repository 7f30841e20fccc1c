using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using Microsoft.Office.Interop.Outlook;

namespace MellaLor.Outlook2007.Wrappers
{
    /// <summary>
    /// The user properties of an Outlook item as the wrappers read and write them. The product's own
    /// properties (the "custom" ones) are those named X-... and AGENT; they travel as "NAME:value" lines,
    /// as in the product's vCards.
    /// </summary>
    internal static class ItemProperties
    {
        public static bool IsCustom(string name)
        {
            return name.StartsWith("X-", StringComparison.OrdinalIgnoreCase) || name.Equals("AGENT", StringComparison.OrdinalIgnoreCase);
        }

        public static OlUserPropertyType TypeOf(object value)
        {
            if (value is DateTime) return OlUserPropertyType.olDateTime;
            if (value is bool) return OlUserPropertyType.olYesNo;
            if (value is int || value is long) return OlUserPropertyType.olInteger;
            if (value is double || value is float || value is decimal) return OlUserPropertyType.olNumber;
            return OlUserPropertyType.olText;
        }

        public static OlUserPropertyType ToOutlook(UserPropertyType type)
        {
            return type == UserPropertyType.Internal
                       ? OlUserPropertyType.olOutlookInternal
                       : (OlUserPropertyType)Enum.Parse(typeof(OlUserPropertyType), "ol" + type);
        }

        public static void Set(UserProperties properties, string name, object value, OlUserPropertyType type)
        {
            var property = properties.Find(name);
            if (property != null && property.Type != type)
            {
                property.Delete();
                property = null;
            }
            (property ?? properties.Add(name, type)).Value = value;
        }

        /// <summary>The value as text (dates in the invariant culture); empty when the property is missing.</summary>
        public static string Get(UserProperties properties, string name)
        {
            var property = properties.Find(name);
            if (property == null || property.Value == null)
                return string.Empty;
            return Convert.ToString(property.Value, CultureInfo.InvariantCulture);
        }

        public static void Remove(UserProperties properties, string name)
        {
            var property = properties.Find(name);
            if (property != null)
                property.Delete();
        }

        public static List<string> Custom(UserProperties properties)
        {
            return properties.Where(p => IsCustom(p.Name)).Select(p => p.Name + ":" + Get(properties, p.Name)).ToList();
        }

        /// <summary>Removes the custom properties and gives them back as "NAME:value" lines.</summary>
        public static string[] RemoveCustom(UserProperties properties)
        {
            var removed = Custom(properties).ToArray();
            foreach (var property in properties.Where(p => IsCustom(p.Name)))
                property.Delete();
            return removed;
        }

        /// <summary>Replaces the custom properties with the "NAME:value" lines given.</summary>
        public static void ResetCustom(UserProperties properties, IEnumerable<string> lines)
        {
            RemoveCustom(properties);
            foreach (var line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    Set(properties, line.Substring(0, colon), line.Substring(colon + 1), OlUserPropertyType.olText);
            }
        }
    }
}
