/*
 * Defines the numbered lifecycle states of a document, each tagged with a Description attribute
 * that holds a Dutch display label kept apart from the member name.
 */
using System.ComponentModel;

namespace Brateria.Enterprise.External.Contracts.V1.Enums
{
    /// <summary>
    /// Values start at 1, so default(DocumentState), which is 0, matches no named member.
    /// </summary>
    public enum DocumentState
    {
        [Description("Nieuw")]
        New = 1,
        [Description("Verwerken")]
        Processing = 2,
        [Description("Klaar voor validatie")]
        ValidationReady = 3,
        [Description("In gebruik")]
        Validating = 4,
        [Description("Uitgesteld")]
        Postponed = 5,
        [Description("Afronden")]
        Finalizing = 6,
        [Description("Klaar")]
        Anonymized = 7,
        [Description("Fout")]
        Error = 8,
        [Description("Uitval")]
        Failure = 9,
        [Description("Wachtrij")]
        Queued = 10,
        [Description("Import in behandeling")]
        ImportPending = 11
    }
}
