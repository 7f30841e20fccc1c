/*
 * Sends a typed request body with a given HTTP method and returns the typed response.
 */
using System;

namespace CyvaVio.DesktopCosi.Helpers
{
    internal interface IWebRequestHelper
    {
        TResponse SendRequestWithBody<TRequest, TResponse>(Uri uri, TRequest request, string method)
            where TResponse : class;
    }
}
