// Stand-in for the Seq.Api client: replacement of the members this project calls; not the vendor's code.
namespace Seq.Api.Model.Shared;

/// <summary>
/// One event property. Value is a string, long, double, bool or null for scalars, a Newtonsoft JArray for
/// sequences and a JObject for structures.
/// </summary>
public class EventPropertyPart
{
    public string? Name { get; set; }

    public object? Value { get; set; }
}
