/*
 * Generic table shell whose header, body and footer are supplied as render fragments by the
 * caller. Selection is read-only input: the table only checks whether an item is in SelectedItems,
 * and row clicks are reported out through OnRowClicked.
 */
using System.Collections.ObjectModel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Brateria.DossierManager.Portal.Common.Components.Table;

public partial class Table<TItem>
{
    [Parameter, EditorRequired]
    public required List<TItem> Items { get; set; }

    [Parameter, EditorRequired]
    public bool IsLoading { get; set; } 

    [Parameter]
    public RenderFragment? TableHeader { get; set; }

    [Parameter]
    public bool StickyHeader { get; set; }

    /// <summary>
    /// Invoked with a pair of an int and the item rather than the item alone.
    /// </summary>
    [Parameter, EditorRequired]
    public required RenderFragment<Tuple<int, TItem>> TableBody { get; set; }

    [Parameter]
    public RenderFragment? TableFooter { get; set; }

    [Parameter]
    public bool StickyFooter { get; set; }

	[Parameter]
	public string NoDataMessage { get; set; } = "No data...";

	[Parameter]
	public bool CutMode { get; set; } = false;

	[Parameter]
	public ReadOnlyCollection<TItem>? SelectedItems { get; set; } = null;

	[Parameter]
	public EventCallback<int> OnRowClicked { get; set; }

	[Inject] private IJSRuntime JSRuntime { get; set; } = null!;

	private bool IsSelected(TItem item)
	{
		// A null SelectedItems means nothing is selected; otherwise membership uses the item
		// type's default equality, so reference types match only the same instance unless they
		// override Equals.
		return SelectedItems != null && SelectedItems.Contains(item);
	}
}
