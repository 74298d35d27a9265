/*
 * Carries a workflow's name and its workflow, project and account IDs, with data-annotation rules
 * that a validator checks.
 */
using System.ComponentModel.DataAnnotations;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Components
{
    public class WorkflowModel
    {
        /// <summary>
        /// Required rejects null, empty and whitespace-only names, and the length rules then allow
        /// 5 to 20 characters, so "Flow" fails and "Intake" passes.
        /// </summary>
        [Required(ErrorMessage = "Workflow name is required.")]
        [MinLength(5, ErrorMessage = "Workflow naam moet minstens 5 karakters bevatten.")]
        [MaxLength(20, ErrorMessage = "Workflow naam mag niet langer zijn dan 20 karakters.")]
        public string WorkflowName { get; set; }

        /// <summary>
        /// The int? type lets an empty field stay null so Required can flag it, and Range then
        /// rejects 0 and negatives.
        /// </summary>
        [Required(ErrorMessage = "Workflow ID is required.")]
        [System.ComponentModel.DataAnnotations.Range(1, int.MaxValue, ErrorMessage = "Workflow ID moet minstens 1 zijn.")]
        public int? WorkflowId { get; set; }


        [Required(ErrorMessage = "Project ID is required.")]
        [System.ComponentModel.DataAnnotations.Range(1, int.MaxValue, ErrorMessage = "Project ID moet minstens 1 zijn.")]
        public int? ProjectId { get; set; }

        [Required(ErrorMessage = "Account ID is required.")]
        [System.ComponentModel.DataAnnotations.Range(1, int.MaxValue, ErrorMessage = "Account ID moet minstens 1 zijn.")]
        public int? AccountId { get; set; }
    }
}
