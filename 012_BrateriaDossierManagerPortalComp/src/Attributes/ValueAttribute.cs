/*
 * Declares a field-only attribute that carries one string, at most once per field and not
 * inherited.
 */
namespace Brateria.DossierManager.Portal.ComponentLibrary.Attributes;

[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
internal sealed class ValueAttribute : Attribute
{
    public string Value { get; }

    public ValueAttribute(string value)
    {
        Value = value;
    }
}
