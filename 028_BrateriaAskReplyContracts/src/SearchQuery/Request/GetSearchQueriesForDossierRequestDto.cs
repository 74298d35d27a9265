/*
 * Binds the dossier number from dossierId; an omitted value reads as 0.
 */
using Microsoft.AspNetCore.Mvc;

namespace Brateria.AskReply.Contracts.V1.SearchQuery.Request;

public record GetSearchQueriesForDossierRequestDto
{
    [FromQuery(Name = "dossierId")]
    public int DossierId { get; set; }
}
