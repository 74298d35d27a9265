// Stand-in for the Seq.Api client: replacement of the members this project calls; not the vendor's code.
namespace Seq.Api.Model.Shared;

/// <summary>
/// One token of a message template: literal Text, or a property hole with PropertyName (Text is null then).
/// </summary>
public class MessageTemplateTokenPart
{
    public string? Text { get; set; }

    public string? PropertyName { get; set; }
}
