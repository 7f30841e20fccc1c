/*
 * Joins category names into one comma-separated string.
 */
using System.Linq;

namespace MellaLor.ExtendedMapi.Helpers.Categories
{
    public class CategoriesParser
    {
        internal string Categories { get; private set; }

        public CategoriesParser(string[] categories)
        {
            Categories = ParseCategoriesList(categories);
        }

        public string ParseCategoriesList(string[] categories)
        {
            string catString = string.Empty;
            if (categories.Count() != 0)
            {
                // Each name is prefixed with a comma and the leading commas are trimmed, so
                // {"Work","Home"} gives ",Work,Home" and then "Work,Home"; an empty array gives an
                // empty string.
                catString =
                    categories.Aggregate(string.Empty, (current, sCat) => current + "," + sCat).TrimStart(',');
            }
            return catString;
        }
    }
}
