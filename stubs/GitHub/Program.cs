// Stand-in for GitHub's tags API and zipball downloads, which cannot be reached here: a small HTTP server on 127.0.0.1.
// Usage: GitHub <port> <releases folder>; the folder holds one subfolder per version (named like 1.2.0) with the module's files.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace GitHub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Stand-in GitHub API on http://127.0.0.1:" + args[0] + "/ over " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(int port, string releases)     // Listens at once, then answers on a background thread
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    Answer(context.Request, context.Response, releases);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        private static void Answer(HttpListenerRequest request, HttpListenerResponse response, string releases)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');     // repos/{owner}/{repo}/tags or repos/{owner}/{repo}/zipball/refs/tags/{version}
            byte[] body;
            if (request.UserAgent == null)
            {
                response.StatusCode = 403;                      // As the real API does
                return;
            }
            if (path.Length == 4 && path[0] == "repos" && path[3] == "tags")
            {
                string zipballs = request.Url.GetLeftPart(UriPartial.Authority) + "/repos/" + path[1] + "/" + path[2] + "/zipball/refs/tags/";
                body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(Directory.GetDirectories(releases).Select((string release) =>
                    new { name = Path.GetFileName(release), zipball_url = zipballs + Path.GetFileName(release) })));
                response.ContentType = "application/json";
            }
            else if (path.Length == 7 && path[0] == "repos" && path[3] == "zipball" && Directory.Exists(Path.Combine(releases, path[6])))
            {
                MemoryStream zip = new MemoryStream();
                ZipFile.CreateFromDirectory(Path.Combine(releases, path[6]), zip, CompressionLevel.Fastest, true);     // Under one top folder
                body = zip.ToArray();
                response.ContentType = "application/zip";
            }
            else
            {
                response.StatusCode = 404;
                return;
            }
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
