/*
 * Holds the input for moving one document: its id, an optional new parent, a target order index
 * and a hierarchy string.
 */
using System;

namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels
{
    public class DocumentMoveModel
    {
        public Guid DocumentId { get; set; }
        /// <summary>
        /// Nullable, so a move may carry no parent id.
        /// </summary>
        public Guid? NewParentDocumentId { get; set; }
        public int NewOrderIndex { get; set; }
        public string HierarchyString { get; set; }
    }
}
