using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Xunit;

namespace ComponentOwl.EmailSubmit.Tests
{
    /// <summary>
    /// Tests of the program's jobs; kept in one class, since they set
    /// process-wide settings (WebRequest.DefaultWebProxy, PATH).
    /// </summary>
    public class ProgramTests
    {
        [Fact]
        public void MainWithTwoArgumentsReturnsZero()
        {
            // Without the argument check, Main would read a third argument that isn't there
            Assert.Equal(0, Program.Main(new[] { "Ann", "ann@example.com" }));
        }

        [Fact]
        public async Task MainPostsTheFormToTheVendorsServer()
        {
            // A listener on this machine that answers 200, used as the proxy
            int port = FreePort();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://+:" + port + "/");
            listener.Start();
            // Runs beside Main, which sends the request on this thread.
            Task<string> received = Task.Run(async () =>
            {
                HttpListenerContext context = await listener.GetContextAsync();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();
                return (context.Request.HttpMethod + " " + context.Request.RawUrl + " " + body);
            });
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);

            Assert.Equal(0, Program.Main(new[] { "Ann", "ann@example.com", "y" }));
            // Fails after 10 seconds rather than waiting forever.
            Assert.True(await Task.WhenAny(received, Task.Delay(10000)) == received, "nothing was sent");
            // Through a proxy the request line holds the absolute address, so RawUrl is the full
            // vendor URL.
            Assert.Equal("POST http://x.vendor.example/activate/to-do-desklist "
                + "emailaddress=ann%40example.com&firstname=Ann&fullcourse=true", await received);
            listener.Stop();
        }

        [Fact]
        [SupportedOSPlatform("linux")]
        public async Task UnreachableServerOpensTheRegistrationPage()
        {
            // An xdg-open first on PATH that records the address it was asked to open
            string folder = Directory.CreateTempSubdirectory().FullName;
            string opened = Path.Combine(folder, "opened");
            string xdgOpen = Path.Combine(folder, "xdg-open");
            // Writing to .part and then renaming keeps the poll below from reading a half-written
            // file.
            File.WriteAllText(xdgOpen, "#!/bin/sh\necho \"$1\" > " + opened + ".part && mv " + opened + ".part " + opened + "\n");
            File.SetUnixFileMode(xdgOpen, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Nothing listens on this proxy port, so the POST fails and the fallback runs.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + FreePort());

            Assert.True(Program.SendEmailAdddressToComponentOwl("ann@example.com", "Ann Lee", false));
            // Up to 100 polls of 100 ms each, about 10 seconds.
            for (int i = 0; i < 100 && !File.Exists(opened); i++)
                await Task.Delay(100);
            Assert.Equal("http://www.vendor.example/activate/to-do-desklist?email=ann%40example.com&firstname=Ann+Lee&fullcourse=no\n",
                File.ReadAllText(opened));
        }

        /// <summary>
        /// A port on 127.0.0.1 where nothing listens.
        /// </summary>
        static int FreePort()
        {
            // Port 0 lets the system choose; the port is freed at Stop, so another process could
            // take it first.
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return (port);
        }
    }
}
