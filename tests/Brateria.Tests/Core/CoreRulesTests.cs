/*
 * Tests shared helpers directly, without a container. They cover the byte-list comparer,
 * passphrase-based string encryption, filling endpoint templates from a request record, enum
 * parsing and descriptions, and ValidationException messages. They also cover stream hashing,
 * claim mapping with tenant checks, and internal token generation.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Brateria.Core.Comparers;
using Brateria.Core.Cryptography;
using Brateria.Core.Exceptions;
using Brateria.Core.Extensions;
using Brateria.Core.Handlers;
using Brateria.Core.Providers;
using Brateria.Core.Settings;
using Brateria.Dossiers.Contracts.V1.Document.Enums;

namespace Brateria.Tests.Core;

public sealed class CoreRulesTests
{
    [Fact]
    public void Byte_lists_sort_lexicographically_with_a_prefix_and_null_first()
    {
        // The expected order is null first, then [1,2] before [1,2,0] because a prefix sorts ahead
        // of its extension, then [2], since the first differing byte decides before length.
        var lists = new List<IList<byte>?> { new byte[] { 1, 2, 0 }, new byte[] { 2 }, null, new byte[] { 1, 2 } };

        lists.Sort(new ByteListComparer());

        Assert.Null(lists[0]);
        Assert.Equal(new byte[] { 1, 2 }, lists[1]);
        Assert.Equal(new byte[] { 1, 2, 0 }, lists[2]);
        Assert.Equal(new byte[] { 2 }, lists[3]);
    }

    [Fact]
    public void Symmetric_crypto_round_trips_and_refuses_another_passphrase_or_prefix()
    {
        var encrypted = BrateriaSymmetricCrypto.Encrypt("geheim", "pass-1", "enc:");

        Assert.StartsWith("enc:", encrypted);
        // Two encryptions of the same text with the same passphrase differ, so each call mixes in
        // fresh randomness, yet decryption still returns the text.
        Assert.NotEqual(encrypted, BrateriaSymmetricCrypto.Encrypt("geheim", "pass-1", "enc:"));
        Assert.Equal("geheim", BrateriaSymmetricCrypto.Decrypt(encrypted, "pass-1", "enc:"));
        // A wrong passphrase throws a CryptographicException type, while a prefix that does not
        // match throws InvalidOperationException.
        Assert.ThrowsAny<CryptographicException>(() => BrateriaSymmetricCrypto.Decrypt(encrypted, "pass-2", "enc:"));
        Assert.Throws<InvalidOperationException>(() => BrateriaSymmetricCrypto.Decrypt(encrypted, "pass-1", "xyz:"));
    }

    /// <summary>
    /// Supplies placeholder values by property name: {dossierId} is filled from DossierId, and a
    /// constraint such as :guid does not appear in the output.
    /// </summary>
    private sealed record DeleteRequest(Guid DossierId, int? Version, string? Reason);

    [Fact]
    public void Endpoint_placeholders_are_filled_from_the_request_and_the_query_is_kept()
    {
        var id = Guid.NewGuid();

        var bodyless = DownstreamEndpointPreparer.Prepare("api/dossier/{dossierId:guid}/v/{version}?force=true",
            new DeleteRequest(id, 3, null));
        var withBody = DownstreamEndpointPreparer.Prepare("api/dossier/{dossierId}", new DeleteRequest(id, null, "dubbel"));

        // Here the flag is true when every non-null property went into the path; in the second
        // call Reason is left over, so it is false. The query string is copied through unchanged.
        Assert.Equal(new PreparedDownstreamEndpoint($"api/dossier/{id}/v/3?force=true", true), bodyless);
        Assert.Equal(new PreparedDownstreamEndpoint($"api/dossier/{id}", false), withBody);
        // A placeholder whose property is null cannot be filled, so Prepare throws.
        Assert.Throws<InvalidOperationException>(() =>
            DownstreamEndpointPreparer.Prepare("api/dossier/{version}", new DeleteRequest(id, null, null)));
    }

    [Fact]
    public void Enum_helpers_parse_names_and_refuse_values_without_description()
    {
        // The lowercase name parses to a member whose Description is then read back.
        Assert.Equal("Op slot", "locked".ToEnum<DocumentState>().GetDescription());
        Assert.Throws<ArgumentException>(() => "Gone".ToEnum<DocumentState>());
        // DayOfWeek has no Description attributes, so GetDescription throws instead of falling
        // back to the name.
        Assert.Throws<ArgumentException>(() => DayOfWeek.Monday.GetDescription());
    }

    [Fact]
    public void Validation_errors_are_trimmed_deduplicated_and_joined_per_line()
    {
        // Entries are trimmed, whitespace-only ones are dropped, and duplicates after trimming are
        // removed, keeping first-seen order.
        var exception = new ValidationException([" Naam ontbreekt", "Naam ontbreekt", " ", "Datum ongeldig"]);

        Assert.Equal(["Naam ontbreekt", "Datum ongeldig"], exception.Errors);
        Assert.Equal("Naam ontbreekt" + Environment.NewLine + "Datum ongeldig", exception.Message);
        // With no errors the message falls back to a fixed text.
        Assert.Equal("Validation failed.", new ValidationException(Array.Empty<string>()).Message);
    }

    [Fact]
    public async Task Sha256_hash_is_lowercase_hex_of_the_whole_stream()
    {
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes("abc"));
        // The stream is left at its end before hashing, so the fixed expected digest checks what
        // the provider reads from a stream not positioned at its start.
        stream.Position = 3;

        var hash = await HashProvider.ProvideSha256HashAsync(stream, CancellationToken.None);

        Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", hash);
    }

    [Fact]
    public void Mapped_claims_rename_by_first_matching_key_and_copy_every_group()
    {
        var settings = new AuthenticationSettings
        {
            ClaimsMapping = new Dictionary<string, string>
            {
                ["UserName"] = "name;preferred_username",
                ["IdentityProviderTenantId"] = "tid",
                ["Groups"] = "groups",
            }
        };
        // GROUPS and groups both become Groups, so the claim type match ignores case. UserName
        // lists name first, but the principal only has preferred_username.
        var principal = new ClaimsPrincipal(new ClaimsIdentity([
            new Claim("preferred_username", "anna"), new Claim("tid", "t-1"),
            new Claim("GROUPS", "g1"), new Claim("groups", "g2")]));

        var claims = settings.TryMapClaims(principal).Select(c => (c.Type, c.Value)).ToList();

        Assert.Equal([("UserName", "anna"), ("IdentityProviderTenantId", "t-1"), ("Groups", "g1"), ("Groups", "g2")], claims);
        // The allowed list is split on semicolons, and a trailing separator is harmless; the
        // tenant match is case-sensitive, since T-1 does not admit t-1.
        Assert.True(new InternalTokenConfiguration { AllowedTenantIds = "t-0;t-1;" }.ValidateAllowedTenants(
            settings.TryMapClaims(principal)));
        Assert.False(new InternalTokenConfiguration { AllowedTenantIds = "T-1" }.ValidateAllowedTenants(
            settings.TryMapClaims(principal)));
    }

    [Fact]
    public void Generated_token_carries_the_tenant_user_and_group_claims()
    {
        var configuration = new InternalTokenConfiguration
        {
            Issuer = "brateria", Audience = "api", SecretKey = "0123456789abcdef0123456789abcdef"
        };

        var token = new JwtSecurityTokenHandler().ReadJwtToken(
            TokenService.GenerateToken(configuration, "t-1", "u-1", "anna", ["g1", "g2"]));

        Assert.Equal("brateria", token.Issuer);
        Assert.Equal("t-1", token.Claims.Single(c => c.Type == "IdentityProviderTenantId").Value);
        // Each group becomes its own Groups claim, in the given order.
        Assert.Equal(["g1", "g2"], token.Claims.Where(c => c.Type == "Groups").Select(c => c.Value));
        // With Issuer, Audience and groups left null, generation throws
        // RequiredPropertyIsNullException instead of issuing a token.
        Assert.Throws<Brateria.Common.Crosscutting.Exceptions.RequiredPropertyIsNullException>(() =>
            TokenService.GenerateToken(new InternalTokenConfiguration { SecretKey = "x" }, "t", "u", "n", null));
    }
}
