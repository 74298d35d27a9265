/*
 * Maps a create-email request DTO onto a new Email entity, copying its message headers, addresses,
 * thread fields and document and dossier ids, and is registered with a scoped lifetime.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Emails.Dto;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Emails.Creators;

[ScopedLifetime]
internal sealed class CreateEmailCreator : ICreator<CreateEmailRequestDto, Email>
{
    public CreateEmailCreator()
    {
    }

    public ValueTask<Email> CreateAsync(CreateEmailRequestDto source)
    {
        return new ValueTask<Email>(new Email()
        {
            DocumentId = source.DocumentId,
            HasResponse = false,
            InReplyTo = source.InReplyTo,
            MessageId = source.MessageId,
            Subject = source.Subject,
            ThreadIndex = source.ThreadIndex,
            TimeStamp = source.TimeStamp,
            From = source.From,
            To = source.To,
            CC = source.CC,
            DossierId = source.DossierId,
        });
    }
}
