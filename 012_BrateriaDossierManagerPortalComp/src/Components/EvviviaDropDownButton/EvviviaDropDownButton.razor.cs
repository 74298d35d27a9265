/*
 * Wraps Telerik's TelerikDropDownButton so callers give only a button face, a fill-mode style and
 * the dropdown items. At each render, HasTemplateItems chooses the item source. It is either a
 * per-item template applied to every element of a data list, or one free-form content fragment.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Brateria.DossierManager.Portal.ComponentLibrary.Extensions;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Telerik.Blazor.Components;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaDropDownButton;

public class EvviviaDropDownButton<TItem> : ComponentBase
{
    [Parameter]
    [EditorRequired]
    public RenderFragment ButtonContent { get; set; } = null!;

    [Parameter]
    public Styles.Type Type { get; set; }

    [Parameter]
    public RenderFragment<TItem>? ButtonTemplate { get; set; }

    [Parameter]
    public List<TItem>? TemplateData { get; set; }

    [Parameter]
    public RenderFragment? Content { get; set; }

    [Parameter]
    public bool HideCaret { get; set; }

    /// <summary>
    /// True only with a non-empty TemplateData and a non-null ButtonTemplate. For example, an empty
    /// list with a template, or a list without one, falls back to Content.
    /// </summary>
    private bool HasTemplateItems => TemplateData is { Count: > 0 } && ButtonTemplate is not null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TelerikDropDownButton>(0);
        builder.AddComponentParameter(1, "FillMode", Type.GetValue());
        builder.AddAttribute(2, "DropDownButtonContent", new RenderFragment(contentBuilder =>
        {
            contentBuilder.AddContent(3, ButtonContent);
        }));
        builder.AddAttribute(4, "DropDownButtonItems", new RenderFragment(itemsBuilder =>
        {
            if (HasTemplateItems)
            {
                foreach (var item in TemplateData!)
                {
                    // Every item reuses sequence number 5. The loop emits one fragment per element
                    // of TemplateData, in list order.
                    itemsBuilder.AddContent(5, ButtonTemplate!(item));
                }
            }
            else
            {
                // Content may be null, and then the dropdown gets no items.
                itemsBuilder.AddContent(6, Content);
            }
        }));
        builder.CloseComponent();
    }
}
