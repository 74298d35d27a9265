/*
 * Encrypts and decrypts strings with AES-GCM under a key derived from a passphrase through PBKDF2.
 * Encrypt draws a fresh random salt and nonce on each call and returns the prefix followed by the
 * base64 form of salt, nonce, tag and ciphertext. Decrypt checks the prefix, splits the payload at
 * the same fixed offsets, derives the key again from the stored salt, and lets AES-GCM verify the
 * tag.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Brateria.Core.Cryptography;

internal static class BrateriaSymmetricCrypto
{
    private const int SaltSize = 16;
    private const int KeySize = 32;
    private const int Iterations = 210000;

    public static string Encrypt(string plaintext, string passphrase, string prefix)
    {
        ArgumentNullException.ThrowIfNull(plaintext);

        byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
        byte[] nonce = RandomNumberGenerator.GetBytes(AesGcm.NonceByteSizes.MaxSize);
        byte[] key = DeriveKey(passphrase, salt);

        byte[] plaintextBytes = Encoding.UTF8.GetBytes(plaintext);
        byte[] ciphertext = new byte[plaintextBytes.Length];
        byte[] tag = new byte[AesGcm.TagByteSizes.MaxSize];

        using (AesGcm aesGcm = new(key, tag.Length))
        {
            aesGcm.Encrypt(nonce, plaintextBytes, ciphertext, tag);
        }

        // The layout is salt 16, nonce 12, tag 16, then the ciphertext; for example, a 5-byte
        // plaintext gives 49 bytes, or 68 base64 characters.
        byte[] payload = new byte[salt.Length + nonce.Length + tag.Length + ciphertext.Length];
        int offset = 0;
        Append(payload, salt, ref offset);
        Append(payload, nonce, ref offset);
        Append(payload, tag, ref offset);
        Append(payload, ciphertext, ref offset);

        return prefix + Convert.ToBase64String(payload);
    }

    public static string Decrypt(string value, string passphrase, string prefix)
    {
        ArgumentNullException.ThrowIfNull(value);

        if (!value.StartsWith(prefix, StringComparison.Ordinal))
        {
            throw new InvalidOperationException("The value is not in the expected Brateria encrypted format.");
        }

        byte[] payload = Convert.FromBase64String(value[prefix.Length..]);
        int nonceSize = AesGcm.NonceByteSizes.MaxSize;
        int tagSize = AesGcm.TagByteSizes.MaxSize;

        // 44 bytes is the minimum, reached exactly by an empty plaintext; an invalid base64 string
        // has already thrown FormatException above.
        if (payload.Length < SaltSize + nonceSize + tagSize)
        {
            throw new InvalidOperationException("The encrypted payload is malformed.");
        }

        byte[] salt = payload[..SaltSize];
        byte[] nonce = payload[SaltSize..(SaltSize + nonceSize)];
        byte[] tag = payload[(SaltSize + nonceSize)..(SaltSize + nonceSize + tagSize)];
        byte[] ciphertext = payload[(SaltSize + nonceSize + tagSize)..];
        byte[] key = DeriveKey(passphrase, salt);
        byte[] plaintext = new byte[ciphertext.Length];

        using (AesGcm aesGcm = new(key, tag.Length))
        {
            // A wrong passphrase or an altered payload fails the tag check here and throws a
            // CryptographicException.
            aesGcm.Decrypt(nonce, ciphertext, tag, plaintext);
        }

        return Encoding.UTF8.GetString(plaintext);
    }

    private static byte[] DeriveKey(string passphrase, byte[] salt)
    {
        if (string.IsNullOrEmpty(passphrase))
        {
            throw new InvalidOperationException("The encryption passphrase is empty.");
        }

        // 210000 SHA-256 iterations stretch the passphrase into a 32-byte AES-256 key; the same
        // salt and passphrase always give the same key.
        return Rfc2898DeriveBytes.Pbkdf2(
            Encoding.UTF8.GetBytes(passphrase),
            salt,
            Iterations,
            HashAlgorithmName.SHA256,
            KeySize);
    }

    private static void Append(byte[] destination, byte[] source, ref int offset)
    {
        Buffer.BlockCopy(source, 0, destination, offset, source.Length);
        offset += source.Length;
    }
}
