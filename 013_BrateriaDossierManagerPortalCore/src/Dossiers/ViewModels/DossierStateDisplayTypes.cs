/*
 * Maps display types 1 to 6 to the same six colors DossierState uses, and no member has value 0.
 */
using Brateria.DossierManager.Portal.Core.Attributes;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

public enum DossierStateDisplayTypes
{
    [Color("blue")]
    Primary = 1,
    [Color("gray")]
    Secondary = 2,
    [Color("pink")]
    Tertiary = 3,
    [Color("green")]
    Success = 4,
    [Color("orange")]
    Warning = 5,
    [Color("red")]
    Error = 6
}
