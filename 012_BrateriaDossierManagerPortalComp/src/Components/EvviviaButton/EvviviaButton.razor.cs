/*
 * Renders one HTML button from its parameters. ButtonClasses turns Colour, Type, Radius, Size and
 * Class into a single Bootstrap class string, and BuildRenderTree writes the element, then the
 * tooltip attributes, then a spinner or an icon, then the text span. No state is kept between
 * renders, so a changed parameter shows on the next render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.ComponentLibrary.Extensions;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;

/// <summary>
/// A Bootstrap button with an optional icon and text. While IsLoading it shows a spinner instead
/// of the icon and cannot be clicked. ToolTip becomes a Bootstrap tooltip.
/// </summary>
public class EvviviaButton : ComponentBase
{
    [Parameter] public string? ButtonText { get; set; }
    [Parameter] public string? Icon { get; set; }
    [Parameter] public string? ToolTip { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public Colour Colour { get; set; } = Colour.Primary;
    [Parameter] public Styles.Type Type { get; set; } = Styles.Type.Solid;
    [Parameter] public Radius Radius { get; set; } = Radius.Default;
    [Parameter] public Size Size { get; set; } = Size.Medium;
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool IsLoading { get; set; }
    [Parameter] public EventCallback OnButtonClick { get; set; }

    /// <summary>
    /// Rebuilt on every read. The fixed classes come first and the optional ones follow in a set
    /// order (radius, then size, then the caller's Class), joined with single spaces.
    /// </summary>
    private string ButtonClasses
    {
        get
        {
            var colour = Colour.GetValue();
            // Example for Type.Outline with a colour value of "primary": "btn evvivia-button
            // evvivia-button--outline btn-outline-primary". Text, Flat and Icon are styled as a
            // coloured link. Every other Type, including Light, Secondary and Risky, falls to the
            // solid btn-{colour}.
            var classes = new List<string>
            {
                "btn",
                "evvivia-button",
                "evvivia-button--" + Type.ToString().ToLowerInvariant(),
                Type switch
                {
                    Styles.Type.Outline => $"btn-outline-{colour}",
                    Styles.Type.Text or Styles.Type.Flat or Styles.Type.Icon => $"btn-link text-decoration-none text-{colour}",
                    _ => $"btn-{colour}"
                }
            };

            // Radius.Default, like any unlisted value, maps to null and adds no class, so the
            // theme's rounding applies.
            var radius = Radius switch
            {
                Radius.None => "rounded-0",
                Radius.Normal => "rounded",
                Radius.Rounded => "rounded-3",
                Radius.Round => "rounded-circle",
                Radius.Pill => "rounded-pill",
                _ => null
            };
            if (radius != null)
                classes.Add(radius);

            if (Size == Size.Small)
                classes.Add("btn-sm");

            if (!string.IsNullOrWhiteSpace(Class))
                classes.Add(Class);

            return string.Join(" ", classes);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var hasText = !string.IsNullOrWhiteSpace(ButtonText);

        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", ButtonClasses);
        // Blazor leaves out a boolean attribute that is false, so the button is disabled only when
        // one of the two flags is set.
        builder.AddAttribute(3, "disabled", Disabled || IsLoading);
        if (!string.IsNullOrWhiteSpace(ToolTip))
        {
            builder.AddAttribute(4, "title", ToolTip);
            builder.AddAttribute(5, "data-bs-toggle", "tooltip");
            builder.AddAttribute(6, "data-bs-placement", "top");
            // A button with text is named by its text. An icon-only button takes its accessible
            // name from the tooltip.
            if (!hasText)
                builder.AddAttribute(7, "aria-label", ToolTip);
        }
        builder.AddAttribute(8, "onclick", OnButtonClick);

        if (IsLoading)
        {
            builder.AddMarkupContent(9, "<span class=\"spinner-border spinner-border-sm\" role=\"status\" aria-hidden=\"true\"></span>");
        }
        else if (!string.IsNullOrWhiteSpace(Icon))
        {
            builder.OpenElement(10, "i");
            // The Bootstrap Icons base class is added unless it is already there: "bi-trash"
            // becomes "bi bi-trash", while "bi bi-trash" stays as it is.
            builder.AddAttribute(11, "class", Icon.StartsWith("bi ", StringComparison.Ordinal) ? Icon : "bi " + Icon);
            builder.AddAttribute(12, "aria-hidden", "true");
            builder.CloseElement();
        }

        if (hasText)
        {
            builder.OpenElement(13, "span");
            // Blazor drops an attribute whose value is null, so the margin appears only when a
            // spinner or an icon sits before the text.
            builder.AddAttribute(14, "class", IsLoading || !string.IsNullOrWhiteSpace(Icon) ? "ms-2" : null);
            builder.AddContent(15, ButtonText);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
