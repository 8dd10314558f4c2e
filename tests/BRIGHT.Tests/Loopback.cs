/*
 * Binding a TcpListener to port 0 finds a free loopback port, which is released and then given to
 * an HttpListener. That listener answers the first request with the body. It returns the base URL
 * and a task that ends once that response is closed and the listener is disposed.
 */
using System.Net;
using System.Net.Sockets;

namespace BRIGHT.Tests;

/// <summary>
/// Serves one response on a free port of 127.0.0.1.
/// </summary>
internal static class Loopback
{
    public static (string BaseUrl, Task Served) ServeOnce(byte[] body)
    {
        var tcp = new TcpListener(IPAddress.Loopback, 0);
        tcp.Start();
        int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
        tcp.Stop();

        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var served = Task.Run(async () =>
        {
            using (listener)
            {
                var context = await listener.GetContextAsync();
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
        return ($"http://127.0.0.1:{port}/", served);
    }
}
