/*
 * Declares async POST and DELETE calls, each taking a TRequest and an endpoint string and
 * returning a TResponse; both type arguments must be classes.
 */
namespace Brateria.Core.Handlers;

public interface IDownstreamApiHandler
{
  Task<TResponse> PostAsync<TRequest, TResponse>(TRequest data, string endpoint)
    where TRequest : class
    where TResponse : class;
  
  Task<TResponse> DeleteAsync<TRequest, TResponse>(TRequest data, string endpoint)
    where TRequest : class
    where TResponse : class;
}
