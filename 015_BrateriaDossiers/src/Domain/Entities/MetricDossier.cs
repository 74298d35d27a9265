/*
 * A plain EF Core entity mapped to Dossiers.MetricDossier that holds one day's counts for one
 * dossier; it has no logic, so every value is whatever the writer of the row sets.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    /// <summary>
    /// The counts of one dossier on one day: documents per state, pages, documents and involved
    /// users, with flags marking the last day of a week and of a month.
    /// </summary>
    [Table("MetricDossier", Schema = "Dossiers")]
    public class MetricDossier
    {
        /// <summary>
        /// By EF convention Id is the key; it is a separate Guid, not built from DossierId and
        /// Date.
        /// </summary>
        public Guid Id { get; set; }
        public int DossierId { get; set; }
        /// <summary>
        /// Date is a DateOnly day with no time part, while FirstSeenAt keeps a full DateTime.
        /// </summary>
        public DateOnly Date { get; set; }
        public int Total { get; set; }
        public int TotalInNew { get; set; }
        public int TotalProcessing { get; set; }
        public int TotalValidationReady { get; set; }
        public int TotalValidating { get; set; }
        public int TotalSaved { get; set; }
        public int TotalFinalizing { get; set; }
        public int TotalAnonymized { get; set; }
        public int TotalError { get; set; }
        public int TotalFailure { get; set; }
        public int TotalQueued { get; set; }
        public int TotalSaving { get; set; }
        public int TotalSubsets { get; set; }
        public int TotalLocked { get; set; }
        public int TotalRemoved { get; set; }
        public int TotalStartPages { get; set; }
        public int TotalRemovedPages { get; set; }
        public int TotalRemainingPages { get; set; }
        public int TotalOriginalDocuments { get; set; }
        public int TotalRemainingDocuments { get; set; }
        public int TotalDeduplicatedDocuments { get; set; }
        public int TotalPermanentlyDeletedDocuments { get; set; }
        public int TotalInvolvedUsers { get; set; }
        /// <summary>
        /// The two flags are independent, so a day that ends both a week and a month can have both
        /// set.
        /// </summary>
        public bool FlagEndWeek { get; set; }
        public bool FlagEndMonth { get; set; }
        public DateTime FirstSeenAt { get; set; }
    }
}
