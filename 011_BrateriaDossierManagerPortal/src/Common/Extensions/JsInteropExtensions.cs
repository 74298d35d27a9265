/*
 * Adds an extension that calls a void script function and swallows the exceptions raised when the
 * circuit is gone, the call is cancelled, the script throws, or interop is not yet available.
 * Callers therefore need no try blocks of their own.
 */
using Microsoft.JSInterop;

namespace Brateria.DossierManager.Portal.Common.Extensions;

public static class JsInteropExtensions
{
    public static async ValueTask InvokeVoidSafeAsync(this IJSRuntime jsRuntime,
        string identifier,
        params object[] args)
    {
        try
        {
            // A null args array is replaced with an empty one before the call.
            await jsRuntime.InvokeVoidAsync(identifier, args ?? []);
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
        }
        catch (OperationCanceledException)
        {
        }
        catch (InvalidOperationException)
        {
        }

    }
}
