/*
 * Renders a Telerik drop-down button labelled with Title. Its popup is 300px wide and holds one
 * item per element of Items, each drawn through ItemTemplate. A final "Wis Filters" item always
 * follows and invokes OnClear. The component keeps no state of its own; the parent owns the items,
 * the templates and the clearing logic.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Telerik.Blazor.Components;

namespace Brateria.DossierManager.Portal.ComponentLibrary
{
    public class EvviviaFilter<TItem> : ComponentBase
    {
        [Parameter]
        public IEnumerable<TItem> Items { get; set; } = Array.Empty<TItem>();

        [Parameter]
        public RenderFragment<TItem>? ItemTemplate { get; set; }

        [Parameter]
        public string Title { get; set; } = "Filters";

        [Parameter]
        public EventCallback OnClear { get; set; }

        [Parameter]
        public string? Icon { get; set; }

        /// <summary>
        /// Completes immediately when no OnClear handler is bound.
        /// </summary>
        private Task ClearAllAsync()
        {
            return OnClear.InvokeAsync();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikDropDownButton>(0);
            builder.AddComponentParameter(1, "Class", "dropdown-menu w-100 button-clear");
            builder.AddComponentParameter(2, "Icon", Icon);
            // Render fragments are passed with AddAttribute, while plain values use
            // AddComponentParameter.
            builder.AddAttribute(3, "DropDownButtonContent", (RenderFragment)(content =>
            {
                content.AddContent(4, Title);
            }));
            builder.AddAttribute(5, "DropDownButtonItems", (RenderFragment)(menu =>
            {
                menu.OpenElement(6, "div");
                menu.AddAttribute(7, "class", "dropdown-menu-content");

                // With no items, only the clear entry appears in the popup.
                if (Items.Any())
                {
                    // Reusing sequence numbers 8 to 10 for every loop pass is normal for repeated
                    // content, because the diff matches items by position.
                    foreach (var item in Items)
                    {
                        menu.OpenComponent<DropDownButtonItem>(8);
                        menu.AddAttribute(9, "ChildContent", (RenderFragment)(itemContent =>
                        {
                            // ItemTemplate must be set whenever Items is non-empty. The
                            // null-forgiving call would otherwise throw here.
                            itemContent.AddContent(10, ItemTemplate!(item));
                        }));
                        menu.CloseComponent();
                    }
                }

                // The clear entry is rendered unconditionally, after all items.
                menu.OpenComponent<DropDownButtonItem>(11);
                menu.AddComponentParameter(12, "Class", "dropdown-item text-danger");
                // Passing this as receiver makes the component re-render after the handler
                // completes.
                menu.AddComponentParameter(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAllAsync));
                menu.AddAttribute(14, "ChildContent", (RenderFragment)(clearContent =>
                {
                    clearContent.AddMarkupContent(15, "Wis Filters");
                }));
                menu.CloseComponent();

                menu.CloseElement();
            }));
            builder.AddAttribute(16, "DropDownButtonSettings", (RenderFragment)(settings =>
            {
                settings.OpenComponent<DropDownButtonPopupSettings>(17);
                settings.AddComponentParameter(18, "Width", "300px");
                settings.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
