/*
 * Blazor dialog for one dossier with two tabs. The search tab validates a search term and subset
 * name, sends an ask-reply request for the signed-in user, then reloads the dossier's query list.
 * The question tab adds the user's question to a local conversation and turns on a thinking
 * bubble. Load must run first, because it sets DossierId and resets both tabs. Validation flags
 * are tri-state, where null means not yet checked, and they drive the input CSS classes.
 */
using Microsoft.AspNetCore.Components;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.AgentMessageBubble;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.SegmentedChoice;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.DossierManager.Portal.Core.Users.Services;
using System.Collections.Generic;

namespace Brateria.DossierManager.Portal.Documents.Components;

public partial class AskReplyDialog : ComponentBase
{
    private const string SearchTab = "Search";
    private const string QuestionTab = "Question";

    /// <summary>
    /// Option values reuse the tab constants so the value OnTabChanged receives can be compared
    /// directly in IsSearchTabSelected; labels are the Dutch display text.
    /// </summary>
    private readonly IReadOnlyCollection<SegmentedChoiceOption> _tabOptions = new[]
    {
        new SegmentedChoiceOption { Value = SearchTab, Label = "Zoeken" },
        new SegmentedChoiceOption { Value = QuestionTab, Label = "Vraag over je dossier" }
    };

    private string SelectedTab { get; set; } = SearchTab;
    private string SearchTerm { get; set; } = string.Empty;
    private string SubsetName { get; set; } = string.Empty;
    private string QuestionText { get; set; } = string.Empty;
    private bool _isLoading;
    private bool _isSubmittingQuestion;
    /// <summary>
    /// Null means the input has not been validated yet, which yields no CSS class at all.
    /// </summary>
    private bool? _searchInputIsValid;
    private bool? _subsetInputIsValid;
    /// <summary>
    /// True only when the subset was rejected for containing a quote, not for being blank.
    /// </summary>
    private bool _subsetSanitized;
    private bool _showThinkingBubble;
    private string _streamingResponseText = string.Empty;
    private bool _isStreamingResponse;
    private string? _questionValidationMessage;

    [Inject] internal IDossierService DossierService { get; set; } = default!;
    [Inject] internal IUserService UserService { get; set; } = default!;

    [Parameter]
    public int DossierId { get; set; }

    [Parameter]
    public EventCallback OnCloseCallback { get; set; }

    [Parameter]
    public bool? IsVisible { get; set; }

    private List<AskReplyQueryViewModel> AskReplyQueries { get; set; } = new();
    private List<ConversationMessage> ConversationMessages { get; } = new();
    private bool IsSearchTabSelected => SelectedTab == SearchTab;

    private string SearchInputCssClass => _searchInputIsValid == false
        ? "is-invalid"
        : _searchInputIsValid == true ? "is-valid" : string.Empty;

    private string SubsetInputCssClass => _subsetInputIsValid == false
        ? "is-invalid"
        : _subsetInputIsValid == true ? "is-valid" : string.Empty;

    /// <summary>
    /// Always returns true, even when fetching fails, because LoadQueries catches
    /// HttpRequestException itself and keeps the previous list.
    /// </summary>
    public async Task<bool> Load(int dossierId)
    {
        ResetSearchState();
        ResetQuestionState();
        SelectedTab = SearchTab;
        DossierId = dossierId;
        await LoadQueries();
        return true;
    }

    private async Task LoadQueries()
    {
        try
        {
            _isLoading = true;
            AskReplyQueries = await DossierService.GetAskReplyQueries(DossierId);
        }
        catch (HttpRequestException e)
        {
            Console.WriteLine(e.Message);
        }
        finally
        {
            _isLoading = false;
            // Runs in finally so the component re-renders with the loading flag cleared whether or
            // not the fetch succeeded.
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task OnTabChanged(string tab)
    {
        SelectedTab = tab;
        await InvokeAsync(StateHasChanged);
    }

    private async Task ExecuteAskReply()
    {
        try
        {
            // An early return here still passes through finally, so the query list is reloaded
            // even for invalid input.
            if (!ValidateSearchInputs())
            {
                return;
            }

            _isLoading = true;

            // A missing user or external id throws, is caught below, and no ask-reply request is
            // sent.
            var userAccount = await UserService.GetSignedInUser()
                ?? throw new RequiredPropertyIsNullException("User not found");

            var userId = userAccount.ExternalUserId
                ?? throw new RequiredPropertyIsNullException("ID not found");

            await DossierService.AskReply(SearchTerm, DossierId, SubsetName, userId);
        }
        catch (Exception e) when (e is HttpRequestException or RequiredPropertyIsNullException)
        {
            Console.WriteLine(e.Message);
        }
        finally
        {
            _isLoading = false;
            // Reloading after every attempt shows the newly created query; LoadQueries sets and
            // clears the loading flag again itself.
            await LoadQueries();
        }
    }

    private bool ValidateSearchInputs()
    {
        // The search term is checked first so its flag is set even when the subset check returns
        // early.
        _searchInputIsValid = !string.IsNullOrWhiteSpace(SearchTerm);

        if (string.IsNullOrWhiteSpace(SubsetName))
        {
            _subsetInputIsValid = false;
            _subsetSanitized = false;
            return false;
        }

        // For example, subset a'b gives index 1, so the subset is marked invalid with the
        // sanitized flag set.
        var invalidIndex = SubsetName.IndexOfAny(['"', '\'']);
        if (invalidIndex >= 0)
        {
            _subsetSanitized = true;
            _subsetInputIsValid = false;
            return false;
        }

        _subsetSanitized = false;
        _subsetInputIsValid = true;

        // For example, subset docs with a blank search term marks the subset valid but still
        // returns false.
        return _searchInputIsValid.GetValueOrDefault();
    }

    private async Task ReloadQueries()
    {
        // Marks both inputs valid without checking their content, so the fields show as valid
        // after a manual reload.
        _searchInputIsValid = true;
        _subsetInputIsValid = true;
        _subsetSanitized = false;
        await LoadQueries();
    }

    private async Task SubmitQuestionAsync()
    {
        if (string.IsNullOrWhiteSpace(QuestionText))
        {
            _questionValidationMessage = "Voer eerst een vraag in.";
            return;
        }

        _isSubmittingQuestion = true;
        _questionValidationMessage = null;

        // The trimmed text is stored before the input is cleared, so the conversation never shows
        // leading or trailing spaces.
        ConversationMessages.Add(new ConversationMessage(QuestionText.Trim(), AgentMessageAuthor.User));
        QuestionText = string.Empty;
        _showThinkingBubble = true;
        _streamingResponseText = string.Empty;
        _isStreamingResponse = false;

        await InvokeAsync(StateHasChanged);

        // Cleared only after the render call, so the submitting state lasts just for the time that
        // call takes.
        _isSubmittingQuestion = false;
    }

    private Task OnQuestionTextChanged(string value)
    {
        QuestionText = value;
        if (!string.IsNullOrWhiteSpace(value))
        {
            // Blank input leaves any existing validation message in place; only real text removes
            // it.
            _questionValidationMessage = null;
        }

        return Task.CompletedTask;
    }

    private async Task OnClose()
    {
        // Does nothing when the parent bound no close handler.
        if (OnCloseCallback.HasDelegate)
        {
            await OnCloseCallback.InvokeAsync();
        }
    }

    private void ResetSearchState()
    {
        SearchTerm = string.Empty;
        SubsetName = string.Empty;
        _searchInputIsValid = null;
        _subsetInputIsValid = null;
        _subsetSanitized = false;
    }

    private void ResetQuestionState()
    {
        QuestionText = string.Empty;
        _questionValidationMessage = null;
        _isSubmittingQuestion = false;
        _showThinkingBubble = false;
        _streamingResponseText = string.Empty;
        _isStreamingResponse = false;
        // The list is cleared in place because the property has no setter.
        ConversationMessages.Clear();
    }

    private sealed record ConversationMessage(string Text, AgentMessageAuthor Author);
}
