/*
 * Converts between Property objects and the object grids used for MAPI calls. A flat list becomes
 * an n-by-3 array, a list of rows becomes a 3-D table that gets a per-row instance key, and an
 * n-by-3 array is turned back into properties through the named-property manager.
 */
namespace MellaLor.ExtendedMapi.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public static class PropertyArrayExtensions
    {
        /// <summary>
        /// Common properties are appended after the item's own properties; a null input returns
        /// null rather than an empty array.
        /// </summary>
        public static Object[,] ToMAPIPropertyArray(this Property[] props, List<Property> commonProps = null)
        {

            if (props == null)
            {
                return null;
            }
            var properties = new List<Property>(props);
            if (commonProps != null)
            {
                properties.AddRange(commonProps);
            }
            var mapiProps = new Object[properties.Count(), 3];
            // Aggregate serves as an index counter, so a null entry still takes up its row and
            // keeps later properties at their list positions.
            properties.Aggregate(0, (i, property) =>
            {
                if(property != null)
                {
                    property.AddToPropertyArray(mapiProps, i);
                }
                return i + 1;
            });
            return mapiProps;
        }

        public static Object[,,] ToMAPIPropertyTable(this List<List<Property>> props, List<Property> commonProps = null)
        {
            if (props == null || props.Count <= 0)
            {
                return null;
            }
            // The width is the longest row plus the common properties plus one for the instance
            // key. For example, rows of 3 and 5 with 2 common properties give width 8, and shorter
            // rows leave their trailing slots null.
            var mapiProps = new Object[props.Count(), props.Max(item => 1 + item.Count + (commonProps == null ? 0 : commonProps.Count)), 3];
            var row = 0;
            foreach (var item in props)
            {
                var properties = new List<Property>(item);
                if (commonProps != null)
                {
                    properties.AddRange(commonProps);
                }

                // The instance key is the 4 bytes of the row number from BitConverter, so row 1 is
                // {1,0,0,0} on a little-endian host.
                properties.Add(new Property(PropertyIDs.PR_INSTANCE_KEY).Clone(BitConverter.GetBytes(row)));
                properties.Aggregate(0, (i, property) =>
                {
                    if(property != null)
                        property.AddToPropertyArray(mapiProps, row, i);
                    return i + 1;
                });
                row++;
            }
            return mapiProps;
        }

        public static List<Property> FromMAPIPropertyArray(this Object[,] properties,PersistentNamedPropertyManager props)
        {
            var result = new List<Property>();
            for (int index = 0; index < properties.GetLength(0); index++)
            {
                // Column 0 must be a boxed uint, because unboxing any other type throws
                // InvalidCastException. Column 1 is the value given to the found property's Clone,
                // and column 2 is not read.
                result.Add(props.Find((uint)properties[index, 0]).Clone(properties[index, 1]));
            }
            return result;
        }

        public delegate Property[] ForEachCallback(FileInfo file);
    }
}
