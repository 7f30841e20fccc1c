using System;
using System.Collections.Generic;
using MellaLor.Utilities.ElvoLix.ResourceMapping;

namespace MellaLor.Utilities.Extensions
{
    public static class ResourceMapperListExtensions
    {
        /// <summary>
        /// Finds the mapper whose display name (or local display name) is the first segment of
        /// displayPath, e.g. "Docs\Sub\a.txt" finds the mapper displayed as "Docs".
        /// </summary>
        public static bool TryFindByDisplayPath(this List<ResourceMapper> mappers, string displayPath, out ResourceMapper mapper)
        {
            mapper = null;
            if (mappers == null || string.IsNullOrEmpty(displayPath))
                return false;

            var path = displayPath.Replace("/", "\\").TrimStart('\\');
            int separator = path.IndexOf('\\');
            var root = separator < 0 ? path : path.Substring(0, separator);

            mapper = mappers.Find(m => string.Equals(m.DisplayName, root, StringComparison.OrdinalIgnoreCase))
                     ?? mappers.Find(m => string.Equals(m.LocalDisplayName, root, StringComparison.OrdinalIgnoreCase));
            return mapper != null;
        }
    }
}
