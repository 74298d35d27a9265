/*
 * Wraps the rest of the pipeline in a try/catch. A caught exception is mapped to a status by
 * GetStatusCode, then logged as an error with its stack when the status is 500 or above, and as a
 * warning with only its message otherwise. The exception is then written as a problem+json body
 * unless the response has already begun.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Brateria.Core.Exceptions;
using Serilog;

namespace Brateria.DossierManager.Api.Middleware;

/// <summary>
/// Turns an exception thrown further down the pipeline into a ProblemDetails answer whose detail is
/// the exception's message, with the status its kind stands for (500 for any other kind).
/// </summary>
public class ExceptionHandlingMiddleware(RequestDelegate next)
{
    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            await next(context);
        }
        catch (Exception exception)
        {
            var statusCode = GetStatusCode(exception);
            // Only the fallback 500 reaches this branch, because every other code GetStatusCode
            // returns (400, 403, 404, 409, 423) is below 500.
            if (statusCode >= StatusCodes.Status500InternalServerError)
            {
                Log.Error(exception, "Unhandled exception on {RequestMethod} {RequestPath}", context.Request.Method, context.Request.Path.Value);
            }
            else
            {
                Log.Warning("Request {RequestMethod} {RequestPath} failed with {StatusCode}: {Message}", context.Request.Method, context.Request.Path.Value, statusCode, exception.Message);
            }

            // Once the response has started, the status can no longer change.
            if (context.Response.HasStarted)
            {
                // A bare throw keeps the original stack and passes the exception to whatever runs
                // above this middleware.
                throw;
            }

            var problemDetails = new ProblemDetails
            {
                Status = statusCode,
                Title = exception.GetType().Name,
                Detail = exception.Message,
                Instance = context.Request.Path
            };
            // Both validation kinds add an "errors" extension: this code's own ValidationException
            // puts in its Errors value, while FluentValidation's is reduced to an array of message
            // strings.
            if (exception is ValidationException validationException)
            {
                problemDetails.Extensions["errors"] = validationException.Errors;
            }
            else if (exception is FluentValidation.ValidationException fluentValidationException)
            {
                problemDetails.Extensions["errors"] = fluentValidationException.Errors.Select(e => e.ErrorMessage).ToArray();
            }

            // This drops headers and body written so far, which is allowed only because HasStarted
            // was false above.
            context.Response.Clear();
            context.Response.StatusCode = statusCode;
            await context.Response.WriteAsJsonAsync(problemDetails, (System.Text.Json.JsonSerializerOptions?)null, "application/problem+json");
        }
    }

    /// <summary>
    /// Only the first arm that matches counts. For example, an ArgumentNullException is an
    /// ArgumentException and therefore maps to 400, and any unlisted type maps to 500.
    /// </summary>
    private static int GetStatusCode(Exception exception) => exception switch
    {
        ValidationException or FluentValidation.ValidationException or ArgumentException or BadHttpRequestException => StatusCodes.Status400BadRequest,
        UnauthorizedAccessException => StatusCodes.Status403Forbidden,
        KeyNotFoundException => StatusCodes.Status404NotFound,
        ConflictException or IllegalStateTransitionException => StatusCodes.Status409Conflict,
        LockedException => StatusCodes.Status423Locked,
        _ => StatusCodes.Status500InternalServerError
    };
}
