/*
 * Renders a tenant admin page with two buttons, for users and workflows, and below them the
 * matching child component, passing it TenantId. The chosen view lives in Page. A button click
 * calls ChangePage through an EventCallback, and Blazor then re-renders the tree. Access requires
 * either of the two listed roles.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Pages;

[Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
public class TenantNavBar : ComponentBase
{
	[Parameter] public Guid IdPTenantId { get; set; }
	[Parameter] public Guid TenantId { get; set; }

	[Inject] NavigationManager NavigationManager { get; set; } = default!;

	/// <summary>
	/// Page picks the highlighted button and the child component. A value other than Users or
	/// Workflow leaves the content div empty.
	/// </summary>
	public TenantPage Page { get; set; }

	/// <summary>
	/// There is no StateHasChanged call here. The re-render comes from the EventCallback that was
	/// created with this as its receiver.
	/// </summary>
	public void ChangePage(TenantPage page)
	{
		Page = page;
	}

	/// <summary>
	/// For example, with Page set to Users, ButtonClass(Users) gives "btn btn-primary" and
	/// ButtonClass(Workflow) gives "btn btn-outline-primary".
	/// </summary>
	private string ButtonClass(TenantPage page)
	{
		return "btn " + (Page == page ? "btn-primary" : "btn-outline-primary");
	}

	/// <summary>
	/// Sequence numbers stay fixed for each source position so Blazor's diff can match frames
	/// between renders.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "nav");

		builder.OpenElement(1, "div");
		builder.AddAttribute(2, "class", "navbar navbar-expand-lg navbar-light");

		builder.OpenElement(3, "div");
		builder.AddAttribute(4, "class", "collapse navbar-collapse");
		builder.AddAttribute(5, "id", "navbarNav");

		builder.OpenElement(6, "ul");
		builder.AddAttribute(7, "class", "navbar-nav ml-auto gap-2");

		builder.OpenElement(8, "button");
		builder.AddAttribute(9, "class", ButtonClass(TenantPage.Users));
		builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(TenantPage.Users)));
		builder.AddAttribute(11, "Match", "NavLinkMatch.Prefix");
		builder.AddMarkupContent(12, "\r\n\t\t\t\tGebruikers\r\n\t\t\t");
		builder.CloseElement();

		builder.AddMarkupContent(13, "\r\n\t\t\t\t");

		builder.OpenElement(14, "button");
		builder.AddAttribute(15, "class", ButtonClass(TenantPage.Workflow));
		builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePage(TenantPage.Workflow)));
		builder.AddAttribute(17, "Match", "NavLinkMatch.Prefix");
		builder.AddMarkupContent(18, "\r\n\t\t\t\tWorkflows \r\n\t\t\t");
		builder.CloseElement();

		// These close the ul, the inner div, the outer div and the nav, in that order.
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();
		builder.CloseElement();

		builder.AddMarkupContent(19, "\r\n");

		builder.OpenElement(20, "div");
		builder.AddAttribute(21, "class", "col content px-4 width-100");

		// These two checks are separate, but Page holds one value, so at most one child renders.
		if (Page == TenantPage.Users)
		{
			builder.OpenComponent<Tenant>(22);
			builder.AddComponentParameter(23, "TenantId", TenantId);
			builder.CloseComponent();
		}

		if (Page == TenantPage.Workflow)
		{
			builder.OpenComponent<Workflows>(24);
			builder.AddComponentParameter(25, "TenantId", TenantId);
			builder.CloseComponent();
		}

		builder.CloseElement();
	}
}
