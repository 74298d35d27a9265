/*
 * Names token providers: EntraId is 1 and Internal takes 2, so the default value 0 matches
 * neither.
 */
namespace Brateria.Core.Enums;

public enum TokenProvider
{
  EntraId = 1,
  Internal,
}
