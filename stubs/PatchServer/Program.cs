// Stand-in for the game's patch server that MainWindow asks (App.config "patch"). Every answer
// is computed from the data folder beside this file: data/launcher/<N>/ holds the launcher's
// files of version N, data/game/<v>/ the game's files of version v, sent as <v>.zip.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Web;

namespace PatchServer
{
    class Program
    {
        static string _address;
        static string _dataPath;

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            _address = "http://localhost:" + port;
            _dataPath = Path.Combine(SourceFolder(), "data");

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(_address + "/");
            listener.Start();
            Console.WriteLine("Patch server on " + _address + ", data in " + _dataPath);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Answer(context);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static string SourceFolder([CallerFilePath] string path = "")
        {
            return Path.GetDirectoryName(path);
        }

        static void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            Console.WriteLine(request.HttpMethod + " " + path);

            if (request.HttpMethod == "POST")
            {
                object answer = null;
                if (path == "/getLauncherInfo")
                    answer = LauncherInfo();
                else if (path == "/getGameVersion")
                    answer = new { Code = 200, ReleaseGameVersion = LatestGameVersion() };
                else if (path == "/getGameFileData")
                    answer = GameFileData(HttpUtility.ParseQueryString(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd())["Version"]);

                if (answer == null)
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                Send(context, Encoding.UTF8.GetBytes(JsonSerializer.Serialize(answer)), "application/json");
                return;
            }

            if (request.HttpMethod == "GET")
            {
                if (path.StartsWith("/game/") && path.EndsWith(".zip"))
                {
                    string folder = GameFolder(path.Substring("/game/".Length, path.Length - "/game/".Length - ".zip".Length));
                    if (folder != null)
                    {
                        Send(context, ZipFolder(folder), "application/zip");
                        return;
                    }
                }

                string file = Path.GetFullPath(Path.Combine(_dataPath, WebUtility.UrlDecode(path).TrimStart('/')));
                if (file.StartsWith(_dataPath + Path.DirectorySeparatorChar) && File.Exists(file))
                {
                    Send(context, File.ReadAllBytes(file), "application/octet-stream");
                    return;
                }
            }

            context.Response.StatusCode = 404;
        }

        static object LauncherInfo()
        {
            DirectoryInfo latest = new DirectoryInfo(Path.Combine(_dataPath, "launcher")).GetDirectories()
                .Where(dir => int.TryParse(dir.Name, out _))
                .OrderBy(dir => int.Parse(dir.Name))
                .Last();
            FileInfo[] files = latest.GetFiles();

            return new
            {
                Code = 200,
                LauncherVersion = int.Parse(latest.Name),
                URL = _address + "/launcher",
                FileSize = MiB(files.Sum(file => file.Length)),
                FileData = files.Select(file => file.Name).ToArray()
            };
        }

        static string LatestGameVersion()
        {
            return new DirectoryInfo(Path.Combine(_dataPath, "game")).GetDirectories()
                .Select(dir => dir.Name)
                .OrderBy(name => name, StringComparer.Ordinal)
                .Last();
        }

        static object GameFileData(string version)
        {
            string folder = GameFolder(version);
            if (folder == null)
                return new { Code = 404 };

            long size = new DirectoryInfo(folder).GetFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
            return new
            {
                Code = 200,
                FileSize = MiB(size),
                FileData = new[] { _address + "/game/" + version + ".zip" }
            };
        }

        // null when data/game has no folder of that name
        static string GameFolder(string version)
        {
            DirectoryInfo game = new DirectoryInfo(Path.Combine(_dataPath, "game"));
            return game.GetDirectories().Where(dir => dir.Name == version).Select(dir => dir.FullName).FirstOrDefault();
        }

        static byte[] ZipFolder(string folder)
        {
            MemoryStream zip = new MemoryStream();
            ZipFile.CreateFromDirectory(folder, zip);
            return zip.ToArray();
        }

        // 런처가 여유 MiB와 비교하는 크기, 올림
        static string MiB(long bytes)
        {
            return ((bytes + 1024 * 1024 - 1) / (1024 * 1024)).ToString();
        }

        static void Send(HttpListenerContext context, byte[] body, string contentType)
        {
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
