/*
 * Rejects HMAC signing secrets that are blank, shorter than 32 characters or made of fewer than 8
 * distinct characters, either by throwing or as a true/false check.
 */
using System;
using System.Linq;


namespace Brateria.DossierManager.Security;

public static class JwtSecretValidator
{
    public const Int32 MinimumHmacSecretLength = 32;
    public const Int32 MinimumDistinctCharacters = 8;

    public static void ValidateHmacSecret(String? secret, String keyName = "JWT signing key")
    {
        ArgumentException.ThrowIfNullOrEmpty(keyName);
        if (String.IsNullOrWhiteSpace(secret))
        {
            throw new InvalidOperationException($"{keyName} is required.");
        };

        if (secret.Length < MinimumHmacSecretLength)
        {
            throw new InvalidOperationException($"{keyName} must be at least {MinimumHmacSecretLength} characters for HMAC-SHA256.");
        };

        // Counts distinct UTF-16 characters, so "ab" repeated 40 times passes the length check yet
        // fails here with a count of 2.
        if (secret.Distinct().Count() < MinimumDistinctCharacters)
        {
            throw new InvalidOperationException($"{keyName} is too weak: it must contain at least {MinimumDistinctCharacters} distinct characters.");
        }
    }

    public static bool IsValidHmacSecret(String? secret)
    {
        try
        {
            // Uses the default key name, and only InvalidOperationException is turned into false.
            ValidateHmacSecret(secret);
            return true;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }
}
