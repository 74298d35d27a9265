/*
 * Backs a dialog for changing the user status of one subset. LoadSubset stores the subset id and
 * preselects the subset's current status. It then stops with an exception unless a signed-in user
 * with a tenant id exists, and builds the options from the active statuses only. UpdateUserStatus
 * checks that a status is chosen, saves it through the service, then calls the submit callback and
 * closes the dialog. CloseCallBackInternal resets validation, error and selection state before
 * invoking the close callback.
 */
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.SelectControl;
using Brateria.DossierManager.Portal.Core.Settings.Services;
using Brateria.DossierManager.Portal.Core.Subsets.Services;
using Brateria.DossierManager.Portal.Core.Users.Services;

namespace Brateria.DossierManager.Portal.Subsets.Components;

public partial class EditUserStatusDialog : ComponentBase
{
    [Parameter, EditorRequired]
    public bool? IsVisible { get; set; }

    [Parameter, EditorRequired]
    public EventCallback OnSubmitCallBack { get; set; }

    [Parameter, EditorRequired]
    public EventCallback CloseCallBack { get; set; }

    [Inject]
    private ISubsetService _subsetService { get; set; } = null!;

    [Inject]
    private ISettingService _settingService { get; set; } = null!;

    [Inject]
    private IUserService _userService { get; set; } = null!;

    private Common.Components.Dialog.Dialog _dialog = null!;

    /// <summary>
    /// Readonly, so the same instance stays bound to the select control; only its Key is changed.
    /// </summary>
    private readonly SelectedOption<Guid> _selectedUserStatusKeyOption = new();
    /// <summary>
    /// Null before any save attempt and after closing, false when no status was chosen, and true
    /// once the choice passed the check.
    /// </summary>
    private bool? _inputIsValidUserStatusKey;
    private bool _errorOccurred;

    private IReadOnlyCollection<SelectOption<Guid>> _possibleUserStatuses = [];

    private Guid? _subsetId { get; set; }

    private async Task UpdateUserStatus()
    {
        if (_dialog is null)
        {
            throw new InvalidOperationException("Ref to _dialog is required!");
        }

        if (_subsetId.HasValue is false)
        {
            throw new InvalidOperationException("SubsetId is required!");
        }

        // Guid.Empty counts as no choice; returning here skips the service call and leaves
        // _errorOccurred unchanged.
        if (_selectedUserStatusKeyOption.Key.HasValue is false || _selectedUserStatusKeyOption.Key == Guid.Empty)
        {
            _inputIsValidUserStatusKey = false;
            return;
        }

        _inputIsValidUserStatusKey = true;

        try
        {
            await _subsetService.UpdateUserStatus(
                _subsetId.Value,
                _selectedUserStatusKeyOption.Key.Value
            );
            await OnSubmitCallBack.InvokeAsync();
            await _dialog.Close();
        }
        catch (Exception)
        {
            _errorOccurred = true;
        }
        finally
        {
            // The selection is cleared whether the save succeeded or failed, so after a failure
            // the user must pick a status again.
            _selectedUserStatusKeyOption.Key = null;
        }
    }

    public async Task LoadSubset(Guid subsetId)
    {
        _subsetId = subsetId;

        var subset = await _subsetService.GetSubsetById(_subsetId.Value);

        if (subset is null)
        {
            throw new InvalidOperationException("Subset is required!");
        }

        _selectedUserStatusKeyOption.Key = subset.UserStatus.Key;

        var user = await _userService.GetSignedInUser();

        if (user is null || user.ExternalTenantId is null)
        {
            throw new InvalidOperationException("signedInUser with ExternalTenantId is required!");
        }

        var masterdata = await _settingService.GetSubsetUserStatusesByExternalTenantIdAsync();

        // Inactive statuses are dropped; each remaining status becomes an option with the same key
        // and display value.
        _possibleUserStatuses = masterdata
            .Where(d => d.IsActive)
            .Select(s => new SelectOption<Guid>
            {
                Key = s.Key,
                Value = s.Value
            })
            .ToList();
    }

    /// <summary>
    /// Declared async void, so callers cannot await it; the options list is emptied and is rebuilt
    /// by the next LoadSubset.
    /// </summary>
    private async void CloseCallBackInternal()
    {
        _inputIsValidUserStatusKey = null;
        _errorOccurred = false;
        _subsetId = null;
        _selectedUserStatusKeyOption.Key = null;
        _possibleUserStatuses = [];
        await CloseCallBack.InvokeAsync();
    }
}
