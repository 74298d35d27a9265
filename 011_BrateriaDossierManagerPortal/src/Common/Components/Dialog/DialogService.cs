/*
 * Holds the shared state behind the portal's modal dialogs. Callers first set context identifiers
 * such as the dossier, tenant, user, group, workflow or notification ids, then call an open method
 * with true or false. Each open method passes the current context into its dialog component's load
 * method and sets a nullable visibility flag, where true means shown and null means hidden. Every
 * context and flag setter raises OnChange only when the value really differs, so subscribers
 * re-render once per change. Separate Func<Task> events let a dialog ask the pages behind it to
 * reload data after an action.
 */
using Brateria.DossierManager.Portal.Core.Enums;
using Brateria.DossierManager.Portal.Documents.Components;
using Brateria.DossierManager.Portal.Dossiers.Components;
using Brateria.DossierManager.Portal.GlobalAdmin.Components;
using Brateria.DossierManager.Portal.TenantAdmin.Components;

namespace Brateria.DossierManager.Portal.Common.Components.Dialog;

public class DialogService
{
    /// <summary>
    /// Raised synchronously from NotifyStateChanged inside each setter, so handlers run before the
    /// setter returns and may run several times during one open or close call.
    /// </summary>
    public event Action? OnChange;

    /// <summary>
    /// The open methods read these component references with the null-forgiving operator. Each one
    /// must therefore be assigned before its open method is called with true. AskReplyDialog is the
    /// only one checked for null first.
    /// </summary>
    public EditDossierNameDialog? EditDossierNameDialog { get; set; }
    public CreateDossierStatusDialog? CreateDossierStatusDialog { get; set; }
    public DeleteDossierStatusDialog? DeleteDossierStatusDialog { get; set; }
    public EditApplicantNameDialog? EditApplicantNameDialog { get; set; }
    public AssignToUserDialog? AssignToUserDialog { get; set; }
    public EditDeadlineDialog? EditDeadlineDialog { get; set; }
    public EditUserStatusDialog? EditUserStatusDialog { get; set; }
    public AssignUserToTenantDialog? AssignUserToTenantDialog { get; set; }
    public AssignGroupToTenantDialog? AssignGroupToTenantDialog { get; set; }
    public SetUserRolesDialog? SetUserRolesDialog { get; set; }
    public SetGroupRolesDialog? SetGroupRolesDialog { get; set; }
    public DeleteGroupDialog? DeleteGroupDialog { get; set; }
    public RemoveUserDialog? RemoveUserDialog { get; set; }
    public RemoveWorkflowDialog? RemoveWorkflowDialog { get; set; }
    public AddNewWorkflowToTenantDialog? AddNewWorkflowToTenantDialog { get; set; }
    public ConfirmDeleteDossierDialog? ConfirmDeleteDossierDialog { get; set; }
    public Users.Pages.ConfirmDeleteNotificationsDialog? ConfirmDeleteNotificationsDialog { get; set; }
    public SwitchTenantDialog? SwitchTenantDialog { get; set; }
    public AddDocumentsToSubsetDialog? AddDocumentsToSubsetDialog { get; set; }
    public CompareDocumentsDialog? CompareDocumentsDialog { get; set; }
    public DocumentActivitiesDialog? DocumentActivitiesDialog { get; set; }
    public AskReplyDialog? AskReplyDialog { get; set; }
    public AlertDialog? AlertDialog { get; set; }

    /// <summary>
    /// Opens the deadline dialog only after the component has loaded the current dossier. With
    /// DossierId set to 42 and LoadDossier(42) returning true, the flag becomes true. With
    /// DossierId null, or LoadDossier returning false, the flag stays null and nothing is shown.
    /// </summary>
    public async Task EditDeadline(bool value)
    {
        var loadDossierIsSuccess = false;
        if (value && _dossierId is not null)
        {
            var dossierIsFound =
                await EditDeadlineDialog!.LoadDossier(_dossierId.Value);
            loadDossierIsSuccess = dossierIsFound;
        }

        // The flag is set only after the awaited load completes, so OnChange never announces a
        // visible dialog whose data is still loading.
        ShowEditDeadlineDialog = value && loadDossierIsSuccess ? true : null;
        if (!value) ShowEditDeadlineDialog = null;
    }

    /// <summary>
    /// Same flow as EditDeadline, but through EditUserStatusDialog. The load is keyed on the
    /// dossier id rather than on a user id.
    /// </summary>
    public async Task EditUserStatus(bool value)
    {
        var loadDossierIsSuccess = false;
        if (value && _dossierId is not null)
        {
            var dossierIsFound =
                await EditUserStatusDialog!.LoadDossier(_dossierId.Value);
            loadDossierIsSuccess = dossierIsFound;
        }

        ShowEditUserStatusDialog = value && loadDossierIsSuccess ? true : null;
        if (!value) ShowEditUserStatusDialog = null;
    }

    /// <summary>
    /// Same load-then-show flow for the applicant name dialog. A failed or skipped load leaves the
    /// flag null.
    /// </summary>
    public async Task EditApplicantName(bool value)
    {
        var loadDossierIsSuccess = false;
        if (value && _dossierId is not null)
        {
            var dossierIsFound =
                await EditApplicantNameDialog!.LoadDossier(_dossierId.Value);
            loadDossierIsSuccess = dossierIsFound;
        }

        ShowEditApplicantNameDialog = value && loadDossierIsSuccess ? true : null;
        if (!value) ShowEditApplicantNameDialog = null;
    }

    /// <summary>
    /// Same load-then-show flow for the dossier name dialog, keyed on DossierId.
    /// </summary>
    public async Task EditDossierName(bool value)
    {
        var loadDossierIsSuccess = false;
        if (value && _dossierId is not null)
        {
            var dossierIsFound =
                await EditDossierNameDialog!.LoadDossier(_dossierId.Value);
            loadDossierIsSuccess = dossierIsFound;
        }

        ShowEditDossierNameDialog = value && loadDossierIsSuccess ? true : null;
        if (!value) ShowEditDossierNameDialog = null;
    }

    /// <summary>
    /// Unlike the dossier dialogs, this one is shown whether or not a tenant id is present. Without
    /// a TenantId the component is shown without LoadTenant being called.
    /// </summary>
    public void CreateDossierStatus(bool value)
    {
        if (value && _tenantId is not null) CreateDossierStatusDialog!.LoadTenant(_tenantId.Value);

        ShowCreateDossierStatusDialog = value ? true : null;
        if (!value) ShowCreateDossierStatusDialog = null;
    }

    /// <summary>
    /// Overload used to open the status dialog prefilled with an existing status. The five values
    /// go to LoadTenantWithValues in the same order, but only when TenantId is set. The dialog is
    /// shown either way.
    /// </summary>
    public void CreateDossierStatus(bool value, int displayType, string statusName, bool withDate, Guid statusId)
    {
        if (value && _tenantId is not null)
            CreateDossierStatusDialog!.LoadTenantWithValues(_tenantId.Value, displayType, statusName, withDate, statusId);

        ShowCreateDossierStatusDialog = value ? true : null;
        if (!value) ShowCreateDossierStatusDialog = null;
    }

    /// <summary>
    /// Needs no context property: the status id comes in as an argument, and the dialog is shown
    /// whenever value is true.
    /// </summary>
    public void DeleteDossierStatus(bool value, Guid statusId)
    {
        if (value) DeleteDossierStatusDialog!.LoadStatusId(statusId);

        ShowDeleteDossierStatusDialog = value ? true : null;
        if (!value) ShowDeleteDossierStatusDialog = null;
    }
    
    /// <summary>
    /// Close-only overload. Calling it with true changes nothing, so opening must go through the
    /// overload that takes a status id.
    /// </summary>
    public void DeleteDossierStatus(bool value)
    {
        if (!value) ShowDeleteDossierStatusDialog = null;
    }

    /// <summary>
    /// Load-then-show flow for assignment. The dialog appears only if AssignToUserDialog finds the
    /// current dossier.
    /// </summary>
    public async Task AssignToUser(bool value)
    {
        var loadDossierIsSuccess = false;
        if (value && _dossierId is not null)
        {
            var dossierIsFound = await AssignToUserDialog!.LoadDossier(_dossierId.Value);
            loadDossierIsSuccess = dossierIsFound;
        }

        ShowAssignToUserDialog = value && loadDossierIsSuccess ? true : null;
        if (!value) ShowAssignToUserDialog = null;
    }

    /// <summary>
    /// Requires both TenantId and IdpTenantId. If either is missing, loadTenantIsSuccess stays
    /// false and the flag stays null even when value is true.
    /// </summary>
    public async Task AssignUserToTenant(bool value)
    {
        var loadTenantIsSuccess = false;
        if (value)
        {
            if (_tenantId.HasValue && _idpTenantId.HasValue)
            {
                var tenantIsFound =
                    await AssignUserToTenantDialog!.LoadTenant(_tenantId.Value, _idpTenantId.Value);
                loadTenantIsSuccess = tenantIsFound;
            }
        }

        ShowAssignUserToTenantDialog = value && loadTenantIsSuccess ? true : null;
        if (!value) ShowAssignUserToTenantDialog = null;
    }

    /// <summary>
    /// LoadTenant is called synchronously and its result is not awaited or checked. The dialog is
    /// shown whenever value is true, even if one of the tenant ids is missing.
    /// </summary>
    public void AssignGroupToTenant(bool value)
    {
        if (value)
            if (_tenantId.HasValue && _idpTenantId.HasValue)
                AssignGroupToTenantDialog!.LoadTenant(_tenantId.Value, _idpTenantId.Value);

        // The flag takes value directly, so closing a shown dialog goes true to false to null and
        // raises OnChange twice. The same two-step close applies to every method that assigns
        // value directly.
        ShowAssignGroupToTenantDialog = value;
        if (!value) ShowAssignGroupToTenantDialog = null;
    }

    /// <summary>
    /// Shown whenever value is true. The component is loaded only if TenantId is set.
    /// </summary>
    public void AddNewWorkflowToTenant(bool value)
    {
        if (value)
        {
            if (_tenantId.HasValue) AddNewWorkflowToTenantDialog!.LoadTenant(_tenantId.Value);
        }

        ShowAddNewWorkflowToTenantDialog = value;
        if (!value) ShowAddNewWorkflowToTenantDialog = null;
    }

    /// <summary>
    /// Hands the current dossier id to the component when one is set, then shows the dialog
    /// regardless.
    /// </summary>
    public void AddDocumentsToSubset(bool value)
    {
        if (value && _dossierId is not null) AddDocumentsToSubsetDialog!.SetDossierId(_dossierId.Value);

        ShowAddDocumentsToSubsetDialog = value;
        if (!value) ShowAddDocumentsToSubsetDialog = null;
    }

    /// <summary>
    /// Every role argument defaults to null, and LoadUser runs only when UserId and all four role
    /// flags are non-null. For example, SetUserRoles(true) alone shows the dialog without loading
    /// anything. SetUserRoles(true, true, false, false, false) with UserId set loads that user with
    /// administrator on and the others off.
    /// </summary>
    public void SetUserRoles(bool value, bool? isTenantAdministrator = null,
        bool? isTenantCoordinator = null, bool? isTenantHandler = null, bool? isReadOnly = null)
    {
        if (value)
            if ((_userId is not null) && isTenantAdministrator is not null && isTenantCoordinator is not null &&
                isTenantHandler is not null && isReadOnly is not null)
                SetUserRolesDialog!.LoadUser(_userId.Value, isTenantAdministrator.Value, isTenantCoordinator.Value,
                    isTenantHandler.Value, isReadOnly.Value);

        ShowEditUserRolesDialog = value;
        if (!value) ShowEditUserRolesDialog = null;
    }
    
    /// <summary>
    /// Group counterpart of SetUserRoles. LoadGroup needs GroupId and all four role flags to be
    /// non-null; otherwise the dialog is shown unloaded.
    /// </summary>
    public void SetGroupRoles(bool value, bool? isTenantAdministrator = null,
        bool? isTenantCoordinator = null, bool? isTenantHandler = null, bool? isReadOnly = null)
    {
        if (value)
            if ((_groupId is not null) && isTenantAdministrator is not null && isTenantCoordinator is not null &&
                isTenantHandler is not null && isReadOnly is not null)
                SetGroupRolesDialog!.LoadGroup(_groupId.Value, isTenantAdministrator.Value, isTenantCoordinator.Value,
                    isTenantHandler.Value, isReadOnly.Value);

        ShowEditGroupRolesDialog = value;
        if (!value) ShowEditGroupRolesDialog = null;
    }

    /// <summary>
    /// Loads the group to delete from GroupId when it is set, then shows the dialog whenever value
    /// is true.
    /// </summary>
    public void DeleteGroup(bool value)
    {
        if (value)
            if (_groupId is not null)
                DeleteGroupDialog!.LoadGroup(_groupId.Value);

        ShowDeleteGroupDialog = value;
        if (!value) ShowDeleteGroupDialog = null;
    }
    
    /// <summary>
    /// LoadUser runs only when UserId, the email argument and TenantId are all set. TenantId is
    /// checked but not passed to the dialog.
    /// </summary>
    public void RemoveUser(bool value, string? userEmail = null)
    {
        if (value)
            if (_userId is not null && userEmail is not null)
                if (_tenantId is not null)
                    RemoveUserDialog!.LoadUser(_userId.Value, userEmail);

        ShowRemoveUserDialog = value;
        if (!value) ShowRemoveUserDialog = null;
    }
    
    /// <summary>
    /// WorkflowType is read with .Value whenever WorkflowId and workflowName are present. It must
    /// therefore already be set in that case.
    /// </summary>
    public void RemoveWorkflow(bool value, string? workflowName = null)
    {
        if (value)
            if (_workflowId is not null && workflowName is not null)
                RemoveWorkflowDialog!.LoadWorkflow(_workflowId.Value, workflowName, _workflowType!.Value);

        ShowRemoveWorkflowDialog = value;
        if (!value) ShowRemoveWorkflowDialog = null;
    }

    /// <summary>
    /// The option list and the current selection come from the caller, not from the context
    /// properties. Both must be given for LoadOptions to run.
    /// </summary>
    public void SwitchTenant(bool value, IReadOnlyCollection<Common.Components.SelectControl.SelectOption<Guid>>? possibleOptions = null,
        Common.Components.SelectControl.SelectedOption<Guid>? selectedOption = null)
    {
        if (value && possibleOptions is not null && selectedOption is not null)
            SwitchTenantDialog!.LoadOptions(possibleOptions, selectedOption);

        ShowSwitchTenantDialog = value;
        if (!value) ShowSwitchTenantDialog = null;
    }

    /// <summary>
    /// Uses SetData's boolean result like the other load-then-show methods. The delete confirmation
    /// appears only if the dossier was found.
    /// </summary>
    public async Task ConfirmDeleteDossier(bool value) 
    {
        var loadDossierIsSuccess = false;
        if (value && _dossierId is not null)
        {
            var dossierIsFound =
                await ConfirmDeleteDossierDialog!.SetData(_dossierId.Value);
            loadDossierIsSuccess = dossierIsFound;
        }

        ShowConfirmDeleteDossierDialog = value && loadDossierIsSuccess ? true : null;
        if (!value) ShowConfirmDeleteDossierDialog = null;
    }

    /// <summary>
    /// Synchronous counterpart of the load-then-show pattern. SetData receives the whole key/value
    /// pair from UserNotificatieIds and returns whether items were found.
    /// </summary>
    public void ConfirmDeleteNotifications(bool value)
    {
        var loadDossierIsSuccess = false;
        if (value && _userNotificatieIds is not null)
        {
            var itemsFound =
                ConfirmDeleteNotificationsDialog!.SetData(_userNotificatieIds.Value);
            loadDossierIsSuccess = itemsFound;
        }

        ShowConfirmDeleteNotificationsDialog = value && loadDossierIsSuccess ? true : null;
        if (!value) ShowConfirmDeleteNotificationsDialog = null;
    }

    /// <summary>
    /// Activities are loaded only when UserId, documentId and dossierId are all set. UserId is not
    /// passed on, and the third argument is always null. The dialog is shown whenever value is
    /// true, loaded or not.
    /// </summary>
    public async Task GetActivities(bool value, Guid? documentId = null, int? dossierId = null) 
    {
        if (value && _userId is not null && documentId is not null && dossierId is not null)
        {
            await DocumentActivitiesDialog!.LoadActivities(documentId.Value, dossierId.Value, null);
        }

        ShowDocumentActivitiesDialog = value;
        if (!value) ShowDocumentActivitiesDialog = null;
    }
    
    /// <summary>
    /// Visibility flags below share one pattern: null is hidden, true is shown, and false appears
    /// only briefly while a direct-assignment close passes through it.
    /// </summary>
    private bool? _showEditUserStatusDialog;

    public bool? ShowEditUserStatusDialog
    {
        get => _showEditUserStatusDialog;
        // Private setter, so only the open methods of this class can change visibility.
        private set
        {
            if (_showEditUserStatusDialog != value)
            {
                _showEditUserStatusDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showAssignToUserDialog;

    public bool? ShowAssignToUserDialog
    {
        get => _showAssignToUserDialog;
        private set
        {
            if (_showAssignToUserDialog != value)
            {
                _showAssignToUserDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showAddDocumentsToSubsetDialog;

    public bool? ShowAddDocumentsToSubsetDialog
    {
        get => _showAddDocumentsToSubsetDialog;
        private set
        {
            if (_showAddDocumentsToSubsetDialog != value)
            {
                _showAddDocumentsToSubsetDialog = value;
                NotifyStateChanged();
            }
        }
    }
    
    private bool? _showSwitchTenantDialog;

    public bool? ShowSwitchTenantDialog
    {
        get => _showSwitchTenantDialog;
        private set
        {
            if (_showSwitchTenantDialog != value)
            {
                _showSwitchTenantDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showAssignUserToTenantDialog;

    public bool? ShowAssignUserToTenantDialog
    {
        get => _showAssignUserToTenantDialog;
        private set
        {
            if (_showAssignUserToTenantDialog != value)
            {
                _showAssignUserToTenantDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showAssignGroupToTenantDialog;

    public bool? ShowAssignGroupToTenantDialog
    {
        get => _showAssignGroupToTenantDialog;
        private set
        {
            if (_showAssignGroupToTenantDialog != value)
            {
                _showAssignGroupToTenantDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showConfirmDeleteDossierDialog;

    public bool? ShowConfirmDeleteDossierDialog
    {
        get => _showConfirmDeleteDossierDialog;
        private set
        {
            if (_showConfirmDeleteDossierDialog != value)
            {
                _showConfirmDeleteDossierDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showConfirmDeleteNotificationsDialog;

    public bool? ShowConfirmDeleteNotificationsDialog
    {
        get => _showConfirmDeleteNotificationsDialog;
        private set
        {
            if (_showConfirmDeleteNotificationsDialog != value)
            {
                _showConfirmDeleteNotificationsDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showDocumentActivitiesDialog;

    public bool? ShowDocumentActivitiesDialog
    {
        get => _showDocumentActivitiesDialog;
        private set
        {
            if (_showDocumentActivitiesDialog != value)
            {
                _showDocumentActivitiesDialog = value;
                NotifyStateChanged();
            }
        }
    }

    /// <summary>
    /// Context for the dossier dialogs. Setting it opens nothing; it is read when an open method
    /// runs, so it must be set beforehand.
    /// </summary>
    private int? _dossierId;

    public int? DossierId
    {
        get => _dossierId;
        set
        {
            if (_dossierId != value)
            {
                _dossierId = value;
                NotifyStateChanged();
            }
        }
    }

    /// <summary>
    /// Pairs a key Guid with a list of notification Guids and is handed whole to
    /// ConfirmDeleteNotificationsDialog.SetData.
    /// </summary>
    private KeyValuePair<Guid, List<Guid>>? _userNotificatieIds;

    public KeyValuePair<Guid, List<Guid>>? UserNotificatieIds
    {
        get => _userNotificatieIds;
        set
        {
            // KeyValuePair compares its key and value field by field, and List<Guid> compares by
            // reference. A new list with the same contents therefore still counts as a change and
            // raises OnChange.
            if (!EqualityComparer<KeyValuePair<Guid, List<Guid>>?>.Default.Equals(_userNotificatieIds, value))
            {
                _userNotificatieIds = value;
                NotifyStateChanged();
            }
        }
    }

    /// <summary>
    /// Read by the status, tenant-assignment, workflow and remove-user dialogs, each checking it
    /// for null before use.
    /// </summary>
    private Guid? _tenantId;

    public Guid? TenantId
    {
        get => _tenantId;
        set
        {
            if (_tenantId != value)
            {
                _tenantId = value;
                NotifyStateChanged();
            }
        }
    }

    /// <summary>
    /// Used as the loaded id by SetUserRoles and RemoveUser, and only as a required-to-be-set
    /// condition by GetActivities.
    /// </summary>
    private Guid? _userId;

    public Guid? UserId
    {
        get => _userId;
        set
        {
            if (_userId != value)
            {
                _userId = value;
                NotifyStateChanged();
            }
        }
    }
    
    private Guid? _groupId;

    public Guid? GroupId
    {
        get => _groupId;
        set
        {
            if (_groupId != value)
            {
                _groupId = value;
                NotifyStateChanged();
            }
        }
    }

    /// <summary>
    /// Needed together with TenantId by both tenant-assignment dialogs; either one missing prevents
    /// loading.
    /// </summary>
    private Guid? _idpTenantId;

    public Guid? IdpTenantId
    {
        get => _idpTenantId;
        set
        {
            if (_idpTenantId != value)
            {
                _idpTenantId = value;
                NotifyStateChanged();
            }
        }
    }

    /// <summary>
    /// Passed to RemoveWorkflowDialog together with WorkflowType, so the two are expected to be set
    /// as a pair.
    /// </summary>
    private Guid? _workflowId;

    public Guid? WorkflowId
    {
        get => _workflowId;
        set
        {
            if (_workflowId != value)
            {
                _workflowId = value;
                NotifyStateChanged();
            }
        }
    }

    private WorkflowTypes? _workflowType;
    
    public WorkflowTypes? WorkflowType
    {
        get => _workflowType;
        set
        {
            if (_workflowType != value)
            {
                _workflowType = value;
                NotifyStateChanged();
            }
        }
    } 
    
    private bool? _showEditDeadlineDialog;

    public bool? ShowEditDeadlineDialog
    {
        get => _showEditDeadlineDialog;
        private set
        {
            if (_showEditDeadlineDialog != value)
            {
                _showEditDeadlineDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showEditApplicantNameDialog;

    public bool? ShowEditApplicantNameDialog
    {
        get => _showEditApplicantNameDialog;
        private set
        {
            if (_showEditApplicantNameDialog != value)
            {
                _showEditApplicantNameDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showEditUserRolesDialog;

    public bool? ShowEditUserRolesDialog
    {
        get => _showEditUserRolesDialog;
        private set
        {
            if (_showEditUserRolesDialog != value)
            {
                _showEditUserRolesDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showEditGroupRolesDialog;

    public bool? ShowEditGroupRolesDialog
    {
        get => _showEditGroupRolesDialog;
        private set
        {
            if (_showEditGroupRolesDialog != value)
            {
                _showEditGroupRolesDialog = value;
                NotifyStateChanged();
            }
        }
    }
    
    private bool? _showRemoveUserDialog;

    public bool? ShowRemoveUserDialog
    {
        get => _showRemoveUserDialog;
        private set
        {
            if (_showRemoveUserDialog != value)
            {
                _showRemoveUserDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showDeleteGroupDialog;

    public bool? ShowDeleteGroupDialog
    {
        get => _showDeleteGroupDialog;
        private set
        {
            if (_showDeleteGroupDialog != value)
            {
                _showDeleteGroupDialog = value;
                NotifyStateChanged();
            }
        }
    }

    private bool? _showRemoveWorkflowDialog;

    public bool? ShowRemoveWorkflowDialog
    {
        get => _showRemoveWorkflowDialog;
        private set
        {
            if (_showRemoveWorkflowDialog != value)
            {
                _showRemoveWorkflowDialog = value;
                NotifyStateChanged();
            }
        }
    }
    
    private bool? _showEditDossierNameDialog;

    public bool? ShowEditDossierNameDialog
    {
        get => _showEditDossierNameDialog;
        private set
        {
            if (_showEditDossierNameDialog != value)
            {
                _showEditDossierNameDialog = value;
                NotifyStateChanged();
            }
        }
    }
    
    private bool? _showCreateDossierStatusDialog;

    public bool? ShowCreateDossierStatusDialog
    {
        get => _showCreateDossierStatusDialog;
        private set
        {
            if (_showCreateDossierStatusDialog != value)
            {
                _showCreateDossierStatusDialog = value;
                NotifyStateChanged();
            }
        }
    }
    
    private bool? _showDeleteDossierStatusDialog;

    public bool? ShowDeleteDossierStatusDialog
    {
        get => _showDeleteDossierStatusDialog;
        private set
        {
            if (_showDeleteDossierStatusDialog != value)
            {
                _showDeleteDossierStatusDialog = value;
                NotifyStateChanged();
            }
        }
    }
    
    private bool? _showAddNewWorkflowToTenantDialog;

    public bool? ShowAddNewWorkflowToTenantDialog
    {
        get => _showAddNewWorkflowToTenantDialog;
        private set
        {
            if (_showAddNewWorkflowToTenantDialog != value)
            {
                _showAddNewWorkflowToTenantDialog = value;
                NotifyStateChanged();
            }
        }
    }

    /// <summary>
    /// Set by CompareDocuments, which assigns value directly, so closing passes through false
    /// before null.
    /// </summary>
    private bool? _showCompareDocumentsDialog;

    public bool? ShowCompareDocumentsDialog
    {
        get => _showCompareDocumentsDialog;
        private set
        {
            if (_showCompareDocumentsDialog != value)
            {
                _showCompareDocumentsDialog = value;
                NotifyStateChanged();
            }
        }
    }

    /// <summary>
    /// Awaits SetData when a dossier id is present, but ignores its outcome. The dialog is shown
    /// whenever value is true.
    /// </summary>
    public async Task CompareDocuments(bool value) 
    {
        if (value && _dossierId is not null)
        {
            await CompareDocumentsDialog!.SetData(_dossierId.Value);
        }

        ShowCompareDocumentsDialog = value;
        if (!value) ShowCompareDocumentsDialog = null;
    }

    private bool? _showAskReplyDialog;

    /// <summary>
    /// Unlike the other flags, this setter is public, so callers can hide or show the reply dialog
    /// without going through AskReply.
    /// </summary>
    public bool? ShowAskReplyDialog
    {
        get => _showAskReplyDialog;
        set
        {
            if (_showAskReplyDialog != value)
            {
                _showAskReplyDialog = value;
                NotifyStateChanged();
            }
        }
    }

    /// <summary>
    /// Checks for a null component as well as a dossier id. If AskReplyDialog is unassigned, the
    /// flag stays null instead of failing. Example: DossierId 7 and Load(7) returning true gives a
    /// visible dialog.
    /// </summary>
    public async Task AskReply(bool value) 
    {
        var loadDossierIsSuccess = false;
        if (value && (_dossierId is not null && AskReplyDialog is not null))
        {
            var dossierIsFound =
                await (AskReplyDialog?.Load(_dossierId.Value) ?? Task.FromResult(false));
            loadDossierIsSuccess = dossierIsFound;
        }

        ShowAskReplyDialog = value && loadDossierIsSuccess ? true : null;
        if (!value) ShowAskReplyDialog = null;
    }

    /// <summary>
    /// Single raise point for OnChange. It is called only from setters that saw an actual change.
    /// </summary>
    private void NotifyStateChanged()
    {
        OnChange?.Invoke();
    }

    /// <summary>
    /// Page-level reload hooks. A dialog awaits the matching Invoke method after it changes data so
    /// the page beneath can refresh.
    /// </summary>
    public event Func<Task>? RefreshWorkflowsAsync;

    /// <summary>
    /// Awaits RefreshEmailsAsync, the event declared further down. Nothing happens when no handler
    /// is subscribed.
    /// </summary>
    public async Task InvokeEmailsRefresh()
    {
        // Invoking a multicast Func<Task> calls every handler in turn, but only the task returned
        // by the last one is awaited.
        if (RefreshEmailsAsync is not null) await RefreshEmailsAsync.Invoke();
    }
    
    public event Func<Task>? RefreshDossierAsync;

    /// <summary>
    /// Awaits the dossier reload hook if any page has subscribed; otherwise it completes
    /// immediately.
    /// </summary>
    public async Task InvokeDossierRefresh()
    {
        if (RefreshDossierAsync is not null) await RefreshDossierAsync.Invoke();
    }
    
    public event Func<Task>? RefreshNotificationAsync;

    /// <summary>
    /// Same guarded await for the notification list reload.
    /// </summary>
    public async Task InvokeNotificationsRefresh()
    {
        if (RefreshNotificationAsync is not null) await RefreshNotificationAsync.Invoke();
    }
    
    public event Func<Task>? RefreshTenantAsync;

    /// <summary>
    /// Same guarded await for the tenant reload.
    /// </summary>
    public async Task InvokeTenantRefresh()
    {
        if (RefreshTenantAsync is not null) await RefreshTenantAsync.Invoke();
    }
    
    public event Func<Task>? RefreshEmailsAsync;

    /// <summary>
    /// Awaits RefreshWorkflowsAsync, declared at the top of this group of events, and does nothing
    /// when it has no subscribers.
    /// </summary>
    public async Task InvokeWorkflowsRefresh()
    {
        if (RefreshWorkflowsAsync is not null) await RefreshWorkflowsAsync.Invoke();
    }
}
