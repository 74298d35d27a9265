/*
 * Fixes the Result contract. A success exposes its value, while a failure keeps the very Error
 * instance it was given and throws InvalidOperationException when Value is read.
 */
using Brateria.Common.Crosscutting.ResultPattern;

namespace Brateria.Tests.Crosscutting;

public sealed class ResultTests
{
    [Fact]
    public void Success_gives_its_value()
    {
        var result = Result<string>.Success("dossier");

        Assert.True(result.IsSuccess);
        Assert.Equal("dossier", result.Value);
    }

    [Fact]
    public void Failure_carries_its_error_and_has_no_value()
    {
        var error = Error.Failure("Workflow.NameRequired", "Workflow name is required.");

        var result = Result<string>.Failure(error);

        Assert.False(result.IsSuccess);
        Assert.Same(error, result.Error);
        Assert.Throws<InvalidOperationException>(() => result.Value);
    }
}
