/*
 * Keeps a text input in step with a filtered list drawn from the Suggestions parameter. Setting
 * InputText re-filters the list, and the result decides ShowSuggestions; any change to that flag
 * triggers a re-render. Choosing an entry writes it back into InputText, hides the list and raises
 * OnSuggestionSelected with the chosen text.
 */
using Microsoft.AspNetCore.Components;

namespace Brateria.DossierManager.Portal.Common.Components.Autocomplete;

public partial class Autocomplete : ComponentBase
{
    private string _inputText = string.Empty;
    private bool _showSuggestions;

    [Parameter]
    public List<string> Suggestions { get; set; } = [];

    public List<string> FilteredSuggestions { get; set; } = [];

    [Parameter]
    public EventCallback<string> OnSuggestionSelected { get; set; }

    public string InputText
    {
        get => _inputText;
        // Filtering runs only when the text really changes, so assigning the same value again does
        // not rebuild FilteredSuggestions.
        set
        {
            if (_inputText != value)
            {
                _inputText = value;
                FilterSuggestions();
            }
        }
    }

    public bool ShowSuggestions
    {
        get => _showSuggestions;
        set
        {
            if (_showSuggestions != value)
            {
                _showSuggestions = value;
                StateHasChanged();
            }
        }
    }

    private void OnInput(ChangeEventArgs e)
    {
        ShowSuggestions = !string.IsNullOrEmpty(InputText);
    }

    private void FilterSuggestions()
    {
        if(string.IsNullOrEmpty(InputText))
        {
            FilteredSuggestions = [];
            ShowSuggestions = false;
            return;
        }
        // This is a case-insensitive substring match: typing "dam" keeps "Amsterdam" and "Damme"
        // but drops "Utrecht".
        FilteredSuggestions = Suggestions.Where(s => s.Contains(InputText, StringComparison.OrdinalIgnoreCase)).ToList();
        ShowSuggestions = FilteredSuggestions.Any();
    }

    private void SelectSuggestion(string suggestion)
    {
        // Setting InputText re-filters first, which can switch the list on again, so the next line
        // hides it afterwards.
        InputText = suggestion;
        ShowSuggestions = false;
        OnSuggestionSelected.InvokeAsync(suggestion);
    }
}
