/*
 * Carries the data needed to start or reprocess a process for one dossier document. It is bound
 * from JSON by System.Text.Json using the property names given, and checked by DataAnnotations
 * validation. Being a record, two instances with equal property values compare equal.
 */
using Brateria.Enterprise.DossierManager.Contracts.V1.Enums;
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto
{
    public record CreateProcessReprocessRequestDto
    {
        /// <summary>
        /// Required value types are declared nullable so that a missing JSON value stays null and
        /// fails validation, instead of defaulting to 0 and passing.
        /// </summary>
        [JsonPropertyName("projectId")]
        [Required]
        public int? ProjectId { get; set; }

        [JsonPropertyName("accountId")]
        [Required]
        public int? AccountId { get; set; }

        [JsonPropertyName("workflowId")]
        [Required]
        public int? WorkflowId { get; set; }

        [JsonPropertyName("metaDataPath")]
        [Required]
        public string MetaDataPath { get; set; }

        [JsonPropertyName("userFileName")]
        [Required]
        public string UserFileName { get; set; }

        [JsonPropertyName("pdfFilePath")]
        [Required]
        public string PdfFilePath { get; set; }

        [JsonPropertyName("dossierId")]
        [Required]
        public int? DossierId { get; set; }

        [JsonPropertyName("dossierName")]
        [Required]
        public string DossierName { get; set; }

        [JsonPropertyName("dossierDocumentId")]
        [Required]
        public Guid? DossierDocumentId { get; set; }

        /// <summary>
        /// Optional integer form of the document id, sent beside the required Guid form.
        /// </summary>
        [JsonPropertyName("dossierDocumentIdInt")]
        public int? DossierDocumentIdInt { get; set; }

        [JsonPropertyName("dossierDocumentParentId")]
        public Guid? DossierDocumentParentId { get; set; }

        [JsonPropertyName("virtualTenantId")]
        [Required]
        public Guid? VirtualTenantId { get; set; }

        /// <summary>
        /// Validation fails when the text is longer than 200 characters.
        /// </summary>
        [JsonPropertyName("tagDescription")]
        [Required, StringLength(200)]
        public string TagDescription { get; set; }

        /// <summary>
        /// The JSON name is all lowercase, and the default name matching in System.Text.Json is
        /// case-sensitive.
        /// </summary>
        [JsonPropertyName("accesslabel")]
        public string AccessLabel { get; set; }


        [JsonPropertyName("documentTags")]
        public string DocumentTags { get; set; }

        [JsonPropertyName("transactionId")]
        public Guid? TransactionId { get; set; }

        [JsonPropertyName("oldState")]
        public DocumentState? OldState { get; set; }

        /// <summary>
        /// Non-nullable flags have no Required attribute and become false when absent from the
        /// JSON.
        /// </summary>
        [JsonPropertyName("isExcluded")]
        public bool IsExcluded { get; set; }

        [JsonPropertyName("isParent")]
        public bool IsParent { get; set; }

        [JsonPropertyName("priority")]
        public int? Priority { get; set; }

        [JsonPropertyName("groupId")]
        public Guid? GroupId { get; set; }

        [JsonPropertyName("skipValidationWhenValid")]
        public bool SkipValidationWhenValid { get; set; }
    }
}
