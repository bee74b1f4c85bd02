using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Jalrobex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PerseusFirmwareTool.Tests
{
    /// <summary>NewVersionChecker against an update server inside the test, at the address App.config names.</summary>
    public class NewVersionCheckerTests
    {
        // Answers one HTTP request with the given body and hands back the request line.
        internal static Task<string> ServeOnce(string body)
        {
            // Started before the task, so the port already listens when the caller's request goes
            // out; only one ServeOnce can hold the address at a time.
            var listener = new TcpListener(IPAddress.Parse("127.0.0.7"), 18431);
            listener.Start();
            return Task.Run(() =>
            {
                try
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        string requestLine = reader.ReadLine();
                        // Reads past the request headers up to the blank line that ends them.
                        while (reader.ReadLine() != string.Empty) { }
                        byte[] content = Encoding.ASCII.GetBytes(body);
                        // Content-Length and Connection: close let the client know where the body
                        // ends.
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(content, 0, content.Length);
                        return requestLine;
                    }
                }
                finally
                {
                    // Stopping after one request frees the address for the next ServeOnce.
                    listener.Stop();
                }
            });
        }

        [Fact]
        public async Task GivesTheNewestVersionAndTheHexFileAddress()
        {
            var served = ServeOnce("version=3.3.0\nfile=Perseus V3.3.0.hex\n");

            // outStr doubles as the assertion's message, so a failure shows the reason given.
            Assert.True(new NewVersionChecker().GetLatestVersionInfo("PerseusFirmware", out Version ver, out string outStr), outStr);
            Assert.Equal(new Version(3, 3, 0), ver);
            // The file value is joined to the server's base address as it stands, space included.
            Assert.Equal("http://127.0.0.7:18431/Perseus V3.3.0.hex", outStr);
            // The record's name becomes the request path with ".txt" added.
            Assert.StartsWith("GET /PerseusFirmware.txt ", await served);
        }

        [Fact]
        public async Task ARecordWithoutAFileIsRefused()
        {
            var served = ServeOnce("version=3.3.0\n");

            Assert.False(new NewVersionChecker().GetLatestVersionInfo("PerseusFirmware", out Version ver, out string outStr));
            Assert.Contains("no version or no file", outStr);
            await served;
        }

        [Fact]
        public void AnUnreachableServerGivesWhatWentWrong()
        {
            // Nothing listens here, so the lookup fails, ver is null and outStr is not empty.
            Assert.False(new NewVersionChecker().GetLatestVersionInfo("PerseusFirmware", out Version ver, out string outStr));
            Assert.Null(ver);
            Assert.False(string.IsNullOrEmpty(outStr));
        }
    }
}
