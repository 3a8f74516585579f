using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to Olympia alone, answered by its stand-in (stubs/suppliers/olympia.py).
    /// </summary>
    public class OlympiaTests
    {
        /// <summary>
        /// Inventory nightly rate of each London hotel; Olympia quotes it times 1.1, the deluxe room 1.4 times that.
        /// </summary>
        static readonly (string Name, decimal Rate)[] London = { ("Thames Bridge Hotel", 150m), ("Camden Lodge", 80m) };

        /// <summary>
        /// Two nights for one room, marked up 10 % as the service does.
        /// </summary>
        static decimal Price(decimal rate, decimal factor)
        {
            decimal total = Math.Round(Math.Round(rate * factor * 1.1m, 2) * 2, 2);
            return Math.Round(total + total * 10 / 100, 2);
        }

        static string Search(string echoToken, string traceId, string hotelId, int daysAhead = 30)
        {
            return Service.SearchRequest("agent_olm", "pw_olm", 2, daysAhead, 2, echoToken, hotelId, traceId)
                .Replace("PaxCode=\"ADT\"", "PaxCode=\"10\"").Replace("RequestedCurrency", "ClientNationality=\"GB\" ClientCountry=\"GB\" RequestedCurrency");
        }

        [Fact]
        public void LondonIsSearchedPricedRateCheckedBookedAndCancelled()
        {
            string trace = Guid.NewGuid().ToString();
            DateTime start = DateTime.Now.Date.AddDays(30);

            XmlNodeList stays = Service.PostXml(Search("Search", trace, null)).SelectNodes("HotelSearchRS/HotelStays/HotelStay");
            Assert.Equal(London.Select(h => h.Name + " " + Price(h.Rate, 1m).ToString("F2", CultureInfo.InvariantCulture)).OrderBy(s => s),
                stays.Cast<XmlNode>().Select(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value + " " + decimal.Parse(s.Attributes["TotalAmount"].Value, CultureInfo.InvariantCulture).ToString("F2", CultureInfo.InvariantCulture)).OrderBy(s => s));

            string hotelId = stays.Cast<XmlNode>().Single(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == "Thames Bridge Hotel").SelectSingleNode("BasicPropertyInfo/@HotelCode").Value;
            XmlNodeList rooms = Service.PostXml(Search("Price", trace, hotelId)).SelectNodes("HotelRoomRS/RoomTypes/RoomType");
            Assert.Equal(new[] { Price(150m, 1m), Price(150m, 1.4m) }, rooms.Cast<XmlNode>().Select(r => decimal.Parse(r.Attributes["TotalPrice"].Value, CultureInfo.InvariantCulture)).OrderBy(p => p));

            XmlNode room = rooms.Cast<XmlNode>().OrderBy(r => decimal.Parse(r.Attributes["TotalPrice"].Value, CultureInfo.InvariantCulture)).First();
            string stay = "<Rooms><Room TotalAdult=\"2\" TotalChild=\"0\"><Adults>"
                + "<Adult Title=\"Mr\" FirstName=\"John\" LastName=\"Smith\" Age=\"40\" /><Adult Title=\"Mrs\" FirstName=\"Jane\" LastName=\"Smith\" Age=\"38\" /></Adults><Childs /></Room></Rooms>"
                + "<GeneralInfo UserName=\"agent_olm\" Password=\"pw_olm\" RequestedCurrency=\"GBP\" ClientNationality=\"GB\" ClientCountry=\"GB\" />"
                + "<Accommodation HotelId=\"" + hotelId + "\" RoomTypeCode=\"" + room.Attributes["RoomTypeCode"].Value + "\" TotalPrice=\"" + room.Attributes["TotalPrice"].Value + "\" />"
                + "<StayDateRange Start=\"" + start.ToString("yyyy-MM-dd") + "\" End=\"" + start.AddDays(2).ToString("yyyy-MM-dd") + "\" />";
            Assert.Equal("Success", Service.PostXml("<CheckRatesRQ TraceId=\"" + trace + "\">" + stay + "</CheckRatesRQ>").SelectSingleNode("CheckRatesRS/Status").InnerText);

            XmlDocument booked = Service.PostXml("<HotelBookRQ TraceId=\"" + trace + "\">" + stay
                + "</HotelBookRQ>");
            Assert.Equal("Success", booked.SelectSingleNode("HotelBookRS/Status").InnerText);
            Assert.Matches("^OLM-[0-9]{6}$", booked.SelectSingleNode("HotelBookRS/SupplierRef").InnerText);
            string fileBookingId = booked.SelectSingleNode("HotelBookRS/FileBookingId").InnerText;
            Assert.NotEmpty(fileBookingId);

            XmlDocument cancelled = Service.PostXml("<HotelCancelRQRS TraceId=\"" + trace + "\"><GeneralInfo UserName=\"agent_olm\" Password=\"pw_olm\" RequestedCurrency=\"GBP\" />"
                + "<FileBookingId>" + fileBookingId + "</FileBookingId></HotelCancelRQRS>");
            Assert.Equal("Success", cancelled.SelectSingleNode("HotelCancelRQRS/CancelStatus").InnerText);
        }
    }
}
