// Stand-in for the network path to a vault host name: an HTTP CONNECT proxy on loopback that tunnels to
// 127.0.0.1 for names under localhost (the vault's own name among them), which the machine's resolver does not
// know. The calling process reaches it through its HTTPS_PROXY setting; TLS runs end to end through the tunnel.
// Not the vendor's code.

using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Brateria.Stubs.KeyVaultServer;

public sealed class LoopbackConnectProxy(IPEndPoint endpoint, ILogger<LoopbackConnectProxy> logger) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        var listener = new TcpListener(endpoint);
        listener.Start();
        logger.LogInformation("CONNECT proxy listening on http://{Endpoint}", listener.LocalEndpoint);
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                var client = await listener.AcceptTcpClientAsync(stoppingToken);
                _ = Task.Run(() => TunnelAsync(client, stoppingToken), stoppingToken);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            listener.Stop();
        }
    }

    private async Task TunnelAsync(TcpClient client, CancellationToken stoppingToken)
    {
        using (client)
        {
            var stream = client.GetStream();
            var head = await ReadHeadAsync(stream, stoppingToken);
            var requestLine = head?.Split("\r\n", 2)[0].Split(' ');
            if (requestLine is not { Length: 3 } || !string.Equals(requestLine[0], "CONNECT", StringComparison.OrdinalIgnoreCase)
                || !TryParseAuthority(requestLine[1], out var host, out var port))
            {
                await ReplyAsync(stream, "400 Bad Request", stoppingToken);
                return;
            }

            if (!IsLoopbackName(host))
            {
                logger.LogWarning("CONNECT to {Host}:{Port} refused: not a loopback name", host, port);
                await ReplyAsync(stream, "502 Bad Gateway", stoppingToken);
                return;
            }

            using var upstream = new TcpClient();
            try
            {
                await upstream.ConnectAsync(IPAddress.Loopback, port, stoppingToken);
            }
            catch (SocketException)
            {
                await ReplyAsync(stream, "502 Bad Gateway", stoppingToken);
                return;
            }

            await ReplyAsync(stream, "200 Connection Established", stoppingToken);
            var upstreamStream = upstream.GetStream();
            using var tunnel = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
            var toServer = stream.CopyToAsync(upstreamStream, tunnel.Token);
            var toClient = upstreamStream.CopyToAsync(stream, tunnel.Token);
            await Task.WhenAny(toServer, toClient);
            tunnel.Cancel();
        }
    }

    private static bool IsLoopbackName(string host) =>
        string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
        || host.EndsWith(".localhost", StringComparison.OrdinalIgnoreCase)
        || (IPAddress.TryParse(host, out var address) && IPAddress.IsLoopback(address));

    private static bool TryParseAuthority(string authority, out string host, out int port)
    {
        var colon = authority.LastIndexOf(':');
        host = colon > 0 ? authority[..colon].Trim('[', ']') : string.Empty;
        return int.TryParse(colon > 0 ? authority[(colon + 1)..] : null, out port) && port is > 0 and < 65536 && host.Length > 0;
    }

    // The request head up to its blank line, read a byte at a time so nothing of the tunnelled stream is taken.
    private static async Task<string?> ReadHeadAsync(NetworkStream stream, CancellationToken cancellationToken)
    {
        var head = new StringBuilder();
        var buffer = new byte[1];
        while (head.Length < 8192)
        {
            if (await stream.ReadAsync(buffer, cancellationToken) == 0)
            {
                return null;
            }

            head.Append((char)buffer[0]);
            if (head.Length >= 4 && head.ToString(head.Length - 4, 4) == "\r\n\r\n")
            {
                return head.ToString();
            }
        }

        return null;
    }

    private static Task ReplyAsync(NetworkStream stream, string status, CancellationToken cancellationToken) =>
        stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 {status}\r\n\r\n"), cancellationToken).AsTask();
}
