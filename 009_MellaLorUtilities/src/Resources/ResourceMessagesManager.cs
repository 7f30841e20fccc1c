using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using MellaLor.Utilities.ElvoLix.Resources.Exception;

namespace MellaLor.Utilities.ElvoLix.Resources
{
    /// <summary>
    /// The translated texts of the product, by key. The texts the web service sent, which the
    /// agent stores in FolderLocations.ResourceFilePath, come first; the texts shipped with this
    /// library (ResourceMessages.txt, "key = text" per line) stand in for the rest and are marked
    /// IsFallback. An unknown key translates to itself.
    /// </summary>
    public class ResourceMessagesManager
    {
        private const string FallbackResourceName = "MellaLor.Utilities.ResourceMessages.txt";

        private static readonly ResourceMessagesManager _instance = new ResourceMessagesManager();

        private readonly object _lock = new object();
        private readonly Dictionary<string, string> _fallback;
        private Dictionary<string, string> _server;

        private ResourceMessagesManager()
        {
            _fallback = LoadFallback();
        }

        public static ResourceMessagesManager Instance()
        {
            return _instance;
        }

        public string GetResourceTranslation(string key)
        {
            if (string.IsNullOrEmpty(key))
                return key;

            string text;
            if (ServerTexts().TryGetValue(key, out text) || _fallback.TryGetValue(key, out text))
                return text;
            return key;
        }

        /// <summary>
        /// The items of the given keys. Keys the service sent come as they are; with useFallback the
        /// others come from the shipped texts (IsFallback). Throws ResourcesNotFoundException when
        /// not one key can be found.
        /// </summary>
        public IEnumerable<ResourceMessageItem> GetResources(IEnumerable<string> keys, bool useFallback)
        {
            var server = ServerTexts();
            var items = new List<ResourceMessageItem>();
            foreach (var key in keys.Distinct())
            {
                string text;
                if (server.TryGetValue(key, out text))
                    items.Add(new ResourceMessageItem { Key = key, Message = text, Title = text, IsFallback = false });
                else if (useFallback && _fallback.TryGetValue(key, out text))
                    items.Add(new ResourceMessageItem { Key = key, Message = text, Title = text, IsFallback = true });
            }

            if (items.Count == 0 && keys.Any())
                throw new ResourcesNotFoundException();
            return items;
        }

        /// <summary>Reads the texts stored by the agent again, e.g. after it fetched new ones.</summary>
        public void Refresh()
        {
            lock (_lock)
            {
                _server = null;
            }
        }

        private Dictionary<string, string> ServerTexts()
        {
            lock (_lock)
            {
                return _server ?? (_server = LoadServerTexts());
            }
        }

        private static Dictionary<string, string> LoadServerTexts()
        {
            var texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                var path = FolderLocations.ResourceFilePath;
                if (!File.Exists(path))
                    return texts;

                using (var reader = new ResXResourceReader(path))
                {
                    foreach (DictionaryEntry entry in reader)
                        texts[entry.Key.ToString()] = entry.Value == null ? string.Empty : entry.Value.ToString();
                }
            }
            catch (System.Exception ex)
            {
                Context.Current.Logger.Warn("The stored translations could not be read.", ex);
            }
            return texts;
        }

        private static Dictionary<string, string> LoadFallback()
        {
            var texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FallbackResourceName))
            {
                if (stream == null)
                    return texts;

                using (var reader = new StreamReader(stream))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                            continue;
                        int separator = line.IndexOf(" = ", StringComparison.Ordinal);
                        if (separator <= 0)
                            continue;
                        texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 3).Replace("\\n", Environment.NewLine);
                    }
                }
            }
            return texts;
        }
    }
}
