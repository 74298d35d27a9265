// These namespaces are imported by `using` lines in other projects, but none of their types is used
// there yet. A namespace only exists in an assembly when it holds a public type, so each holds an
// empty marker class that nothing calls.

namespace Brateria.Common.Crosscutting.BusinessDays
{
    /// <summary>Namespace marker; imported by 015 DossierRepository.StatusHistoryRows.cs.</summary>
    public static class BusinessDaysNamespace { }
}

namespace Brateria.Common.Crosscutting.Classes
{
    /// <summary>Namespace marker; imported by 003 GetSearchQueriesQueryHandler.cs.</summary>
    public static class ClassesNamespace { }
}

namespace Brateria.Common.Crosscutting.Constants
{
    /// <summary>Namespace marker; imported by 015 DossierStatsRepository.cs.</summary>
    public static class ConstantsNamespace { }
}

namespace Brateria.Common.Crosscutting.Helpers
{
    /// <summary>Namespace marker; imported by 013 DocumentActivityType.cs.</summary>
    public static class HelpersNamespace { }
}

namespace Brateria.Common.Crosscutting.Pagination
{
    /// <summary>Namespace marker; imported by 013 GetDossierThroughputDetailsQuery.cs.</summary>
    public static class PaginationNamespace { }
}

namespace Brateria.Common.Crosscutting.Pipeline
{
    /// <summary>Namespace marker; imported by 013 DocumentService.cs.</summary>
    public static class PipelineNamespace { }
}

namespace Brateria.Common.Crosscutting.Portal.DossierRouteParameters
{
    /// <summary>Namespace marker; imported by 011 DocumentTable.3.razor.cs.</summary>
    public static class DossierRouteParametersNamespace { }
}

namespace Brateria.Common.Crosscutting.Portal.Pagination
{
    /// <summary>Namespace marker; imported by 011 DocumentTable.3.razor.cs.</summary>
    public static class PortalPaginationNamespace { }
}

namespace Brateria.Common.Crosscutting.Utils
{
    /// <summary>Namespace marker; imported by four 013 document creators.</summary>
    public static class UtilsNamespace { }
}
