/*
 * Lists the kinds of action a payload can carry; None is zero.
 */
namespace Brateria.AskReply.Domain.Enums;

public enum ActionPayloadType
{
    None = 0,
    CreateSubset = 1,
    AddToSubset = 2,
    SetMetaData = 3,
    RemoveMetaData = 4,
    Call = 5
}
