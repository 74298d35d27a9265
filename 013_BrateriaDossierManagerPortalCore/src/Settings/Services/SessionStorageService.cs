/*
 * Wraps the current request's ASP.NET Core session as a simple string key-value store, reaching it
 * through IHttpContextAccessor on every call instead of holding a context. When no HttpContext is
 * available, writes and removals do nothing and reads report the key as absent instead of
 * throwing.
 */
using Microsoft.AspNetCore.Http;

namespace Brateria.DossierManager.Portal.Core.Settings.Services;

public class SessionStorageService
{
    private readonly IHttpContextAccessor httpContextAccessor;

    public SessionStorageService(IHttpContextAccessor httpContextAccessor)
    {
        this.httpContextAccessor = httpContextAccessor;
    }

    public void SetItem(string key, string value)
    {
        HttpContext? httpContext = this.httpContextAccessor.HttpContext;
        if (httpContext == null)
            return;

        httpContext.Session.SetString(key, value);
    }

    public bool ContainsKey(string key)
    {
        HttpContext? httpContext = this.httpContextAccessor.HttpContext;
        if (httpContext == null)
            return false;

        return httpContext.Session.Keys.Contains(key);
    }

    /// <summary>
    /// Returns false with value null when the key is absent, including when there is no
    /// HttpContext. A stored key whose string comes back null yields an empty string and true.
    /// </summary>
    public bool TryGetItem(string key, out string value)
    {
        if (!this.ContainsKey(key))
        {
            value = null!;
            return false;
        }

        HttpContext? httpContext = this.httpContextAccessor.HttpContext;
        if (httpContext == null)
        {
            value = "";
            return false;
        }

        value = httpContext.Session.GetString(key) ?? "";
        return true;
    }

    public void RemoveItem(string key)
    {
        var httpContext = this.httpContextAccessor.HttpContext;
        httpContext?.Session.Remove(key);
    }
}
