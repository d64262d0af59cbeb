using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Xunit;

namespace MelleTor.Tests
{
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temp path, and
        /// Dispose removes it afterwards.
        /// </summary>
        private readonly string localFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public void Dispose()
        {
            File.Delete(localFile);
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused loopback port. The port is released before
        /// it is returned, so nothing listens on it until the caller binds it.
        /// </summary>
        private static int GetFreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task DownloadFile_SavesWhatTheServerSends()
        {
            byte[] body = System.Text.Encoding.UTF8.GetBytes("\"Installer_BasePath\" : \"http://127.0.0.1/\"");
            string prefix = "http://127.0.0.1:" + GetFreePort() + "/";
            using HttpListener server = new HttpListener();
            server.Prefixes.Add(prefix);
            server.Start();
            Task serve = Task.Run(async () =>
            {
                HttpListenerContext context = await server.GetContextAsync();
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            });

            // DownloadFile returns true on failure, so false means the download succeeded.
            bool failed = await Task.Run(() => Utilities.DownloadFile(prefix + "urls.txt", localFile, true));
            await serve;

            Assert.False(failed);
            Assert.Equal(body, File.ReadAllBytes(localFile));
        }

        [Fact]
        public void DownloadFile_ReportsAnErrorForAnAddressThatDoesNotAnswer()
        {
            // Nothing listens on the freed port, so the connection is refused. The call must
            // report failure and leave no file behind.
            Assert.True(Utilities.DownloadFile("http://127.0.0.1:" + GetFreePort() + "/urls.txt", localFile));
            Assert.False(File.Exists(localFile));
        }

        [Fact]
        public void GetFileChecksum_IsTheLowerCaseHexMd5()
        {
            byte[] content = System.Text.Encoding.UTF8.GetBytes("installsetup");
            File.WriteAllBytes(localFile, content);

            Assert.Equal(Convert.ToHexStringLower(MD5.HashData(content)), Utilities.GetFileChecksum(localFile));
        }
    }
}
