// Stand-in for xsp4, the Mono ASP.NET test server (Debian mono-xsp4). Debian's xsp4 4.2 cannot
// start on Mono 6.8 (it uses TLS types that Mono.Security no longer has), so this plain host serves
// a Web Forms application the same way for trying it: the options --address, --port and --root,
// Default.aspx for a folder, each request handed to ASP.NET (HttpRuntime) in the application's
// own domain. No HTTPS, no other options.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web.Hosting;

namespace Xsp4
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string address = "0.0.0.0";
            string port = "9000";
            string root = ".";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--address": address = args[i + 1]; break;
                    case "--port": port = args[i + 1]; break;
                    case "--root": root = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 1;
                }
            }
            root = Path.GetFullPath(root);

            // ApplicationHost finds the host type in the application's bin folder.
            string hostAssembly = typeof(RequestHost).Assembly.Location;
            string binCopy = Path.Combine(Path.Combine(root, "bin"), Path.GetFileName(hostAssembly));
            Directory.CreateDirectory(Path.GetDirectoryName(binCopy));
            File.Copy(hostAssembly, binCopy, true);
            RequestHost host = (RequestHost)ApplicationHost.CreateApplicationHost(typeof(RequestHost), "/", root);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://{0}:{1}/", address == "0.0.0.0" ? "*" : address, port));
            listener.Start();
            Console.WriteLine("Listening on address: " + address);
            Console.WriteLine("Root directory: " + root);
            Console.WriteLine("Listening on port: " + port);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Serve(host, root, context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
                finally
                {
                    context.Response.Close();
                }
            }
        }

        private static void Serve(RequestHost host, string root, HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            if (path.EndsWith("/") && File.Exists(Path.Combine(root + path.Replace('/', Path.DirectorySeparatorChar), "Default.aspx")))
            {
                path += "Default.aspx";
            }
            List<string> headers = new List<string>();
            foreach (string name in request.Headers.AllKeys)
            {
                headers.Add(name);
                headers.Add(request.Headers[name]);
            }
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            string query = request.Url.Query.TrimStart('?');

            Response response = host.Process(request.HttpMethod, path.TrimStart('/'), query, headers.ToArray(), body.ToArray());
            context.Response.StatusCode = response.Status;
            for (int i = 0; i + 1 < response.Headers.Count; i += 2)
            {
                if (string.Equals(response.Headers[i], "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
                context.Response.AddHeader(response.Headers[i], response.Headers[i + 1]);
            }
            context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.Url.PathAndQuery, response.Status);
        }
    }

    /// <summary>What ASP.NET answered to one request, handed back to the listening domain.</summary>
    [Serializable]
    public class Response
    {
        public int Status = 200;
        public List<string> Headers = new List<string>();
        public byte[] Body;
    }
}
