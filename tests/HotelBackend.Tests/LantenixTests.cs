using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to Lantenix alone, answered by its stand-in (stubs/suppliers/lantenix.py).
    /// </summary>
    public class LantenixTests
    {
        /// <summary>
        /// Inventory nightly rate of each Dubai hotel; Lantenix quotes it times 1.02, the deluxe room 1.4 times that.
        /// </summary>
        static readonly (string Name, decimal Rate)[] Dubai = { ("Palm Shore Hotel", 120m), ("Creek View Inn", 60m), ("Desert Rose Suites", 90m) };

        /// <summary>
        /// Two nights for one room, marked up 10 % as the service does.
        /// </summary>
        static decimal Price(decimal rate, decimal factor)
        {
            decimal total = Math.Round(Math.Round(rate * factor * 1.02m, 2) * 2, 2);
            return Math.Round(total + total * 10 / 100, 2);
        }

        static string Search(string echoToken, string traceId, string hotelId)
        {
            return Service.SearchRequest("agent_drn", "pw_drn", 1, 30, 2, echoToken, hotelId, traceId)
                .Replace("PaxCode=\"ADT\"", "PaxCode=\"10\"").Replace("RequestedCurrency", "ClientNationality=\"GB\" ClientCountry=\"GB\" RequestedCurrency");
        }

        [Fact]
        public void DubaiIsSearchedPricedBookedAndCancelled()
        {
            string trace = Guid.NewGuid().ToString();
            DateTime start = DateTime.Now.Date.AddDays(30);

            XmlNodeList stays = Service.PostXml(Search("Search", trace, null)).SelectNodes("HotelSearchRS/HotelStays/HotelStay");
            Assert.Equal(Dubai.Select(h => h.Name + " " + Price(h.Rate, 1m).ToString("F2", CultureInfo.InvariantCulture)).OrderBy(s => s),
                stays.Cast<XmlNode>().Select(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value + " " + decimal.Parse(s.Attributes["TotalAmount"].Value, CultureInfo.InvariantCulture).ToString("F2", CultureInfo.InvariantCulture)).OrderBy(s => s));

            string hotelId = stays.Cast<XmlNode>().Single(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == "Creek View Inn").SelectSingleNode("BasicPropertyInfo/@HotelCode").Value;
            XmlNodeList rooms = Service.PostXml(Search("Price", trace, hotelId)).SelectNodes("HotelRoomRS/RoomTypes/RoomType");
            Assert.Equal(new[] { Price(60m, 1m), Price(60m, 1.4m) }, rooms.Cast<XmlNode>().Select(r => decimal.Parse(r.Attributes["TotalPrice"].Value, CultureInfo.InvariantCulture)).OrderBy(p => p));

            XmlNode room = rooms.Cast<XmlNode>().OrderBy(r => decimal.Parse(r.Attributes["TotalPrice"].Value, CultureInfo.InvariantCulture)).First();
            XmlDocument booked = Service.PostXml("<HotelBookRQ TraceId=\"" + trace + "\"><Rooms><Room TotalAdult=\"2\" TotalChild=\"0\"><Adults>"
                + "<Adult Title=\"Mr\" FirstName=\"John\" LastName=\"Smith\" Age=\"40\" /><Adult Title=\"Mrs\" FirstName=\"Jane\" LastName=\"Smith\" Age=\"38\" /></Adults><Childs /></Room></Rooms>"
                + "<GeneralInfo UserName=\"agent_drn\" Password=\"pw_drn\" RequestedCurrency=\"GBP\" ClientNationality=\"GB\" ClientCountry=\"GB\" />"
                + "<Accommodation HotelId=\"" + hotelId + "\" RoomTypeCode=\"" + room.Attributes["RoomTypeCode"].Value + "\" TotalPrice=\"" + room.Attributes["TotalPrice"].Value + "\" />"
                + "<StayDateRange Start=\"" + start.ToString("yyyy-MM-dd") + "\" End=\"" + start.AddDays(2).ToString("yyyy-MM-dd") + "\" /></HotelBookRQ>");
            Assert.Equal("Success", booked.SelectSingleNode("HotelBookRS/Status").InnerText);
            Assert.Matches("^DRN-[0-9]{6}$", booked.SelectSingleNode("HotelBookRS/SupplierRef").InnerText);
            string fileBookingId = booked.SelectSingleNode("HotelBookRS/FileBookingId").InnerText;
            Assert.NotEmpty(fileBookingId);

            XmlDocument cancelled = Service.PostXml("<HotelCancelRQRS TraceId=\"" + trace + "\"><GeneralInfo UserName=\"agent_drn\" Password=\"pw_drn\" RequestedCurrency=\"GBP\" />"
                + "<FileBookingId>" + fileBookingId + "</FileBookingId></HotelCancelRQRS>");
            Assert.Equal("Success", cancelled.SelectSingleNode("HotelCancelRQRS/CancelStatus").InnerText);
        }
    }
}
