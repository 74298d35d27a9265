/*
 * Lists the states a document can pass through, each with an explicit integer value and a Dutch
 * display text in its Description attribute.
 */
using System.ComponentModel;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Enums;

public enum DocumentState
{
    /// <summary>
    /// Numbering starts at 1, so default(DocumentState), which is 0, matches no named member.
    /// </summary>
    [Description("Nieuw")] New = 1,
    [Description("Verwerken")] Processing = 2,
    [Description("Klaar voor validatie")] ValidationReady = 3,
    [Description("In gebruik")] Validating = 4,
    [Description("Uitgesteld")] Postponed = 5,
    [Description("Afronden")] Finalizing = 6,
    [Description("Klaar")] Anonymized = 7,
    [Description("Fout")] Error = 8,
    [Description("Uitval")] Failure = 9,
    [Description("Wachtrij")] Queued = 10,
    [Description("Import in behandeling")] ImportPending = 11
}
