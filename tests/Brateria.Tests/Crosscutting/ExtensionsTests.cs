/*
 * Tests the crosscutting extension methods. FormatWith must not depend on the current culture,
 * SelectAsync must map one element at a time, and the two configuration readers must throw when a
 * key is missing or its value is empty.
 */
using System.Globalization;
using Brateria.Common.Crosscutting.Extensions;
using Microsoft.Extensions.Configuration;

namespace Brateria.Tests.Crosscutting;

public sealed class ExtensionsTests
{
    [Fact]
    public void FormatWith_fills_placeholders_independent_of_the_current_culture()
    {
        var previous = CultureInfo.CurrentCulture;
        // Under nl-NL the decimal separator is a comma, so 1.5 would print as "1,5" if the current
        // culture were used. The expected "1.5" proves FormatWith ignores the current culture.
        CultureInfo.CurrentCulture = new CultureInfo("nl-NL");
        try
        {
            var text = "/dossier/{0}/subset/{1}".FormatWith(1.5, 12000);

            Assert.Equal("/dossier/1.5/subset/12000", text);
        }
        finally
        {
            // The culture is restored in finally so that a failed assertion does not leave nl-NL
            // on the thread for the tests that run after it.
            CultureInfo.CurrentCulture = previous;
        }
    }

    [Fact]
    public async Task SelectAsync_maps_one_element_at_a_time_in_source_order()
    {
        // running counts the lambdas in flight and maxRunning records the peak. The peak stays at
        // 1 only if each element waits for the previous one to finish.
        var running = 0;
        var maxRunning = 0;

        var results = await new[] { 30, 10, 20 }.SelectAsync(async delay =>
        {
            maxRunning = Math.Max(maxRunning, Interlocked.Increment(ref running));
            await Task.Delay(delay);
            Interlocked.Decrement(ref running);
            return $"#{delay}";
        });

        // If run together, delays of 30, 10 and 20 ms would finish in the order 10, 20, 30. The
        // results keep source order.
        Assert.Equal(["#30", "#10", "#20"], results);
        Assert.Equal(1, maxRunning);
    }

    [Fact]
    public void GetRequiredString_throws_when_the_value_is_empty()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["FileStorageFilesRoot"] = "" })
            .Build();

        // An empty string counts as missing, and the exception message names the key so the
        // missing setting can be found.
        var exception = Assert.Throws<InvalidOperationException>(() => configuration.GetRequiredString("FileStorageFilesRoot"));
        Assert.Contains("FileStorageFilesRoot", exception.Message);
    }

    [Fact]
    public void GetRequiredConnectionString_reads_the_ConnectionStrings_section()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:DossierManager"] = "Host=127.0.0.1;Database=dossiers",
            })
            .Build();

        Assert.Equal("Host=127.0.0.1;Database=dossiers", configuration.GetRequiredConnectionString("DossierManager"));
        // "Other" has no entry under ConnectionStrings, so reading it throws instead of returning
        // null.
        Assert.Throws<InvalidOperationException>(() => configuration.GetRequiredConnectionString("Other"));
    }
}
