/*
 * Holds the portal's page routes as constants, in two forms. Route templates with ASP.NET Core
 * constraints such as {DossierId:int} or {SubsetId:guid} are used for route matching. Paired Func
 * fields build concrete links by passing ids to FormatWith over private templates that hold
 * positional {0} and {1} placeholders. Every template is composed from a base-segment constant, so
 * changing DossierBase or GlobalAdminBase moves every route built on it. A route and its link
 * template must change together, or generated links will stop matching their pages.
 */
using Brateria.Common.Crosscutting.Extensions;

namespace Brateria.DossierManager.Portal.Core.Constants;

public class PageRouteConstants
{
    // Unauth
    public const string Unauthorized = "unauthorized";

    // Dossier manager
    public const string DossierBase = "dossier";
    /// <summary>
    /// This evaluates to "/dossier/{DossierId:int}". Only an integer segment matches, so
    /// "/dossier/abc" does not select this page.
    /// </summary>
    public const string DossierRoute = $"/{DossierBase}/" + "{DossierId:int}";
    /// <summary>
    /// The lambda uses a constant declared below it; constants are resolved at compile time, so
    /// declaration order does not matter here.
    /// </summary>
    public static Func<int, string> DossierRouteWithId = dossierId => DossierRouteTemplate.FormatWith(dossierId);
    /// <summary>
    /// Doubled braces in an interpolated constant produce a literal "{0}", giving "/dossier/{0}"
    /// for FormatWith to fill.
    /// </summary>
    private const string DossierRouteTemplate = $"/{DossierBase}/{{0}}";
    public const string DossierSubsetsRoute = $"/{DossierBase}/" + "{DossierId:int}" + "/subsets";
    public static Func<int, string> DossierSubsetsRouteWithId = dossierId => DossierSubsetsRouteTemplate.FormatWith(dossierId);
    private const string DossierSubsetsRouteTemplate = $"/{DossierBase}/{{0}}/subsets";
    public const string DossierDocumentsRoute = $"/{DossierBase}/" + "{DossierId:int}" + "/documents";
    public static Func<int, string> DossierDocumentsRouteWithId = dossierId => DossierDocumentsTemplate.FormatWith(dossierId);
    private const string DossierDocumentsTemplate = $"/{DossierBase}/{{0}}/documents";
    public const string DossierDocumentsUploadRoute = $"/{DossierBase}/" + "{DossierId:int}" + "/documents/upload";
    public static Func<int, string> DossierDocumentsUploadRouteWithId = dossierId => DossierDocumentsUploadTemplate.FormatWith(dossierId);
    private const string DossierDocumentsUploadTemplate = $"/{DossierBase}/{{0}}/documents/upload";
    /// <summary>
    /// The route's segment is "instellingen", and the builder below is named for settings; both
    /// must keep that same segment.
    /// </summary>
    public const string DossierInventoryRoute = $"/{DossierBase}/" + "{DossierId:int}" + "/instellingen";
    public static Func<int, string> DossierInventorySettingsRouteWithId = dossierId => DossierInventoryTemplate.FormatWith(dossierId);
    public const string DossierInventoryTemplate = $"/{DossierBase}/{{0}}/instellingen";
    public const string SubsetRoute = $"/{DossierBase}/" + "{DossierId:int}" + "/subset/" + "{SubsetId:guid}";
    /// <summary>
    /// The arguments fill the template in order, the dossier id at {0} and the subset guid at {1}.
    /// </summary>
    public static Func<int, Guid, string> SubsetRouteWithId = (dossierId, subsetId) => SubsetsRouteTemplate.FormatWith(dossierId, subsetId);
    private const string SubsetsRouteTemplate = $"/{DossierBase}/{{0}}/subset/{{1}}";

    // Global admin
    public const string GlobalAdminBase = "admin";
    /// <summary>
    /// The doubled braces leave a literal route parameter, producing
    /// "/admin/idptenant/{IdPTenantId:guid}".
    /// </summary>
    public const string GlobalAdminTenantAccountRoute = $"/{GlobalAdminBase}/idptenant/{{IdPTenantId:guid}}";
    public static Func<Guid, string> GlobalAdminIdPTenantRouteWithId = idPTenantId => GlobalAdminIdPTenantRouteTemplate.FormatWith(idPTenantId);
    private const string GlobalAdminIdPTenantRouteTemplate = $"/{GlobalAdminBase}/idptenant/{{0}}";
    public const string GlobalAdminTenantRoute = $"/{GlobalAdminBase}/idptenant/{{IdPTenantId:guid}}/tenant/{{TenantId:guid}}";
    /// <summary>
    /// Argument order matches the template: the identity-provider tenant id first, then the tenant
    /// id.
    /// </summary>
    public static Func<Guid, Guid, string> GlobalAdminTenantRouteWithId = (idPTenantId, tenantId) => GlobalAdminTenantRouteTemplate.FormatWith(idPTenantId, tenantId);
    private const string GlobalAdminTenantRouteTemplate = $"/{GlobalAdminBase}/idptenant/{{0}}/tenant/{{1}}";
    public const string GlobalAdminTenantSettingsRoute = $"/{GlobalAdminBase}/idptenant/{{IdPTenantId:guid}}/tenant/{{TenantId:guid}}/settings";
    public static Func<Guid, Guid, string> GlobalAdminTenantSettingsRouteWithId = (idPTenantId, tenantId) => GlobalAdminTenantSettingsRouteTemplate.FormatWith(idPTenantId, tenantId);
    private const string GlobalAdminTenantSettingsRouteTemplate = $"/{GlobalAdminBase}/idptenant/{{0}}/tenant/{{1}}/settings";
    public const string GlobalAdminTenantGroupRoute = $"/{GlobalAdminBase}/idptenant/{{IdPTenantId:guid}}/tenant/{{TenantId:guid}}/groepen";
    public static Func<Guid, Guid, string> GlobalAdminTenantGroupRouteWithId = (idPTenantId, tenantId) => GlobalAdminTenantGroupRouteTemplate.FormatWith(idPTenantId, tenantId);
    private const string GlobalAdminTenantGroupRouteTemplate = $"/{GlobalAdminBase}/idptenant/{{0}}/tenant/{{1}}/groepen";

    /// <summary>
    /// This route does not start with the admin base segment, so changing GlobalAdminBase does not
    /// move it.
    /// </summary>
    public const string GlobalAdminMonitorRoute = "/monitor";

    // Tenant administrator
    public const string TenantAdministratorBase = "beheer";
    /// <summary>
    /// The name is used as spelled elsewhere, and the value has no leading slash: "beheer/groepen".
    /// </summary>
    public const string TenantAdmininstratorGroupPage = TenantAdministratorBase + "/groepen";
    public const string TenantAdminstratorSettingsPage = TenantAdministratorBase + "/instellingen";

    // What's New
    public const string WhatsNew = "whatsnew";

    // Similars
    public const string DossierSimilarsPage = $"/{DossierBase}/" + "{DossierId:int}" + "/similar/" + "{DocumentId:guid}";

    // Page comments
    public const string DossierPageCommentsRoute = $"/{DossierBase}/" + "{DossierId:int}" + "/comments/" + "{DocumentId:guid}";
    /// <summary>
    /// The arguments fill the template in order, the dossier id at {0} and the document guid at
    /// {1}.
    /// </summary>
    public static Func<int, Guid, string> DossierPageCommentsRouteWithDossierId = (dossierId, documentId) => DossierPageCommentsRouteTemplate.FormatWith(dossierId, documentId);
    private const string DossierPageCommentsRouteTemplate = $"/{DossierBase}/{{0}}/comments/{{1}}";
    public const string DossierCommentsDocumentsRoute = $"/{DossierBase}/" + "{DossierId:int}" + "/comments-overview";
    public static Func<int, string> DossierCommentsDocumentsRouteWithId = dossierId => DossierCommentsDocumentsRouteTemplate.FormatWith(dossierId);
    private const string DossierCommentsDocumentsRouteTemplate = $"/{DossierBase}/{{0}}/comments-overview";

    // Notifications
    public const string NotificationsRoute = "notifications";

    // Mail cluster
    public const string DossierEmailClusterRoute = $"{DossierBase}/" + "{DossierId:int}" + "/emails";
    /// <summary>
    /// Both this route and its template have no leading slash, giving "dossier/{0}/emails" as a
    /// relative path.
    /// </summary>
    public static Func<int, string> DossierEmailClusterRouteWithDossierId = dossierId => DossierEmailClusterRouteTemplate.FormatWith(dossierId);
    private const string DossierEmailClusterRouteTemplate = $"{DossierBase}/{{0}}/emails";
    /// <summary>
    /// The document id sits in the query string, not in a path segment, so this string includes a
    /// route constraint after "?documentId=".
    /// </summary>
    public const string EmailClusterRoute = $"/{DossierBase}/" + "{DossierId:int}" + "/emails?" + "documentId=" + "{DocumentId:guid}";
    /// <summary>
    /// This produces a link such as "/dossier/7/emails?documentId=" followed by the guid, which
    /// points at the e-mail cluster page with the document preselected.
    /// </summary>
    public static Func<int, Guid, string> EmailClusterRouteWithDocumentId = (dossierId, documentId) => EmailClusterRouteTemplate.FormatWith(dossierId, documentId);
    private const string EmailClusterRouteTemplate = $"/{DossierBase}/{{0}}/emails?documentId={{1}}";
}
