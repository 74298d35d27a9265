/*
 * Describes a dossier in Dossiers.Dossier: its owning tenant, name, applicant, deadline, creator,
 * assigned users, documents, groups and export settings. Members marked required must be set in
 * the object initializer when a Dossier is created in code. These are the id, tenant, name,
 * applicant, deadline, creator, creation time, user status key, removal flag, and the project,
 * workflow and account ids. StatusHistory and DocumentCount are NotMapped, so they hold only what
 * code puts in them and are not loaded from this table.
 */
using Brateria.Dossiers.Domain.Enums;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Brateria.Dossiers.Domain.Entities
{
    [Table("Dossier", Schema = "Dossiers")]
    public class Dossier
    {
        public required int Id { get; set; }
        public required int TenantId { get; set; }
        public Tenant Tenant { get; set; }
        [StringLength(255)]
        public required string Name { get; set; }
        [StringLength(255)]
        public required string ApplicantName { get; set; }
        public required DateOnly Deadline { get; set; }
        public required int CreatedByUserId { get; set; }
        public User CreatedByUser { get; set; }
        public required DateTime CreatedAt { get; set; }
        public ICollection<User> AssignedUsers { get; set; } = new List<User>();
        /// <summary>
        /// Get-only and initialized empty, so the collection instance stays fixed and documents are
        /// added to it.
        /// </summary>
        public ICollection<Document> Documents { get; } = new List<Document>();
        [NotMapped]
        public ICollection<DossierStatusHistory> StatusHistory { get; set; } = new List<DossierStatusHistory>();
        public ICollection<Group> Groups { get; set; } = new List<Group>();
        public Guid? ExportFileNameSettingId { get; set; }
        public ExportFileNameSetting ExportFileNameSetting { get; set; }
        public required Guid UserStatusKey { get; set; }
        public DateOnly? UserStatusEndDate { get; set; }
        public DateOnly? PlannedRemovalDate { get; set; }
        public required bool IsRemoved { get; set; }
        public int? RemovedByUserId { get; set; }
        public User RemovedByUser { get; set; }
        public bool IsLockedForMove { get; set; }
        [StringLength(255)]
        public string? CaseId { get; set; }
        /// <summary>
        /// Defaults to true, so a new dossier deduplicates unless this is set otherwise.
        /// </summary>
        public bool Deduplicate { get; set; } = true;
        public required int ProjectId { get; set; }
        public required int WorkflowId { get; set; }
        public required int AccountId { get; set; }
        /// <summary>
        /// The export project, workflow and account ids are nullable, unlike the required
        /// ProjectId, WorkflowId and AccountId above.
        /// </summary>
        public int? ExportProjectId { get; set; }
        public int? ExportWorkflowId { get; set; }
        public int? ExportAccountId { get; set; }
        public string? Comment { get; set; }
        public string[]? Tags { get; set; }
        public bool AllDocumentsCompared { get; set; }
        public int Count { get; set; }
        public int NextDocumentNumber { get; set; }
        public bool DossierReHashed { get; set; }
        public double ProgressPercentage { get; set; }
        [NotMapped]
        public int DocumentCount { get; set; }
    }
}
