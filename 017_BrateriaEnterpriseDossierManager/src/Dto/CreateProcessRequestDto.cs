using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto
{
    /// <summary>
    /// Request DTO for creating a new process
    /// </summary>
    public record CreateProcessRequestDto
    {
        /// <summary>
        /// Project ID (Required)
        /// </summary>
        [JsonPropertyName("project")]
        [Required]
        public int? ProjectId { get; set; }

        /// <summary>
        /// Account ID (Required)
        /// </summary>
        [JsonPropertyName("account")]
        [Required]
        public int? AccountId { get; set; }

        /// <summary>
        /// Workflow ID (Required)
        /// </summary>
        [Required]
        [JsonPropertyName("flow")]
        public int? WorkflowId { get; set; }

        /// <summary>
        /// File path (Required)
        /// </summary>
        [Required]
        [JsonPropertyName("filePath")]
        public string FilePath { get; set; }

        /// <summary>
        /// Optional metadata file path
        /// </summary>
        [JsonPropertyName("metaDataPath")]
        public string MetaDataPath { get; set; }

        /// <summary>
        /// Original file name (Required)
        /// </summary>
        [Required]
        [JsonPropertyName("originalFileName")]
        public string OriginalFileName { get; set; }

        /// <summary>
        /// User file name (Required)
        /// </summary>
        [Required]
        [JsonPropertyName("userFileName")]
        public string UserFileName { get; set; }

        /// <summary>
        /// Dossier ID (Required)
        /// </summary>
        [Required]
        [JsonPropertyName("dossierId")]
        public int? DossierId { get; set; }

        /// <summary>
        /// Dossier Document ID as GUID (Required)
        /// </summary>
        [Required]
        [JsonPropertyName("dossierDocumentId")]
        public Guid? DossierDocumentId { get; set; }

        /// <summary>
        /// Dossier Document ID as integer (Required)
        /// </summary>
        [Required]
        [JsonPropertyName("dossierDocumentIdInt")]
        public int? DossierDocumentIdInt { get; set; }

        /// <summary>
        /// Virtual Tenant ID (Required)
        /// </summary>
        [Required]
        [JsonPropertyName("virtualTenantId")]
        public Guid? VirtualTenantId { get; set; }

        /// <summary>
        /// Tag description (Required)
        /// </summary>
        [Required]
        [JsonPropertyName("tagDescription")]
        [StringLength(255)]
        public string TagDescription { get; set; }

        /// <summary>
        /// Access label (Optional)
        /// </summary>
        [JsonPropertyName("accesslabel")]
        public string AccessLabel { get; set; }

        /// <summary>
        /// Document tags (Optional)
        /// </summary>
        [JsonPropertyName("documentTags")]
        public string DocumentTags { get; set; }

        /// <summary>
        /// Subset ID (Optional)
        /// </summary>
        [JsonPropertyName("subSetId")]
        public Guid? SubSetId { get; set; }

        /// <summary>
        /// Transaction ID (Optional)
        /// </summary>
        [JsonPropertyName("transactionId")]
        public Guid? TransactionId { get; set; }

        /// <summary>
        /// Priority (Optional)
        /// </summary>
        [JsonPropertyName("priority")]
        public int? Priority { get; set; }

        /// <summary>
        /// Group ID (Optional)
        /// </summary>
        [JsonPropertyName("groupId")]
        public Guid? GroupId { get; set; }

        /// <summary>
        /// Metadata fields (Optional)
        /// </summary>
        [JsonPropertyName("metadataFields")]
        public string MetadataFields { get; set; }
    }
}
