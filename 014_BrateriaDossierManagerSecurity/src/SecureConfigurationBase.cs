/*
 * Gives derived settings classes three lookups over the secret manager: one that tolerates a
 * missing secret, one that requires it (the manager throws when it is absent), and one that
 * returns the first non-empty value over several keys.
 */
using System;

namespace Brateria.DossierManager.Security;

public abstract class SecureConfigurationBase(SecretConfigurationManager secretManager)
{
    private readonly SecretConfigurationManager _secretManager = secretManager ?? throw new ArgumentNullException(nameof(secretManager));

    protected String GetSecret(String key) => _secretManager.GetSecret(key, String.Empty) ?? String.Empty;

    protected String GetRequiredSecret(String key) => _secretManager.GetSecret(key) ??
        throw new InvalidOperationException($"Required secret '{key}' resolved to null.");

    /// <summary>
    /// With no keys, or only empty values, this returns "" instead of throwing.
    /// </summary>
    protected String GetOptionalSecret(params String[] keys)
    {
        foreach (String key in keys)
        {
            String value = _secretManager.GetSecret(key, String.Empty);
            if (!String.IsNullOrEmpty(value))
            {
                return value;
            }
        }
        return String.Empty;
    }
}
