/*
 * Converts document activity types in both directions between the domain enum and the contract
 * enum. The class implements the creator interface twice, once per direction, and the compiler
 * picks the CreateAsync overload from the argument's enum type. Both switches list the same
 * twenty-two member names, so converting a value one way and back yields the original member. A
 * member present in an enum but absent from a switch fails only at runtime, with
 * NotSupportedException, not at compile time.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;

namespace Brateria.Dossiers.V1.Document.Creators;

using Domain = Brateria.Dossiers.Domain.Enums;
using Contracts = Brateria.Dossiers.Contracts.V1.Document.Enums;

// ReSharper disable once ClassNeverInstantiated
[ScopedLifetime]
public class DocumentActivityTypeCreator
    : ICreator<Domain.DocumentActivityType, Contracts.DocumentActivityType>,
        ICreator<Contracts.DocumentActivityType, Domain.DocumentActivityType>
{
    /// <summary>
    /// This is the domain-to-contract direction. Each arm pairs a domain member with the contract
    /// member of the same name, so the mapping keeps its meaning even when the two enums assign
    /// different numeric values. Callers holding a contract value reach the other overload instead,
    /// because overload resolution uses the parameter's enum type.
    /// </summary>
    public ValueTask<Contracts.DocumentActivityType> CreateAsync(Domain.DocumentActivityType source)
    {
        // The discard arm catches any value without a named arm, for instance an integer cast that
        // matches no member, and throws with that value in the message. A member added to the
        // domain enum therefore needs an arm here and a matching arm in the reverse switch below,
        // or converting it will throw.
        var documentActivity = source switch
        {
            Domain.DocumentActivityType.CommentUpdated =>
                Contracts.DocumentActivityType.CommentUpdated,
            Domain.DocumentActivityType.FileNameUpdated =>
                Contracts.DocumentActivityType.FileNameUpdated,
            Domain.DocumentActivityType.HashUpdated =>
                Contracts.DocumentActivityType.HashUpdated,
            Domain.DocumentActivityType.LockUpdated =>
                Contracts.DocumentActivityType.LockUpdated,
            Domain.DocumentActivityType.MetadataUpdated =>
                Contracts.DocumentActivityType.MetadataUpdated,
            Domain.DocumentActivityType.Anonymized =>
                Contracts.DocumentActivityType.Anonymized,
            Domain.DocumentActivityType.ManualValidationReady =>
                Contracts.DocumentActivityType.ManualValidationReady,
            Domain.DocumentActivityType.ReValidated =>
                Contracts.DocumentActivityType.ReValidated,
            Domain.DocumentActivityType.ProcessIdUpdated =>
                Contracts.DocumentActivityType.ProcessIdUpdated,
            Domain.DocumentActivityType.StateUpdated =>
                Contracts.DocumentActivityType.StateUpdated,
            Domain.DocumentActivityType.TagsUpdated =>
                Contracts.DocumentActivityType.TagsUpdated,
            Domain.DocumentActivityType.Deleted =>
                Contracts.DocumentActivityType.Deleted,
            Domain.DocumentActivityType.TransactionFinalized =>
                Contracts.DocumentActivityType.TransactionFinalized,
            Domain.DocumentActivityType.Unlocked =>
                Contracts.DocumentActivityType.Unlocked,
            Domain.DocumentActivityType.Created =>
                Contracts.DocumentActivityType.Created,
            Domain.DocumentActivityType.Detached =>
                Contracts.DocumentActivityType.Detached,
            Domain.DocumentActivityType.Recovered =>
                Contracts.DocumentActivityType.Recovered,
            Domain.DocumentActivityType.Restore =>
                Contracts.DocumentActivityType.Restore,
            Domain.DocumentActivityType.MarkRemoved =>
                Contracts.DocumentActivityType.MarkRemoved,
            Domain.DocumentActivityType.Move =>
                Contracts.DocumentActivityType.Move,
            Domain.DocumentActivityType.Preview => 
                Contracts.DocumentActivityType.Preview,
            Domain.DocumentActivityType.AllZonesRemoved => 
                Contracts.DocumentActivityType.AllZonesRemoved,
            _ =>
                throw new NotSupportedException($"DocumentActivity {source} is unknown")
        };
        
        // The value is ready immediately, so a completed ValueTask is returned with no Task
        // allocation, and awaiting it never yields.
        return new(documentActivity);
    }

    /// <summary>
    /// This is the contract-to-domain direction, mirroring the method above arm for arm. A contract
    /// value maps onto the domain member of the same name, so passing the output of the forward
    /// method back here returns the domain value that went in. The same holds the other way for
    /// every one of the twenty-two members.
    /// </summary>
    public ValueTask<Domain.DocumentActivityType> CreateAsync(Contracts.DocumentActivityType source)
    {
        // Arms follow the same order as the forward switch, which makes it easy to check by eye
        // that both directions cover the same members. Order does not affect the result, because
        // each arm matches exactly one constant. Any contract value without an arm, including an
        // undefined integer cast to the enum, reaches the discard arm and throws
        // NotSupportedException naming that value.
        var documentActivity = source switch
        {
            Contracts.DocumentActivityType.CommentUpdated =>
                Domain.DocumentActivityType.CommentUpdated,
            Contracts.DocumentActivityType.FileNameUpdated =>
                Domain.DocumentActivityType.FileNameUpdated,
            Contracts.DocumentActivityType.HashUpdated =>
                Domain.DocumentActivityType.HashUpdated,
            Contracts.DocumentActivityType.LockUpdated =>
                Domain.DocumentActivityType.LockUpdated,
            Contracts.DocumentActivityType.MetadataUpdated =>
                Domain.DocumentActivityType.MetadataUpdated,
            Contracts.DocumentActivityType.Anonymized =>
                Domain.DocumentActivityType.Anonymized,
            Contracts.DocumentActivityType.ManualValidationReady =>
                Domain.DocumentActivityType.ManualValidationReady,
            Contracts.DocumentActivityType.ReValidated =>
                Domain.DocumentActivityType.ReValidated,
            Contracts.DocumentActivityType.ProcessIdUpdated =>
                Domain.DocumentActivityType.ProcessIdUpdated,
            Contracts.DocumentActivityType.StateUpdated =>
                Domain.DocumentActivityType.StateUpdated,
            Contracts.DocumentActivityType.TagsUpdated =>
                Domain.DocumentActivityType.TagsUpdated,
            Contracts.DocumentActivityType.Deleted =>
                Domain.DocumentActivityType.Deleted,
            Contracts.DocumentActivityType.TransactionFinalized =>
                Domain.DocumentActivityType.TransactionFinalized,
            Contracts.DocumentActivityType.Unlocked =>
                Domain.DocumentActivityType.Unlocked,
            Contracts.DocumentActivityType.Created =>
                Domain.DocumentActivityType.Created,
            Contracts.DocumentActivityType.Detached =>
                Domain.DocumentActivityType.Detached,
            Contracts.DocumentActivityType.Recovered =>
                Domain.DocumentActivityType.Recovered,
            Contracts.DocumentActivityType.Restore =>
                Domain.DocumentActivityType.Restore,
            Contracts.DocumentActivityType.MarkRemoved =>
                Domain.DocumentActivityType.MarkRemoved,
            Contracts.DocumentActivityType.Move =>
                Domain.DocumentActivityType.Move,
            Contracts.DocumentActivityType.Preview => 
                Domain.DocumentActivityType.Preview,
            Contracts.DocumentActivityType.AllZonesRemoved => 
                Domain.DocumentActivityType.AllZonesRemoved,
            _ =>
                throw new NotSupportedException($"DocumentActivity {source} is unknown")
        };
        
        // Like the forward mapping, the result is returned synchronously in a completed ValueTask.
        // Callers that await it see no real asynchronous work and no extra allocation.
        return new(documentActivity);
    }
}
