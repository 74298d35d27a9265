// Stand-in for the Seq.Api client: replacement of the members this project calls; not the vendor's code.
using System.Net;

namespace Seq.Api;

/// <summary>Thrown when the Seq server answers a request with an error status.</summary>
public class SeqApiException : Exception
{
    public SeqApiException(string message, HttpStatusCode? statusCode) : base(message)
    {
        StatusCode = statusCode;
    }

    public HttpStatusCode? StatusCode { get; }
}
