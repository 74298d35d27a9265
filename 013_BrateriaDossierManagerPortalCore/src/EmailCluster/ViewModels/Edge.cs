namespace Brateria.DossierManager.Portal.Core.EmailCluster.ViewModels;

/// <summary>
/// Represents an edge of a graph.
/// </summary>
public record Edge
{
    /// <summary>
    /// Direction follows argument order. Record equality compares From and To by value.
    /// </summary>
    public Edge(Guid from, Guid to)
    {
        From = from;
        To = to;
    }

    public Guid From { get; set; }

    public Guid To { get; set; }
}
