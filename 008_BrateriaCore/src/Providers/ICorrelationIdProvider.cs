/*
 * Declares get, set and get-or-create access to a string correlation id.
 */
namespace Brateria.Core.Providers;

public interface ICorrelationIdProvider
{
  string GetOrCreateCorrelationId();

  string GetCorrelationId();

  void SetCorrelationId(string correlationId);
}
