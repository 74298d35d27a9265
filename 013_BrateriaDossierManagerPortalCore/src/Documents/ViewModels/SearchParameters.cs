/*
 * Bundles the criteria for one search within a dossier.
 */
using System;

namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels
{
    public class SearchParameters
    {
        public int DossierId { get; set; }
        /// <summary>
        /// The null! default only silences nullable warnings, so the value stays null until it is
        /// set; Filter below works the same way.
        /// </summary>
        public string SearchTerm { get; set; } = null!;
        public Guid? SubsetId { get; set; }

        public DocumentFilterViewModel Filter { get; set; } = null!;

        public bool OnlyWithPageComments { get; set; }
    }
}
