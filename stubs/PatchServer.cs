// Stand-in for the game's patch server: serves a folder over HTTP on 127.0.0.1, on a free port, for the
// example and the tests. Its own content is in cdn/ beside this file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

public class PatchServer : IDisposable
{
    public static readonly string DefaultRoot = Path.Combine(AppContext.BaseDirectory, "cdn");

    readonly HttpListener m_Listener = new HttpListener();
    public readonly string Url;

    public PatchServer(string root)
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        m_Listener.Prefixes.Add(Url + "/");
        m_Listener.Start();
        Task.Run(() => Serve(root));
    }

    void Serve(string root)
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = m_Listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }
            string path = Path.Combine(root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
            byte[] body = File.Exists(path) ? File.ReadAllBytes(path) : null;
            context.Response.StatusCode = body != null ? 200 : 404;
            context.Response.ContentLength64 = body?.Length ?? 0;
            context.Response.OutputStream.Write(body ?? new byte[0]);
            Console.WriteLine("PatchServer: GET " + context.Request.Url.AbsolutePath + " " + context.Response.StatusCode);
            context.Response.Close();
        }
    }

    public void Dispose() => m_Listener.Close();
}
