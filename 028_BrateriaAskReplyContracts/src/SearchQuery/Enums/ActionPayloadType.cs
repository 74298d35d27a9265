/*
 * Values start at 1, so the default 0 matches no member.
 */
namespace Brateria.AskReply.Contracts.V1.SearchQuery.Enums;

public enum ActionPayloadType
{
    SetMetaData = 1,
    RemoveMetaData = 2,
    Call = 3,
    CreateSubset = 4,
    AddToSubset = 5
}
