/*
 * Runs CallApi against a one-shot local HttpListener and against a port where nothing listens.
 * FreePort binds port 0 so the OS picks an unused loopback port, reads the port number, then
 * releases it. The first test then listens there, and the second test leaves it closed.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using VelraNex.Helper;
using Xunit;

namespace VelraNex.Tests
{
    public class CallApiTests
    {
        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task PostsFormFieldsAndRaisesResultBeforeReturning()
        {
            int port = FreePort();
            using HttpListener server = new HttpListener();
            server.Prefixes.Add($"http://127.0.0.1:{port}/");
            server.Start();
            string form = null;
            // Serves exactly one request on a worker thread and records the method and raw body.
            // The server must run there because DoCallPostAsync blocks the test thread until the
            // reply arrives.
            Task serve = Task.Run(() =>
            {
                HttpListenerContext context = server.GetContext();
                form = context.Request.HttpMethod + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
                byte[] body = System.Text.Encoding.UTF8.GetBytes("{\"Code\":200}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });

            CallApi api = new CallApi($"http://127.0.0.1:{port}/getGameFileData",
                new Dictionary<string, string> { { "ServiceID", "810" }, { "Version", "1.0.0" } });
            string seen = null;
            api.ResultEvent += () => { seen = api._resultString; };
            api.DoCallPostAsync();

            // This is checked before awaiting the server, which proves the handler already ran
            // inside DoCallPostAsync.
            Assert.Equal("{\"Code\":200}", seen);
            await serve;
            // The fields appear in the order the dictionary enumerates them, joined with & in form
            // encoding.
            Assert.Equal("POST ServiceID=810&Version=1.0.0", form);
        }

        [Fact]
        public void RefusedConnectionGivesMinusOneAndStillRaisesResult()
        {
            // Nothing listens on the released port, so the connection is refused and CallApi's
            // catch block stores -1.
            CallApi api = new CallApi($"http://127.0.0.1:{FreePort()}/getLauncherInfo",
                new Dictionary<string, string> { { "ServiceID", "810" } });
            bool raised = false;
            api.ResultEvent += () => { raised = true; };
            api.DoCallPostAsync();

            Assert.True(raised);
            Assert.Equal("-1", api._resultString);
        }
    }
}
