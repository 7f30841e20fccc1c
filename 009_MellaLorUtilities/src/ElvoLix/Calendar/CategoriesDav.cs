using System;
using System.Net;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// A calendar category of the service.
    /// </summary>
    [Serializable]
    public class CategoriesDav
    {
        public CategoriesDav()
        {
        }

        public CategoriesDav(string id, string name, string color, string scope)
        {
            Id = id;
            Name = name;
            Color = color;
            Scope = scope;
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public string Color { get; set; }

        public string Scope { get; set; }
    }

    /// <summary>
    /// Answer to a categories request; the status travels here as well, since only the categories
    /// themselves are serialized with the list.
    /// </summary>
    public class CategoriesDavResponse
    {
        public CategoriesDavList Categories { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
