/*
 * Graph node view model with a Guid identity, a display label, and an optional title and group;
 * the constructor sets all four settable properties.
 */
namespace Brateria.DossierManager.Portal.Core.EmailCluster.ViewModels;

/// <summary>
/// Represents a node of a graph.
/// </summary>
public record Node
{
    public Node(Guid id, string label, string? groupName, string? title)
    {
        Id = id;
        Label = label;
        // Takes the groupName argument; Group may remain null.
        Group = groupName;
        Title = title;
    }

    public Guid Id { get; set; }

    public string Label { get; set; }

    public string? Title { get; set; }

    public string? Group { get; set; }
}
