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

    // The names the workflow dialog uses for the same types, with the same descriptions.
    [Description("Anonymize")]
    AnonymizeWorkflow = Anonymize,

    [Description("Unpack")]
    UnpackWorkflow = Unpack,

    [Description("Export")]
    ExportWorkflow = Export,
}
