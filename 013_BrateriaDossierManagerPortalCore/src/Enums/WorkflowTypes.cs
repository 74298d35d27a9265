using System.ComponentModel;

namespace Brateria.DossierManager.Portal.Core.Enums;

/// <summary>
/// Descriptions repeat the member names, with values 1 to 3.
/// </summary>
public enum WorkflowTypes
{
    [Description("Anonymize")]
    Anonymize = 1,

    [Description("Unpack")]
    Unpack = 2,

    [Description("Export")]
    Export = 3,
}
