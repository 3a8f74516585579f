using System;
using System.IO;
using System.Linq;
using System.Xml;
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
            Assert.NotEqual(Guid.Empty, Guid.Parse(blank.SelectSingleNode("HotelSearchRS/Error/Error/Error/@RecordID").InnerText));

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

        [Fact]
        public void ATraceIdWithSlashesBooksAndABookingWithoutPricedRoomsIsRefused()
        {
            // An agency's own reference as the trace id of the whole chain.
            SupplierChain chain = new SupplierChain("asa", traceId: "GT/2027/" + Guid.NewGuid().ToString("N"));
            XmlNode room = chain.AssertSearchAndPrice("Palm Shore Hotel");
            XmlNode booking = chain.Book(room);

            // The room again, into that booking's file, under a trace id that priced nothing (as a
            // booking or a hold): refused, and the booking's file is left as it was.
            foreach (string hold in new[] { "", "IsHoldBooking=\"true\"" })
            {
                XmlDocument refused = Service.PostXml("<HotelBookRQ TraceId=\"" + Guid.NewGuid() + "\" FileBookingId=\"" + booking["FileBookingId"].InnerText + "\">" + chain.Stay(room, hold) + "</HotelBookRQ>");
                Assert.Equal("Unable to Get FileBookingId From DB", refused.SelectSingleNode("HotelSearchRS/Error/Error/Error/@ShortText")?.Value);
            }
            chain.Cancel(booking);
        }
    }
}
