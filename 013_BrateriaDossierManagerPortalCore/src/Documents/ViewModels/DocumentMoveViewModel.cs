/*
 * Has the same four properties as DocumentMoveModel: document id, optional new parent id, order
 * index and hierarchy string.
 */
using System;

namespace Brateria.DossierManager.Portal.Core.Documents.ViewModels
{
    public class DocumentMoveViewModel
    {
        public Guid DocumentId { get; set; }
        public Guid? NewParentDocumentId { get; set; }
        public int NewOrderIndex { get; set; }
        public string HierarchyString { get; set; }
    }
}
