using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Dto;

namespace Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Query
{
    /// <summary>
    /// Represents a query to retrieve export file name setting by dossier id.
    /// </summary>
    public class GetExportFileNameSettingByDossierIdQuery : IRequest<GetExportFileNameSettingResponseDto>
    {
        /// <summary>
        /// Bound from the "dossierId" query-string key; when that key is absent, DossierId stays 0.
        /// </summary>
        [FromQuery(Name = "dossierId")]
        public int DossierId { get; set; }
    }
}
