using System;
using System.IO;
using System.Linq;
using System.Security;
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
            string traceId = "GT/2027/" + Guid.NewGuid().ToString("N");
            var search = Service.PostXml(Service.SearchRequest("agent_asa", "pw_asa", 1, null, 2, "Search", null, traceId));
            string hotelId = search.SelectSingleNode("HotelSearchRS/HotelStays/HotelStay/BasicPropertyInfo/@HotelCode").Value;
            XmlNode room = SupplierChain.Rooms(Service.PostXml(Service.SearchRequest("agent_asa", "pw_asa", 1, null, 2, "Price", hotelId, traceId)))[0];
            XmlNode booking = Book(traceId, hotelId, room, null, "").SelectSingleNode("HotelBookRS");
            Assert.Equal("Success", booking["Status"].InnerText);

            // The room again, into that booking's file, under a trace id that priced nothing (as a
            // booking or a hold): refused, and the booking's file is left as it was.
            string fileBookingId = booking["FileBookingId"].InnerText;
            foreach (string hold in new[] { "", "IsHoldBooking=\"true\"" })
                Assert.Equal("Unable to Get FileBookingId From DB", Book(Guid.NewGuid().ToString(), hotelId, room, fileBookingId, hold).SelectSingleNode("HotelSearchRS/Error/Error/Error/@ShortText")?.Value);
            new SupplierChain("asa").Cancel(booking);
        }

        static XmlDocument Book(string traceId, string hotelId, XmlNode room, string fileBookingId, string attributes)
        {
            DateTime checkIn = DateTime.Now.Date.AddDays(30);
            return Service.PostXml("<HotelBookRQ TraceId=\"" + traceId + "\"" + (fileBookingId == null ? "" : " FileBookingId=\"" + fileBookingId + "\"") + "><Rooms><Room TotalAdult=\"2\" TotalChild=\"0\"><Adults>"
                + "<Adult Title=\"Mr\" FirstName=\"John\" LastName=\"Smith\" Age=\"40\" /><Adult Title=\"Mrs\" FirstName=\"Jane\" LastName=\"Smith\" Age=\"38\" /></Adults><Childs /></Room></Rooms>"
                + "<StayDateRange Start=\"" + checkIn.ToString("yyyy-MM-dd") + "\" End=\"" + checkIn.AddDays(2).ToString("yyyy-MM-dd") + "\" />"
                + "<GeneralInfo UserName=\"agent_asa\" Password=\"pw_asa\" RequestedCurrency=\"GBP\" ClientNationality=\"GB\" ClientCountry=\"GB\" />"
                + "<Accommodation HotelId=\"" + SecurityElement.Escape(hotelId) + "\" RoomTypeCode=\"" + SecurityElement.Escape(room.Attributes["RoomTypeCode"].Value)
                + "\" TotalPrice=\"" + room.Attributes["TotalPrice"].Value + "\" " + attributes + " /></HotelBookRQ>");
        }
    }
}
