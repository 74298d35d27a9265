namespace Brateria.DossierManager.Portal.ComponentLibrary.Attributes;

/// <summary>
/// A colour as hex text ("#rrggbb") on an enum member, read by GetHexValue.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
internal sealed class HexValueAttribute : Attribute
{
    public string HexValue { get; }

    public HexValueAttribute(string hexValue)
    {
        HexValue = hexValue;
    }
}
