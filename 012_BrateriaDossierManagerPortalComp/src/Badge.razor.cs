/*
 * Renders a badge as a span whose classes combine fixed names, Colour, Type and any StyleClasses.
 * When Input is set it becomes the visible label and, in full, a Bootstrap tooltip title. Inputs
 * longer than 20 characters are cut with an ellipsis and get extra classes. Caller attributes are
 * copied first, so the tooltip keys below take precedence over any of the same name. ChildContent,
 * when given, replaces the label.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System.Diagnostics.CodeAnalysis;

namespace Brateria.DossierManager.Portal.ComponentLibrary
{
    public class BadgeComponent : ComponentBase
    {
        private const int MaxLen = 20;

        [Parameter, EditorRequired]
        public string Colour { get; set; } = string.Empty;

        [Parameter]
        public string Input { get; set; } = string.Empty;

        [Parameter]
        public string Type { get; set; } = string.Empty;

        [Parameter]
        public RenderFragment? ChildContent { get; set; }

        [Parameter]
        public string? StyleClasses { get; set; }

        [Parameter(CaptureUnmatchedValues = true)]
        public Dictionary<string, object>? AdditionalAttributes { get; set; }

        // Hulp-properties voor de tooltip-logica
        private bool IsTruncated => Input.Length > MaxLen;
        /// <summary>
        /// Null for an empty Input, so nothing is rendered as content. A 25-character Input becomes
        /// its first 20 characters plus "...", 23 characters in all.
        /// </summary>
        private string? CurrentLabel => string.IsNullOrEmpty(Input) ? null : (IsTruncated ? Input[..MaxLen] + "..." : Input);

        private string BadgeClasses
        {
            get
            {
                var classes = new List<string>
                {
                    "status-label",
                    Colour,
                    Type,
                    "me-1"
                };

                if (!string.IsNullOrWhiteSpace(StyleClasses))
                    classes.Add(StyleClasses);

                if (IsTruncated)
                    classes.Add("word-cut evvivia-cursor-pointer");

                return string.Join(" ", classes);
            }
        }

        private IReadOnlyDictionary<string, object> BadgeAttributes
        {
            get
            {
                // Copies the caller's dictionary so adding tooltip keys never changes the instance
                // passed in as a parameter.
                var attributes = AdditionalAttributes == null
                    ? new Dictionary<string, object>()
                    : new Dictionary<string, object>(AdditionalAttributes);

                if (!string.IsNullOrEmpty(Input))
                {
                    attributes["data-bs-toggle"] = "tooltip";
                    attributes["data-bs-placement"] = "top";
                    attributes["title"] = Input;

                    // The 500 ms delay applies only to labels shown in full, so a cut label's
                    // tooltip shows without that delay.
                    if (!IsTruncated)
                        attributes["data-bs-delay"] = "500";
                }

                return attributes;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", BadgeClasses);
            builder.AddMultipleAttributes(2, BadgeAttributes);

            // ChildContent takes priority over Input. Each branch uses its own sequence number so
            // the diff can tell the two kinds of content apart.
            if (ChildContent != null)
                builder.AddContent(3, ChildContent);
            else if (CurrentLabel != null)
                builder.AddContent(4, CurrentLabel);

            builder.CloseElement();
        }
    }
}
