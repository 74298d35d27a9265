// Stand-in for ITfoxtec.Identity.Saml2.MvcCore's ToGenericHttpRequest: replacement of the members
// this project calls; not the vendor's code.
using System.Collections.Specialized;
using Microsoft.Extensions.Primitives;

namespace ITfoxtec.Identity.Saml2.MvcCore;

public static class HttpRequestExtensions
{
    /// <summary>
    /// Copies the method, query and (for a form post) the form fields of the ASP.NET Core request
    /// into the core library's request, which the bindings read SAMLRequest/SAMLResponse,
    /// RelayState and the signature from. With <paramref name="readBodyAsString"/> the body is
    /// read as text as well (SOAP).
    /// </summary>
    public static Http.HttpRequest ToGenericHttpRequest(this Microsoft.AspNetCore.Http.HttpRequest request,
        bool validate = false, bool readBodyAsString = false)
    {
        var result = new Http.HttpRequest
        {
            Method = request.Method,
            QueryString = request.QueryString.HasValue ? request.QueryString.Value : string.Empty,
            Query = ToNameValueCollection(request.Query),
        };

        if (request.HasFormContentType)
        {
            result.Form = ToNameValueCollection(request.Form);
        }
        else if (readBodyAsString)
        {
            using var reader = new StreamReader(request.Body);
            result.Body = reader.ReadToEndAsync().GetAwaiter().GetResult();
        }

        return result;
    }

    private static NameValueCollection ToNameValueCollection(IEnumerable<KeyValuePair<string, StringValues>> values)
    {
        var collection = new NameValueCollection();
        foreach (var pair in values)
        {
            foreach (var value in pair.Value)
                collection.Add(pair.Key, value);
        }
        return collection;
    }
}
