/*
 * Checks the HMAC secret strength rule. A 42-character secret made of seven distinct characters is
 * rejected with a message naming the setting, while 32 characters with eight distinct ones pass.
 */
using Brateria.DossierManager.Security;

namespace Brateria.Tests.Security;

public class JwtSecretValidatorTests
{
    [Fact]
    public void A_long_secret_made_of_too_few_distinct_characters_is_too_weak()
    {
        String sevenSymbols = String.Concat(Enumerable.Repeat("abcdefg", 6));

        var error = Assert.Throws<InvalidOperationException>(() => JwtSecretValidator.ValidateHmacSecret(sevenSymbols, "SecretKey"));

        Assert.Equal("SecretKey is too weak: it must contain at least 8 distinct characters.", error.Message);
        Assert.True(JwtSecretValidator.IsValidHmacSecret(String.Concat(Enumerable.Repeat("abcdefgh", 4))));
    }
}
