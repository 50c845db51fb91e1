using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SelveVik.Services.Models.Documents.RequestModels;
using SelveVik.Services.Services;
using Xunit;

namespace SelveVik.Tests
{
    public class RestClientTests
    {
        [Fact]
        public async Task UnreachableServerGivesCodeMinusOneWithTheTransportMessage()
        {
            // Port 0 lets the system pick a free port. Stopping the listener again leaves nothing
            // listening there, so the connection is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var service = new DocumentService($"http://127.0.0.1:{port}/");
            var result = await service.GetDocumentLines(new GetDocumentLinesRequestModel { BusinessGroup_Id = "1", User_Id = "1" });

            // A transport failure comes back as Code -1 carrying the exception message; no
            // exception is thrown.
            Assert.Equal(-1, result.Code);
            Assert.Contains("refused", result.Message);
        }

        [Fact]
        public async Task ServerAnsweringNonJsonGivesCodeMinusOneWithTheParserMessage()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var answer = Task.Run(async () =>
            {
                using var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                // The request is read before answering, so the reply is not written over unread
                // data.
                _ = await stream.ReadAsync(new byte[4096]);
                // A 200 with an HTML body passes the status check and then fails at the first "<"
                // of the JSON parse.
                var body = "<html>maintenance</html>";
                await stream.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}"));
            });

            var result = await new SettingsService($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/").TestApiConnection();
            // The server task is awaited so that a failure on its side fails the test.
            await answer;
            listener.Stop();

            Assert.Equal(-1, result.Code);
            Assert.Contains("Unexpected character encountered while parsing value: <", result.Message);
        }
    }
}
