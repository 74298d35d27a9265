using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace Brateria.Tests.Dossiers.Persistence;

/// <summary>
/// A PostgreSQL server of its own for the Dossiers persistence tests: a fresh cluster in a temporary
/// folder, listening on a free loopback port, with the shipped Dossiers schema applied to one
/// database. It uses the server programs of the machine's PostgreSQL package and is stopped and
/// removed again on dispose. The cluster runs as the package's "postgres" user when the tests run
/// as root, since the server refuses to run as root.
/// </summary>
public sealed class PostgresServer : IAsyncLifetime
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "dossiers-pg-" + Guid.NewGuid().ToString("N"));
    private string _binFolder = "";
    private int _port;

    public string ConnectionString => $"Host=127.0.0.1;Port={_port};Database=dossiers;Username=postgres;Pooling=false";

    public async Task InitializeAsync()
    {
        _binFolder = Directory.Exists("/usr/lib/postgresql")
            ? Directory.GetDirectories("/usr/lib/postgresql")
                .Select(version => Path.Combine(version, "bin"))
                .Where(bin => File.Exists(Path.Combine(bin, "initdb")))
                .OrderByDescending(bin => bin)
                .FirstOrDefault() ?? ""
            : "";
        if (_binFolder.Length == 0)
        {
            throw new InvalidOperationException("PostgreSQL's server programs (Debian's postgresql package) are not installed.");
        }

        _port = FreePort();
        Directory.CreateDirectory(_folder);
        if (Environment.UserName == "root")
        {
            await Run("chown", $"postgres \"{_folder}\"", asPostgres: false);
        }

        var data = Path.Combine(_folder, "data");
        await Run(Path.Combine(_binFolder, "initdb"), $"-D \"{data}\" -A trust -U postgres");
        await Run(Path.Combine(_binFolder, "pg_ctl"),
            $"-D \"{data}\" -w -l \"{Path.Combine(_folder, "log")}\" -o \"-p {_port} -k {_folder} -c listen_addresses=127.0.0.1\" start");

        await using (var admin = new NpgsqlConnection($"Host=127.0.0.1;Port={_port};Database=postgres;Username=postgres;Pooling=false"))
        {
            await admin.OpenAsync();
            await using var create = new NpgsqlCommand("CREATE DATABASE dossiers", admin);
            await create.ExecuteNonQueryAsync();
        }

        await using var connection = new NpgsqlConnection(ConnectionString);
        await connection.OpenAsync();
        await using var schema = new NpgsqlCommand(await File.ReadAllTextAsync(SchemaScriptPath()), connection);
        await schema.ExecuteNonQueryAsync();
    }

    public async Task DisposeAsync()
    {
        try
        {
            await Run(Path.Combine(_binFolder, "pg_ctl"), $"-D \"{Path.Combine(_folder, "data")}\" -m immediate stop");
        }
        finally
        {
            Directory.Delete(_folder, recursive: true);
        }
    }

    /// <summary>
    /// The schema script as it ships, found by walking up from the test output to the repository.
    /// </summary>
    public static string SchemaScriptPath()
    {
        for (var folder = new DirectoryInfo(AppContext.BaseDirectory); folder != null; folder = folder.Parent)
        {
            var script = Path.Combine(folder.FullName, "015_BrateriaDossiers", "schema", "Dossiers.sql");
            if (File.Exists(script))
            {
                return script;
            }
        }

        throw new FileNotFoundException("015_BrateriaDossiers/schema/Dossiers.sql not found above the test output.");
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static async Task Run(string program, string arguments, bool asPostgres = true)
    {
        var runAsPostgres = asPostgres && Environment.UserName == "root";
        var start = new ProcessStartInfo(runAsPostgres ? "runuser" : program, runAsPostgres ? $"-u postgres -- {program} {arguments}" : arguments)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException($"{program} {arguments} failed ({process.ExitCode}): {await output}{await error}");
        }
    }
}
