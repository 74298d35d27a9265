/*
 * Reads an attribute from an enum member through reflection. GetValue returns the ValueAttribute
 * text and GetHexValue returns the HexValueAttribute text. Either one falls back to "Default" when
 * the member lacks that attribute.
 */
using Brateria.DossierManager.Portal.ComponentLibrary.Attributes;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Extensions
{
    public static class EnumExtensions
    {
        public static string GetValue(this Enum enumValue)
        {
            // ToString yields a member name only for a defined value. An undefined or combined
            // value gives a name no field has, so GetField returns null and the method throws.
            var fieldInfo = enumValue.GetType().GetField(enumValue.ToString());
            if (fieldInfo == null)
            {
                throw new ArgumentException("Item not found.", nameof(enumValue));
            }

            var attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(ValueAttribute)) as ValueAttribute;
            // A missing attribute is not an error; the literal "Default" is returned instead.
            return attribute != null ? attribute.Value : "Default";
        }

        public static string GetHexValue(this Enum enumValue)
        {
            var fieldInfo = enumValue.GetType().GetField(enumValue.ToString());
            if (fieldInfo == null)
            {
                throw new ArgumentException("Item not found.", nameof(enumValue));
            }

            var attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(HexValueAttribute)) as HexValueAttribute;
            return attribute != null ? attribute.HexValue : "Default";
        }
    }
}
