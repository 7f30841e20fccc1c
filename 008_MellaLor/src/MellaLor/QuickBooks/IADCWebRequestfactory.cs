/*
 * Declares the request contract for web service calls. Each Send or SendObject overload either
 * takes a ReceiveResponse callback and returns nothing, or returns the WebServiceCallResponse
 * directly. SendObject needs a T with a parameterless constructor, and key defaults to null.
 */
using System.IO;

namespace MellaLor.QuickBooks
{
    public enum BodyContentType
    {
        Xml,
        Json,
        Stream
    };

    public delegate void GetBody(Stream stream);

    public interface IADCWebRequest
    {
        void SendObject<T>(ReceiveResponse callback, T body, string key = null) where T : new();

        void Send(ReceiveResponse callback);
        void Send(ReceiveResponse callback, string body);
        void Send(ReceiveResponse callback, Stream body);

        WebServiceCallResponse Send();
        WebServiceCallResponse Send(string body);
        WebServiceCallResponse Send(Stream body);

        WebServiceCallResponse SendObject<T>(T body, string key = null) where T : new();
    }
}
