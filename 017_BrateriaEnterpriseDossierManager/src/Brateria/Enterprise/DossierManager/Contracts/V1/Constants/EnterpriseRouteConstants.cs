/*
 * Route template strings for the enterprise process API, held as compile-time constants: one
 * absolute base path plus shorter segments written without it.
 */
namespace Brateria.Enterprise.DossierManager.Contracts.V1.Constants
{

    public class EnterpriseRouteConstants
    {
        public const string Processes = "api/enterprise/v1/process";
        public const string ProcessReprocessing = "reprocessing";
        public const string ProcessReprocessingBulk = "reprocessingbulk";
        /// <summary>
        /// The {groupId:guid} route constraint matches this template only when that segment parses
        /// as a Guid.
        /// </summary>
        public const string ProcessReprocessingBulkByGroupId = "reprocessingbulk/{groupId:guid}";
        public const string ProcessExporting = "exporting";
        public const string ProcessesGetById = "GetById";
        public const string ProcessesGetAll = "GetAll";
    }
}
