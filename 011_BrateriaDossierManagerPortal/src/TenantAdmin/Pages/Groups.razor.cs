/*
 * Admin page that lists the groups of one tenant and is reachable only for the two listed roles.
 * After the first render it loads the tenant from the route's TenantId, and only if that succeeds
 * does it fetch the tenant's groups and pass them to the captured GroupTable. It then subscribes
 * both refresh methods to the dialog service's RefreshTenantAsync event, so work done through the
 * assign-group dialog reloads this page, and it removes those handlers on disposal. The header
 * button hands the tenant ids to the dialog service and opens that dialog, and the table can
 * request a reload through its callback.
 */
using System.Net;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Brateria.DossierManager.Portal.Common.Components.Dialog;
using Brateria.DossierManager.Portal.Common.Components.Table;
using Brateria.DossierManager.Portal.Common.Toast;
using Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton;
using Brateria.DossierManager.Portal.ComponentLibrary.Styles;
using Brateria.DossierManager.Portal.Core.Users.Services;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.TenantAdmin.Pages
{


  /// <summary>
  /// The page which alows the use to see all groeps in a tenant
  /// </summary>
  [Route("/admin/idptenant/{IdPTenantId:guid}/tenant/{TenantId:guid}/groepen")]
  [Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
  public class Groups : ComponentBase, IDisposable
  {
    /// <summary>
    /// Bound from the route's TenantId segment. Guid.Empty makes RefreshTenant skip loading, so no
    /// groups are ever fetched.
    /// </summary>
    [Parameter]
    public Guid TenantId { get; set; }

    /// <summary>
    /// Filled from the route's IdPTenantId segment, because Blazor matches route parameter names
    /// case-insensitively. It is only passed on to the dialog service; the group query uses the
    /// loaded tenant's own IdpTenantId instead.
    /// </summary>
    [Parameter]
    public Guid? IdpTenantId { get; set; }

    [Inject]
    private ITenantService _tenantService { get; set; } = default!;

    [Inject]
    private DialogService _dialogService { get; set; } = default!;

    [Inject]
    private IUserService _userService { get; set; } = default!;

    [Inject]
    private IGroupService _groupService { get; set; } = default!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = default!;

    [Inject]
    private ToastService _toastService { get; set; } = default!;

    /// <summary>
    /// Passed to GroupTable as IsLoading. It is true only while RefreshTenantGroups is running.
    /// </summary>
    private bool _groupsLoading { get; set; }

    /// <summary>
    /// Null until RefreshTenant succeeds. While it is null, the header shows no name and both the
    /// group load and the dialog refuse to run.
    /// </summary>
    private TenantViewModel? _tenant { get; set; }

    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it is only available once the first
    /// render has completed.
    /// </summary>
    private GroupTable? _groupTable { get; set; }

    /// <summary>
    /// Whether the AssignGroupToTenantDialog has been opened
    /// </summary>
    public bool AssignGroupToTenantDialog { get; set; } = false;

    /// <summary>
    /// Refresh the info on the tenant being viewed
    /// </summary>
    /// <returns></returns>
    private async Task RefreshTenant()
    {
      if (TenantId != Guid.Empty)
      {
        try
        {
          _tenant = await _tenantService.GetTenantById(TenantId);
        }
        catch (HttpRequestException e)
        {
          // A 401 or 403 response produces a warning toast and a move to the unauthorized page.
          // Any other HTTP failure returns to the site root. Exceptions of other types are not
          // caught here.
          if (e.StatusCode == HttpStatusCode.Unauthorized || e.StatusCode == HttpStatusCode.Forbidden)
          {
            _toastService.OpenWarningToast(
              text: $"U heeft niet de juiste rechten om deze tenant op te halen.",
              title: "Onjuiste rechten.");
            NavigationManager.NavigateTo(NavigationManager.BaseUri + "unauthorized", false);
          }
          else
          {
            NavigationManager.NavigateTo(NavigationManager.BaseUri, false);
          }
        }
      }
    }

    /// <summary>
    /// Open AssignGroupToTenantDialog Modal
    /// </summary>
    /// <exception cref="InvalidOperationException"></exception>
    public void ShowAssignGroupToTenantDialog()
    {
      // Both checks throw rather than open the dialog without a target tenant.
      if (_dialogService.AssignGroupToTenantDialog is null)
      {
        throw new InvalidOperationException("Ref to AssignUserToTenantDialog is required!");
      }

      if (_tenant is null)
      {
        throw new InvalidOperationException("Ref to _tenant is required!");
      }

      // The ids are set only for the duration of the AssignGroupToTenant call and are cleared
      // straight after it.
      _dialogService.TenantId = TenantId;
      _dialogService.IdpTenantId = IdpTenantId;
      _dialogService.AssignGroupToTenant(true);

      _dialogService.TenantId = null;
      _dialogService.IdpTenantId = null;
      AssignGroupToTenantDialog = true;
    }


    private async Task RefreshTenantGroups()
    {
      _groupsLoading = true;

      if (_groupTable is null)
      {
        throw new InvalidOperationException("Ref to _tenantTable is required!");
      }

      if (_tenant is null)
      {
        throw new InvalidOperationException("Ref to _tenant is required!");
      }

      try
      {
        // The IdpTenantId comes from the loaded tenant, not from the route parameter.
        var allTenantGroupsTask = await _groupService.GetAllGroupsForTenant(TenantId, _tenant.IdpTenantId);

        _groupTable.LoadTenantGroups(allTenantGroupsTask.ToList());
      }
      catch (HttpRequestException)
      {
        // On failure the table keeps the rows it already had, and the loading flag is still reset
        // below.
        _toastService.OpenErrorToast(
            "Er is een fout opgetreden tijdens het ophalen van de groepen, probeer het opnieuw!",
            "Groepen ophalen mislukt");
      }

      _groupsLoading = false;
      // Requests a re-render so GroupTable receives IsLoading as false. Calls that come from
      // OnAfterRenderAsync or from the service event do not re-render on their own.
      StateHasChanged();

    }


    /// <summary>
    /// Loading waits for the first render because _groupTable is only captured at that point. The
    /// tenant is loaded first because the group query needs it. If the tenant fails to load, the
    /// method returns early and never subscribes to the event.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
      if (firstRender)
      {
        await RefreshTenant();
        if (_tenant is null)
        {
          return;
        }
        await RefreshTenantGroups();
        // Each raise of RefreshTenantAsync reloads the tenant first and then its groups.
        _dialogService.RefreshTenantAsync += RefreshTenant;
        _dialogService.RefreshTenantAsync += RefreshTenantGroups;
        StateHasChanged();
      }

      await base.OnAfterRenderAsync(firstRender);
    }

    public void Dispose()
    {
      // Removes the handlers added on the first render, so the dialog service stops calling into a
      // disposed page.
      _dialogService.RefreshTenantAsync -= RefreshTenant;
      _dialogService.RefreshTenantAsync -= RefreshTenantGroups;
    }

    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
      __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
      __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
        __builder2.AddContent(2, "Groepen");
      }
      ));
      __builder.CloseComponent();
      __builder.AddMarkupContent(3, "\r\n");
      __builder.OpenElement(4, "div");
      __builder.AddAttribute(5, "class", "container-fluid");
      __builder.OpenElement(6, "div");
      __builder.AddAttribute(7, "class", "row mt-3 mb-4");
      __builder.OpenElement(8, "div");
      __builder.AddAttribute(9, "class", "col d-flex justify-content-start");
      __builder.OpenElement(10, "h4");
      __builder.AddAttribute(11, "class", "text-primary");
      __builder.AddContent(12, "Alle groepen voor ");
      // Adds nothing while _tenant is null, so the heading reads only "Alle groepen voor" until
      // the tenant has loaded.
      __builder.AddContent(13, _tenant?.TenantName);
      __builder.CloseElement();
      __builder.CloseElement();
      __builder.AddMarkupContent(14, "\r\n        ");
      __builder.OpenElement(15, "div");
      __builder.AddAttribute(16, "class", "col d-flex justify-content-end");
      __builder.OpenComponent<global::Brateria.DossierManager.Portal.ComponentLibrary.Components.EvviviaButton.EvviviaButton>(17);
      __builder.AddComponentParameter(18, "Colour", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Colour>(Colour.Primary));
      // A click runs ShowAssignGroupToTenantDialog, which throws if the tenant has not loaded yet.
      __builder.AddComponentParameter(19, "OnButtonClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, ShowAssignGroupToTenantDialog)));
      __builder.AddComponentParameter(20, "Icon", "bi bi-person-plus");
      __builder.AddComponentParameter(21, "ButtonText", "Groep aanmaken voor Tenant");
      __builder.AddComponentParameter(22, "ToolTip", "Voeg groep toe");
      __builder.CloseComponent();
      __builder.CloseElement();
      __builder.CloseElement();
      __builder.CloseElement();
      __builder.AddMarkupContent(23, "\r\n");
      __builder.OpenElement(24, "div");
      __builder.OpenComponent<GroupTable>(25);
      __builder.AddComponentParameter(26, "IsLoading", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_groupsLoading));
      __builder.AddComponentParameter(27, "TenantId", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Guid>(TenantId));
      __builder.AddComponentParameter(28, "RefreshGroupsCallBack", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, RefreshTenantGroups)));
      // RefreshTenantGroups loads its rows into the instance captured here.
      __builder.AddComponentReferenceCapture(29, (__value) => {
        _groupTable = (GroupTable)__value;
      });
      __builder.CloseComponent();
      __builder.CloseElement();
    }
  }
}
