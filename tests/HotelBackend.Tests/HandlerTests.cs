using System.IO;
using System.Linq;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// Requests the handler answers without the suppliers or the database.
    /// </summary>
    public class HandlerTests
    {
        [Fact]
        public void BlankAndMalformedRequestsAnswerTheErrorResponse()
        {
            var blank = Service.PostXml("");
            Assert.Equal("Request is blank", blank.SelectSingleNode("HotelSearchRS/Error/Error/Error/@ShortText").InnerText);
            Assert.Equal("00000000-0000-0000-0000-000000000000", blank.SelectSingleNode("HotelSearchRS/Error/Error/Error/@RecordID").InnerText);

            var malformed = Service.PostXml("<HotelSearchRQ EchoToken=\"Search\">");
            Assert.NotEmpty(malformed.SelectSingleNode("HotelSearchRS/Error/Error/Error/@ShortText").InnerText);
            Assert.Matches("^[0-9a-f-]{36}$", malformed.SelectSingleNode("HotelSearchRS/Error/Error/Error/@RecordID").InnerText);
        }

        [Fact]
        public void DeleteMakesTheNextRequestAskTheBackOfficeForTheAgentsAgain()
        {
            // The back-office stand-in logs each GetDMCAgents call.
            string log = Path.Combine(Service.RunFolder, "myhubservice.log");
            string request = Service.SearchRequest("agent_all", "wrong", 1);
            Service.Post(request);
            int calls = File.ReadLines(log).Count(l => l == "GetDMCAgents");
            Service.Post(request);
            Assert.Equal(calls, File.ReadLines(log).Count(l => l == "GetDMCAgents"));

            Assert.Equal("File Deleted", Service.Post("<Delete><Type>agent</Type></Delete>"));
            Service.Post(request);
            Assert.Equal(calls + 1, File.ReadLines(log).Count(l => l == "GetDMCAgents"));
        }
    }
}
