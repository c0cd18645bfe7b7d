// Stand-in for the case-list host and the slice host, web servers that can't be had here: serves a
// folder over HTTP on 127.0.0.1 at a free port, 404 for a missing file. Tests and the example
// start it in-process and point the scripts' URL fields at it.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public class FileServer : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    readonly string folder;

    public FileServer(string folder)
    {
        this.folder = Path.GetFullPath(folder);
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(Serve);
    }

    /// <summary>The address of the folder, ending in "/".</summary>
    public string Url { get; }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            string path = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
            using (var response = context.Response)
            {
                if (path.StartsWith(folder) && File.Exists(path))
                {
                    byte[] data = File.ReadAllBytes(path);
                    response.ContentLength64 = data.Length;
                    await response.OutputStream.WriteAsync(data, 0, data.Length);
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
        }
    }

    public void Dispose()
    {
        listener.Stop();
        listener.Close();
    }
}
