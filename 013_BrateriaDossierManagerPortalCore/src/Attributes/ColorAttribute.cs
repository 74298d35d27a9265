using System;

namespace Brateria.DossierManager.Portal.Core.Attributes
{
    /// <summary>
    ///     Attribute to add a color to an enumeration value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class ColorAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColorAttribute"/> class.
        /// </summary>
        /// <param name="displayType">The display type.</param>
        public ColorAttribute(string displayType)
        {
            // The value is stored as given, without checking.
            this.DisplayType = displayType;
        }

        /// <summary>
        /// Gets the display type.
        /// </summary>
        public string DisplayType { get; }
    }
}
