/*
 * Holds route template strings for the enterprise process endpoints: one base path plus relative
 * segments that sit under it.
 */
namespace Brateria.Enterprise.External.Contracts.V1.Constants
{
    public class EnterpriseRouteConstants
    {
        public const string Processes = "api/enterprise/v1/process";

        public const string ProcessReprocessing = "reprocessing";
        public const string ProcessReprocessingBulk = "reprocessingbulk";
        /// <summary>
        /// The {groupId:guid} segment uses route constraint syntax, so only a GUID-formatted value
        /// matches and binds to groupId.
        /// </summary>
        public const string ProcessReprocessingBulkByGroupId = "reprocessingbulk/{groupId:guid}";
        public const string ProcessExporting = "exporting";
        public const string ProcessesGetById = "GetById";
        public const string ProcessesGetAll = "GetAll";
    }
}
