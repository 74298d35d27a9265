/*
 * BuildRenderTree picks the layout from AllowMultiple. Checkbox changes go through ToggleAsync and
 * drop-down changes through SelectSingleAsync, and both report a newly built list. What shows as
 * checked or selected is read only from SelectedValues, so the parent has to pass the reported
 * list back for the view to follow.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaMultiSelect;

/// <summary>
/// Picks ids out of Options (id to label). With AllowMultiple each option is a checkbox; without
/// it a drop-down holds one id, or none with the empty entry. Every change reports the whole new
/// selection through SelectedValuesChanged and leaves SelectedValues itself untouched.
/// </summary>
public class EvviviaMultiSelect : ComponentBase
{
    [Parameter] public Dictionary<Guid, string> Options { get; set; } = new();
    [Parameter] public List<Guid> SelectedValues { get; set; } = new();
    [Parameter] public EventCallback<List<Guid>> SelectedValuesChanged { get; set; }
    [Parameter] public bool AllowMultiple { get; set; }

    private Task ToggleAsync(Guid id, bool selected)
    {
        // Removing the id first keeps it from appearing twice, and re-adding it puts it last.
        // Example: with [a, b], ticking a gives [b, a] and unticking a gives [b].
        var next = SelectedValues.Where(value => value != id).ToList();
        if (selected)
            next.Add(id);

        return SelectedValuesChanged.InvokeAsync(next);
    }

    private Task SelectSingleAsync(ChangeEventArgs args)
    {
        // The empty entry's value "" does not parse as a Guid, so choosing it reports an empty
        // list. A parsed id replaces the whole selection.
        var next = Guid.TryParse(args.Value?.ToString(), out var id) ? new List<Guid> { id } : new List<Guid>();
        return SelectedValuesChanged.InvokeAsync(next);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (AllowMultiple)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "evvivia-multi-select form-control overflow-auto");
            foreach (var option in Options)
            {
                var id = option.Key;
                builder.OpenElement(2, "label");
                // The key lets Blazor match each row to its option id when Options changes, rather
                // than matching rows by position.
                builder.SetKey(id);
                builder.AddAttribute(3, "class", "evvivia-multi-select__option d-flex align-items-center");
                builder.OpenElement(4, "input");
                builder.AddAttribute(5, "type", "checkbox");
                builder.AddAttribute(6, "class", "form-check-input me-2");
                builder.AddAttribute(7, "checked", SelectedValues.Contains(id));
                // A checkbox change carries a bool, and anything other than true counts as
                // unticked. The lambda captures this row's own id.
                builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => ToggleAsync(id, args.Value is true)));
                builder.CloseElement();
                builder.AddContent(9, option.Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        // The drop-down shows only the first selected id; any further ids in SelectedValues have
        // no effect on it.
        var selected = SelectedValues.Count > 0 ? SelectedValues[0].ToString() : string.Empty;

        builder.OpenElement(10, "select");
        builder.AddAttribute(11, "class", "evvivia-multi-select form-select");
        builder.AddAttribute(12, "value", selected);
        builder.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectSingleAsync));
        // This leading option has an empty value and no text, and choosing it clears the
        // selection.
        builder.OpenElement(14, "option");
        builder.AddAttribute(15, "value", string.Empty);
        builder.CloseElement();
        foreach (var option in Options)
        {
            builder.OpenElement(16, "option");
            builder.SetKey(option.Key);
            builder.AddAttribute(17, "value", option.Key.ToString());
            builder.AddContent(18, option.Value);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
