/*
 * Renders a role-gated vertical menu of three links (users, groups and settings) for one tenant,
 * building each URL from IdPTenantId and TenantId through the PageRouteConstants helpers.
 * BuildRenderTree wraps the menu in an AuthorizeView, so the markup appears only for users in one
 * of the listed roles. Each link is a NavLink inside a div, with tooltip attributes and an icon
 * before its label.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Brateria.DossierManager.Portal.Core.Constants;

namespace Brateria.DossierManager.Portal.GlobalAdmin.Pages
{
    public class IdpTenantAdminNavigation:ComponentBase
    {
        /// <summary>
        /// Added to every element and also written literally inside the icon markup strings; scoped
        /// CSS selectors match on this attribute, so any change must be repeated in those strings.
        /// </summary>
        private const string ScopeAttribute = "b-j6gr89wan9";

        /// <summary>
        /// Used with TenantId in every route helper; if the parent sets neither, Guid.Empty values
        /// are passed to those helpers.
        /// </summary>
        [Parameter]
        public Guid IdPTenantId { get; set; }
        
        [Parameter]
        public Guid TenantId { get; set; }
        
        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers must stay fixed literals that rise through the method, because
            // render diffing compares them across renders.
            builder.OpenComponent<AuthorizeView>(0);
            // AuthorizeView splits this list on commas and trims each entry, so a user in either
            // role sees the menu; with no NotAuthorized content, everyone else gets no markup.
            builder.AddComponentParameter(1, "Roles", "IsGlobalAdmin, IsIdpTenantAdmin");
            builder.AddAttribute(2, "ChildContent", (RenderFragment<AuthenticationState>)(context => nav =>
            {
                nav.OpenElement(3, "nav");
                nav.AddAttribute(4, "class", "flex-column");
                nav.AddAttribute(5, ScopeAttribute);

                nav.OpenElement(6, "div");
                nav.AddAttribute(7, "class", "nav-item px-3");
                nav.AddAttribute(8, ScopeAttribute);
                nav.OpenComponent<NavLink>(9);
                nav.AddComponentParameter(10, "class", "nav-link px-3");
                // With All, the link is active only when the current URL matches its href exactly,
                // so it is not highlighted on deeper pages.
                nav.AddComponentParameter(11, "Match", NavLinkMatch.All);
                nav.AddComponentParameter(12, "href", PageRouteConstants.GlobalAdminTenantRouteWithId(IdPTenantId, TenantId));
                // NavLink passes parameters it does not declare on to its anchor element, where
                // Bootstrap reads them to show a tooltip above the link.
                nav.AddComponentParameter(13, "data-bs-toggle", "tooltip");
                nav.AddComponentParameter(14, "data-bs-placement", "top");
                nav.AddComponentParameter(15, "data-bs-title", "Beheer en bekijk gebruikers");
                nav.AddAttribute(16, "ChildContent", (RenderFragment)(link =>
                    link.AddMarkupContent(17, "<i class=\"bi-person bi fs-4 me-3\" b-j6gr89wan9></i>Gebruikers\r\n            ")));
                nav.CloseComponent();
                nav.CloseElement();
                nav.AddMarkupContent(18, "\r\n        ");

                nav.OpenElement(19, "div");
                nav.AddAttribute(20, "class", "nav-item px-3");
                nav.AddAttribute(21, ScopeAttribute);
                nav.OpenComponent<NavLink>(22);
                nav.AddComponentParameter(23, "class", "nav-link px-3");
                // With Prefix, the groups link stays active for any URL starting with its href,
                // such as a page nested under the groups route.
                nav.AddComponentParameter(24, "Match", NavLinkMatch.Prefix);
                nav.AddComponentParameter(25, "href", PageRouteConstants.GlobalAdminTenantGroupRouteWithId(IdPTenantId, TenantId));
                nav.AddComponentParameter(26, "data-bs-toggle", "tooltip");
                nav.AddComponentParameter(27, "data-bs-placement", "top");
                nav.AddComponentParameter(28, "data-bs-title", "Beheer en bekijk de groepen");
                nav.AddAttribute(29, "ChildContent", (RenderFragment)(link =>
                    link.AddMarkupContent(30, "<i class=\"bi-people bi fs-4 me-3\" b-j6gr89wan9></i>Groepen\r\n            ")));
                nav.CloseComponent();
                nav.CloseElement();
                nav.AddMarkupContent(31, "\r\n        \r\n            ");

                nav.OpenElement(32, "div");
                nav.AddAttribute(33, "class", "nav-item px-3");
                nav.AddAttribute(34, ScopeAttribute);
                nav.OpenComponent<NavLink>(35);
                nav.AddComponentParameter(36, "class", "nav-link px-3");
                nav.AddComponentParameter(37, "Match", NavLinkMatch.Prefix);
                nav.AddComponentParameter(38, "href", PageRouteConstants.GlobalAdminTenantSettingsRouteWithId(IdPTenantId, TenantId));
                nav.AddComponentParameter(39, "data-bs-toggle", "tooltip");
                nav.AddComponentParameter(40, "data-bs-placement", "top");
                nav.AddComponentParameter(41, "data-bs-title", "Beheer en bekijk instellingen");
                nav.AddAttribute(42, "ChildContent", (RenderFragment)(link =>
                    link.AddMarkupContent(43, "<i class=\"bi-gear bi fs-4 me-3\" b-j6gr89wan9></i>Instellingen\r\n            ")));
                nav.CloseComponent();
                nav.CloseElement();

                // Closes the nav element opened with sequence 3; every Open call must be paired
                // with a Close call in reverse order, or the render tree is malformed.
                nav.CloseElement();
            }));
            builder.CloseComponent();
        }
    }
}
