/*
 * Lists the kinds of change recorded against a document as the numbers 1 to 22, with no gaps and
 * no member at 0. Each member has a readable English label in its Description attribute. Because
 * no member is 0, default(DocumentActivityType) equals no named member. Every value is written
 * out, so moving members around leaves their numbers unchanged.
 */
using System.ComponentModel;

namespace Brateria.Dossiers.Contracts.V1.Document.Enums;

public enum DocumentActivityType
{
    [Description("Comment updated")]
    CommentUpdated = 1,
    
    [Description("File name updated")]
    FileNameUpdated = 2,
    
    [Description("Hash updated")]
    HashUpdated = 3,
    
    [Description("Lock updated")]
    LockUpdated = 4,
    
    [Description("Metadata updated")]
    MetadataUpdated = 5,
    
    [Description("Document anonymized")]
    Anonymized = 6,
    
    [Description("Marked as validation ready")]
    ManualValidationReady = 7,
    
    [Description("Revalidated document")]
    ReValidated = 8,
    
    [Description("Process ID updated")]
    ProcessIdUpdated = 9,
    
    [Description("State updated")]
    StateUpdated = 10,
    
    [Description("Tags updated")]
    TagsUpdated = 11,
    
    [Description("Document deleted")]
    Deleted = 12,
    
    [Description("Transaction finalized")]
    TransactionFinalized = 13,
    
    [Description("Document unlocked")]
    Unlocked = 14,
    
    [Description("Document created")]
    Created = 15,
    
    [Description("Document detached")]
    Detached = 16,
    
    [Description("Document recovered")]
    Recovered = 17,
    
    /// <summary>
    /// Member names mix past-tense forms such as Recovered with bare verbs such as Restore, Move
    /// and Preview. The Description text always gives the past-tense wording.
    /// </summary>
    [Description("Document restored")]
    Restore = 18,
    
    [Description("Document marked removed")]
    MarkRemoved = 19,
    
    [Description("Document moved")]
    Move = 20,
    
    [Description("Document previewed")]
    Preview = 21,

    [Description("All zones removed")]
    AllZonesRemoved = 22,
}
