/*
 * Supplies a fixed similarity threshold and a document index pattern built from an environment
 * prefix.
 */
namespace Brateria.DossierManager.Contracts.V1.Constants;

public static class ElasticSearchConstants
{
    private static string _indexEnvironmentPrefix = "default";
    public const double SimilarityThreshold = 0.7d;

    public static void Initialize(string indexEnvironmentPrefix)
    {
        _indexEnvironmentPrefix = indexEnvironmentPrefix;
    }

    /// <summary>
    /// With the prefix "My Env" this gives my_env-documents-*. Before Initialize is called, it
    /// gives default-documents-*.
    /// </summary>
    public static string IndexName => $"{_indexEnvironmentPrefix.Replace(" ", "_").ToLowerInvariant()}-documents-*";
}
