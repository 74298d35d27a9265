/*
 * Lets a tenant admin pick a user status, an optional end date and a comment for one dossier.
 * LoadDossier preselects the dossier's current status and end date and builds the option list from
 * the tenant's active statuses. UpdateUserStatus checks that a status is chosen and, when that
 * status is marked WithDate, that an end date is set. Only then does it save, notify the parent
 * and close the dialog. Closing resets every field so the next opening starts empty.
 */
using System.Net;
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.SelectControl;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.Core.Dossiers.Services;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

namespace Brateria.DossierManager.Portal.TenantAdmin.Components;

/// <summary>
/// Sets the user status of the dossier the dialog service holds; opened through
/// DialogService.EditUserStatus, which calls LoadDossier first. A status marked WithDate takes an
/// end date; other statuses are saved without one.
/// </summary>
public partial class EditUserStatusDialog : ComponentBase
{
    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter]
    public EventCallback OnSubmitCallBack { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    private IDossierService _dossierService { get; set; } = null!;

    [Inject]
    private IDossierStatusService _dossierStatusService { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private ToastService _toastService { get; set; } = null!;

    private Common.Components.Dialog.Dialog _dialog = null!;

    /// <summary>
    /// Readonly, so the select control keeps the same instance. A null Key means nothing is chosen.
    /// </summary>
    private readonly SelectedOption<Guid> _selectedUserStatusKeyOption = new();
    /// <summary>
    /// Null means unchecked, false means invalid and true means valid. The same applies to
    /// _inputIsValidEndDate below.
    /// </summary>
    private bool? _inputIsValidUserStatusKey;
    private bool? _inputIsValidEndDate;
    private bool _errorOccurred;

    /// <summary>
    /// Only the active statuses of the dossier's tenant, as filtered in LoadDossier.
    /// </summary>
    private List<DossierStatusViewModel> _statuses = [];
    private IReadOnlyCollection<SelectOption<Guid>> _possibleUserStatuses = [];

    private DateOnly? _userStatusEndDate;
    private string? _comment;

    private int? _dossierId { get; set; }

    /// <summary>
    /// False when nothing is selected or when the selected key is not among the loaded active
    /// statuses.
    /// </summary>
    private bool SelectedStatusWithDate =>
        _statuses.Any(s => s.Key == _selectedUserStatusKeyOption.Key && s.WithDate);

    private async Task UpdateUserStatus()
    {
        if (_dialog is null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        if (_dossierId.HasValue is false)
        {
            throw new InvalidOperationException("DossierId is required!");
        }

        // Guid.Empty counts as no choice, the same as a null key.
        if (_selectedUserStatusKeyOption.Key.HasValue is false || _selectedUserStatusKeyOption.Key == Guid.Empty)
        {
            _inputIsValidUserStatusKey = false;
            return;
        }

        _inputIsValidUserStatusKey = true;

        // Read once, so the check and the value sent below use the same answer.
        var withDate = SelectedStatusWithDate;
        if (withDate && _userStatusEndDate.HasValue is false)
        {
            _inputIsValidEndDate = false;
            return;
        }

        // Cleared because the end date is either not needed or present.
        _inputIsValidEndDate = null;

        try
        {
            // The end date is sent only for a WithDate status, so a date kept from the loaded
            // dossier is dropped for other statuses. A blank or whitespace comment is sent as
            // null.
            await _dossierService.UpdateUserStatus(
                _dossierId.Value,
                _selectedUserStatusKeyOption.Key.Value,
                withDate ? _userStatusEndDate : null,
                string.IsNullOrWhiteSpace(_comment) ? null : _comment);
            // The parent is told before the dialog closes. Any exception from the save or the
            // callback skips Close and shows the error instead.
            await OnSubmitCallBack.InvokeAsync();
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
    }

    /// <summary>
    /// Preselects the dossier's current status and end date, then lists the active statuses of the
    /// dossier's tenant. Returns false on an HTTP failure; on a 403 it also shows a toast and
    /// navigates to the base URI.
    /// </summary>
    public async Task<bool> LoadDossier(int dossierId)
    {
        try
        {
            _dossierId = dossierId;

            var dossier = await _dossierService.GetDossierById(dossierId);

            if (dossier is null)
            {
                throw new InvalidOperationException("Dossier is required!");
            }

            // The current status is preselected even if it is inactive. It then has no option in
            // the list, and SelectedStatusWithDate is false for it.
            _selectedUserStatusKeyOption.Key = dossier.UserStatus.Key;
            _userStatusEndDate = dossier.UserStatusEndDate;

            // Only active statuses can be chosen.
            _statuses = (await _dossierStatusService.GetAllDossierUserStatuses(dossier.ExternalTenantId))
                .Where(s => s.IsActive)
                .ToList();

            // Maps each status to a select option of key and value, in the order the service
            // returned them.
            _possibleUserStatuses = _statuses
                .Select(s => new SelectOption<Guid>
                {
                    Key = s.Key,
                    Value = s.Value
                })
                .ToList();

            return true;
        }
        catch (HttpRequestException e)
        {
            if (e.StatusCode == HttpStatusCode.Forbidden)
            {
                _toastService?.OpenWarningToast(
                    "Er zijn mogelijk meerdere omgevingen actief. Sluit deze eerst en probeer het daarna opnieuw.",
                    "Je kunt dit dossier nu niet openen. ");
                NavigationManager.NavigateTo(NavigationManager.BaseUri, forceLoad: false);
            }

            return false;
        }
    }

    /// <summary>
    /// Clears every field, including the loaded status lists, so nothing from this dossier shows on
    /// the next opening.
    /// </summary>
    private async void CloseCallBackInternal()
    {
        _inputIsValidUserStatusKey = null;
        _inputIsValidEndDate = null;
        _errorOccurred = false;
        _dossierId = null;
        _selectedUserStatusKeyOption.Key = null;
        _statuses = [];
        _possibleUserStatuses = [];
        _userStatusEndDate = null;
        _comment = null;
        await CloseCallBack.InvokeAsync();
    }
}
