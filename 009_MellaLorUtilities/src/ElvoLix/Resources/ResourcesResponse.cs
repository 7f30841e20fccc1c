/*
 * Response carrying localized resource message items and the HTTP status code of the call.
 */
using System.Collections.Generic;
using System.Net;

namespace MellaLor.Utilities.ElvoLix.Resources {
    public class ResourcesResponse {
        public List<ResourceMessageItem> Resources { get; set; }
        public HttpStatusCode StatusCode { get; set; }
    }
}
