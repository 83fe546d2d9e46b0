/*
 * Read-only contract bundling a string payload, its content type, a default method, a URI-attach
 * flag and a byte array.
 */
using UnityEngine;

namespace Valtanix.Web
{
    public interface IWebRequestPayload
    {
        string Payload { get; }
        string ContentType { get; }
        string DefaultMethod { get; }
        bool AttachToUri { get; }
        byte[] BinaryData { get; }
    }
}
