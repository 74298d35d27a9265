namespace Brateria.DossierManager.Security.CredentialStore;

/// <summary>
/// Local credential store holding the secrets of one application on this machine.
/// </summary>
public interface ISecretStore
{
    /// <summary>Whether the store exists on this machine and can be read.</summary>
    Boolean IsAvailable { get; }

    /// <summary>Returns the stored secret, or null when the key is not stored.</summary>
    String? GetSecret(String key);

    /// <summary>Stores the secret, replacing any value already stored under the key.</summary>
    void StoreSecret(String key, String secret);

    /// <summary>Removes the secret; a key that is not stored is ignored.</summary>
    void RemoveSecret(String key);

    /// <summary>Names of the stored secrets.</summary>
    IReadOnlyCollection<String> ListSecrets();
}
