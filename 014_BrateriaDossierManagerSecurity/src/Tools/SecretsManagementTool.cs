/*
 * Command-line front end over the SecretConfigurationManager taken from the host's services. The
 * first argument picks set, get, list or keyvault, matched case-insensitively, and the remaining
 * arguments are passed on as key and value. Each command writes to the supplied writer, masks
 * secret values, and returns 0 on success or 1 after printing usage. Key Vault commands block on
 * the manager's asynchronous calls.
 */
using System;
using System.IO;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Brateria.DossierManager.Security.Tools;

public sealed class SecretsManagementTool
{
    private readonly SecretConfigurationManager _manager;
    private readonly TextWriter _output;

    public SecretsManagementTool(IHost host, TextWriter output)
    {
        ArgumentNullException.ThrowIfNull(host);
        ArgumentNullException.ThrowIfNull(output);

        _manager = host.Services.GetRequiredService<SecretConfigurationManager>();
        _output = output;
    }

    public Int32 Run(String[] args)
    {
        ArgumentNullException.ThrowIfNull(args);

        if (args.Length == 0)
        {
            PrintHelp();
            return 1;
        }

        String command = args[0];

        if (Matches(command, "set"))
        {
            // Any arguments after the value are ignored.
            return RunSet(args);
        }

        if (Matches(command, "get"))
        {
            return RunGet(args);
        }

        if (Matches(command, "list"))
        {
            return RunList();
        }

        if (Matches(command, "keyvault"))
        {
            return RunKeyVault(args);
        }

        PrintHelp();
        return 1;
    }

    private Int32 RunSet(String[] args)
    {
        if (args.Length < 3)
        {
            _output.WriteLine("Usage: secrets set <key> <value>");
            return 1;
        }

        // Writes to the secret store, while get reads through the current mode, so once a mode is
        // set, get may not return the value stored here.
        _manager.StoreSecret(args[1], args[2]);
        _output.WriteLine($"Stored '{args[1]}' = {Mask(args[2])}");
        return 0;
    }

    private Int32 RunGet(String[] args)
    {
        if (args.Length < 2)
        {
            _output.WriteLine("Usage: secrets get <key>");
            return 1;
        }

        // The empty default makes a missing key print "(empty)" instead of throwing.
        String value = _manager.GetSecret(args[1], String.Empty);
        _output.WriteLine($"{args[1]} = {Mask(value)}");
        return 0;
    }

    private Int32 RunList()
    {
        foreach (String name in _manager.ListSecrets())
        {
            _output.WriteLine(name);
        }

        return 0;
    }

    private Int32 RunKeyVault(String[] args)
    {
        if (args.Length < 2)
        {
            _output.WriteLine("Usage: secrets keyvault <get|set|list> [key] [value]");
            return 1;
        }

        String operation = args[1];

        if (Matches(operation, "list"))
        {
            // GetResult rethrows the original exception, so failures such as an unconfigured vault
            // reach the caller unwrapped.
            foreach (String name in _manager.ListVaultSecretsAsync().GetAwaiter().GetResult())
            {
                _output.WriteLine(name);
            }

            return 0;
        }

        if (Matches(operation, "get") && args.Length >= 3)
        {
            // A missing vault secret comes back null and prints as "(empty)".
            String? value = _manager.GetVaultSecretAsync(args[2]).GetAwaiter().GetResult();
            _output.WriteLine($"{args[2]} = {Mask(value)}");
            return 0;
        }

        if (Matches(operation, "set") && args.Length >= 4)
        {
            _manager.StoreVaultSecretAsync(args[2], args[3]).GetAwaiter().GetResult();
            _output.WriteLine($"Stored '{args[2]}' = {Mask(args[3])} in Key Vault");
            return 0;
        }

        // Reached by an unknown operation, or by get or set with too few arguments.
        _output.WriteLine("Usage: secrets keyvault <get|set|list> [key] [value]");
        return 1;
    }

    private void PrintHelp()
    {
        _output.WriteLine("Usage: secrets <command>");
        _output.WriteLine("  set <key> <value>                 Store a secret in the OS credential store");
        _output.WriteLine("  get <key>                         Read a secret (masked)");
        _output.WriteLine("  list                              List stored secret keys");
        _output.WriteLine("  keyvault <get|set|list> [args]    Manage secrets in Azure Key Vault");
    }

    private static Boolean Matches(String candidate, String command) =>
        String.Equals(candidate, command, StringComparison.OrdinalIgnoreCase);

    private static String Mask(String? value)
    {
        if (String.IsNullOrEmpty(value))
        {
            return "(empty)";
        }

        // Example: "secret99" prints "se****99"; a value of four characters or fewer prints only
        // "****".
        if (value.Length > 4)
        {
            return value[..2] + "****" + value[^2..];
        }

        return "****";
    }
}
