/*
 * Checks that a command built on the crosscutting CQRS interfaces reaches its handler through
 * MediatR and that the handler's Result comes back to the sender, both on success and on failure.
 * The handler trims a non-blank name and turns a blank or whitespace-only name into a coded
 * failure.
 */
using Brateria.Common.Crosscutting.CQRS;
using Brateria.Common.Crosscutting.ResultPattern;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Brateria.Tests.Crosscutting;

public sealed class CqrsTests
{
    public sealed class RenameCommand : ICommand<string>
    {
        public string? Name { get; init; }
    }

    public sealed class RenameCommandHandler : ICommandHandler<RenameCommand, string>
    {
        public Task<Result<string>> Handle(RenameCommand request, CancellationToken cancellationToken)
            => Task.FromResult(string.IsNullOrWhiteSpace(request.Name)
                ? Result<string>.Failure(Error.Failure("Rename.NameRequired", "A name is required."))
                : Result<string>.Success(request.Name.Trim()));
    }

    [Fact]
    public async Task A_command_sent_through_MediatR_reaches_its_handler_and_answers_with_a_Result()
    {
        // MediatR is registered from Error's assembly. The test handler is added by hand under
        // IRequestHandler<RenameCommand, Result<string>>, which is the pair MediatR looks up when
        // this command is sent.
        await using var provider = new ServiceCollection()
            .AddMediatR(configuration => configuration.RegisterServicesFromAssemblyContaining<Error>())
            .AddTransient<IRequestHandler<RenameCommand, Result<string>>, RenameCommandHandler>()
            .BuildServiceProvider();
        var sender = provider.GetRequiredService<ISender>();

        var renamed = await sender.Send(new RenameCommand { Name = "  x " });
        // " " holds only whitespace, so IsNullOrWhiteSpace sends it to the failure branch and the
        // Error code is checked.
        var rejected = await sender.Send(new RenameCommand { Name = " " });

        Assert.Equal("x", renamed.Value);
        Assert.False(rejected.IsSuccess);
        Assert.Equal("Rename.NameRequired", rejected.Error.Code);
    }
}
