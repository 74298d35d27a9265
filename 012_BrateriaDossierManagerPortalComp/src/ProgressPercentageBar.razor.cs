/*
 * Renders a labelled Bootstrap progress bar for a percentage. Value is clamped to 0–100, and the
 * result drives four outputs: the rounded label text, a complete or partial colour class, a width
 * class in steps of ten, and aria-valuenow. Each element carries the same scope attribute so that
 * scoped styles can match them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Brateria.DossierManager.Portal.ComponentLibrary
{
    public class ProgressPercentageBar : ComponentBase
    {
        /// <summary>
        /// Added without a value to every element rendered below.
        /// </summary>
        private const string ScopeAttribute = "b-7q2k85j7gp";

        [Parameter]
        public double? Value { get; set; }

        [Parameter]
        public string? StyleClasses { get; set; }

        [Parameter]
        public string Tooltip { get; set; } = "Percentage afgeronde documenten";

        /// <summary>
        /// Null counts as 0. For example, -5 becomes 0 and 150 becomes 100.
        /// </summary>
        private double NormalizedValue => Math.Clamp(Value ?? 0, 0, 100);

        private string RootClasses
        {
            get
            {
                var classes = new List<string>
                {
                    "progress-percentage-bar",
                    "d-flex",
                    "align-items-center"
                };

                if (!string.IsNullOrWhiteSpace(StyleClasses))
                    classes.Add(StyleClasses);

                return string.Join(" ", classes);
            }
        }

        /// <summary>
        /// Complete only at exactly 100 after clamping. A value of 99.6 is shown as "100%" by the
        /// label but keeps the partial class.
        /// </summary>
        private string ProgressBarColorClass =>
            NormalizedValue >= 100
                ? "progress-percentage-bar__bar--complete"
                : "progress-percentage-bar__bar--partial";

        private string WidthClass
        {
            get
            {
                // Maps the value to width-0 through width-100. For example, 47 gives 4.7, which
                // rounds to 5 and yields width-50. Math.Round rounds halves to even, so 45 gives
                // width-40 but 55 gives width-60.
                var roundedWidth = (int)(Math.Round(NormalizedValue / 10) * 10);
                return $"width-{roundedWidth}";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", RootClasses);
            builder.AddAttribute(2, ScopeAttribute);

            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "progress-percentage-bar__label");
            builder.AddAttribute(5, ScopeAttribute);
            // F0 rounds to a whole number using the current culture.
            builder.AddContent(6, $"{NormalizedValue:F0}%");
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "progress flex-grow-1 ms-2 progress-percentage-bar__track");
            builder.AddAttribute(10, "data-bs-toggle", "tooltip");
            builder.AddAttribute(11, "data-bs-placement", "top");
            builder.AddAttribute(12, "data-bs-title", Tooltip);
            builder.AddAttribute(13, ScopeAttribute);

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "progress-bar " + ProgressBarColorClass + " " + WidthClass);
            builder.AddAttribute(16, "role", "progressbar");
            builder.AddAttribute(17, "aria-valuemin", "0");
            builder.AddAttribute(18, "aria-valuemax", "100");
            // Receives the clamped double, not the value rounded for the width class.
            builder.AddAttribute(19, "aria-valuenow", NormalizedValue);
            builder.AddAttribute(20, ScopeAttribute);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
