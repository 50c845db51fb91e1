using System.Net;
using System.Net.Sockets;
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
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var service = new DocumentService($"http://127.0.0.1:{port}/");
            var result = await service.GetDocumentLines(new GetDocumentLinesRequestModel { BusinessGroup_Id = "1", User_Id = "1" });

            Assert.Equal(-1, result.Code);
            Assert.Contains("refused", result.Message);
        }
    }
}
