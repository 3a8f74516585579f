using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to YouTravel alone, answered by its stand-in (stubs/suppliers/youtravel.py).
    /// </summary>
    public class YouTravelTests
    {
        /// <summary>
        /// Inventory nightly rate of each Dubai hotel; YouTravel quotes it times 1.11, the deluxe room 1.4 times that.
        /// </summary>
        static readonly (string Name, decimal Rate)[] Dubai = { ("Palm Shore Hotel", 120m), ("Creek View Inn", 60m), ("Desert Rose Suites", 90m) };

        /// <summary>
        /// Two nights for one room, marked up 10 % as the service does.
        /// </summary>
        static decimal Price(decimal rate, decimal factor)
        {
            decimal total = Math.Round(Math.Round(rate * factor * 1.11m, 2) * 2, 2);
            return Math.Round(total + total * 10 / 100, 2);
        }

        static decimal Amount(string text)
        {
            return decimal.Parse(text, CultureInfo.InvariantCulture);
        }

        static string Money(decimal amount)
        {
            return amount.ToString("F2", CultureInfo.InvariantCulture);
        }

        static string Search(string echoToken, string traceId, string hotelId)
        {
            return Service.SearchRequest("agent_utr", "pw_utr", 1, 30, 2, echoToken, hotelId, traceId)
                .Replace("PaxCode=\"ADT\"", "PaxCode=\"10\"").Replace("RequestedCurrency", "ClientNationality=\"GB\" ClientCountry=\"GB\" RequestedCurrency");
        }

        /// <summary>
        /// A CheckRatesRQ or HotelBookRQ for the room, two adults, the stay of the search.
        /// </summary>
        static string Booking(string root, string traceId, string hotelId, XmlNode room)
        {
            DateTime start = DateTime.Now.Date.AddDays(30);
            return "<" + root + " TraceId=\"" + traceId + "\"><Rooms><Room TotalAdult=\"2\" TotalChild=\"0\"><Adults>"
                + "<Adult Title=\"Mr\" FirstName=\"John\" LastName=\"Smith\" /><Adult Title=\"Mrs\" FirstName=\"Jane\" LastName=\"Smith\" /></Adults></Room></Rooms>"
                + "<GeneralInfo UserName=\"agent_utr\" Password=\"pw_utr\" RequestedCurrency=\"GBP\" ClientNationality=\"GB\" ClientCountry=\"GB\" />"
                + "<Accommodation HotelId=\"" + hotelId + "\" RoomTypeCode=\"" + room.Attributes["RoomTypeCode"].Value + "\" TotalPrice=\"" + room.Attributes["TotalPrice"].Value + "\" />"
                + "<StayDateRange Start=\"" + start.ToString("yyyy-MM-dd") + "\" End=\"" + start.AddDays(2).ToString("yyyy-MM-dd") + "\" /></" + root + ">";
        }

        [Fact]
        public void DubaiIsSearchedPricedCheckedBookedAndCancelled()
        {
            string trace = Guid.NewGuid().ToString();

            XmlNodeList stays = Service.PostXml(Search("Search", trace, null)).SelectNodes("HotelSearchRS/HotelStays/HotelStay");
            Assert.Equal(Dubai.Select(h => h.Name + " " + Money(Price(h.Rate, 1m))).OrderBy(s => s),
                stays.Cast<XmlNode>().Select(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value + " " + Money(Amount(s.Attributes["TotalAmount"].Value))).OrderBy(s => s));

            string hotelId = stays.Cast<XmlNode>().Single(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == "Creek View Inn").SelectSingleNode("BasicPropertyInfo/@HotelCode").Value;
            XmlNodeList rooms = Service.PostXml(Search("Price", trace, hotelId)).SelectNodes("HotelRoomRS/RoomTypes/RoomType");
            Assert.Equal(new[] { "Standard Double Room Only " + Money(Price(60m, 1m)), "Deluxe Double Bed And Breakfast " + Money(Price(60m, 1.4m)) },
                rooms.Cast<XmlNode>().OrderBy(r => Amount(r.Attributes["TotalPrice"].Value)).Select(r => r.Attributes["RoomType"].Value + " " + r.Attributes["BoardBasis"].Value + " " + Money(Amount(r.Attributes["TotalPrice"].Value))));

            XmlNode room = rooms.Cast<XmlNode>().OrderBy(r => Amount(r.Attributes["TotalPrice"].Value)).First();
            XmlDocument checkedRate = Service.PostXml(Booking("CheckRatesRQ", trace, hotelId, room));
            Assert.Equal("Success", checkedRate.SelectSingleNode("CheckRatesRS/Status").InnerText);
            Assert.Equal(Money(Math.Round(Math.Round(60m * 1.11m, 2) * 2, 2)), Money(Amount(checkedRate.SelectSingleNode("CheckRatesRS/CancelPolicies/CancelPenalties/CancelPenalty/AmountPercent/@Amount").Value)));

            XmlDocument booked = Service.PostXml(Booking("HotelBookRQ", trace, hotelId, room));
            Assert.Equal("Success", booked.SelectSingleNode("HotelBookRS/Status").InnerText);
            Assert.Matches("^UTR-[0-9]{6}$", booked.SelectSingleNode("HotelBookRS/SupplierRef").InnerText);
            string fileBookingId = booked.SelectSingleNode("HotelBookRS/FileBookingId").InnerText;
            Assert.NotEmpty(fileBookingId);

            XmlDocument cancelled = Service.PostXml("<HotelCancelRQRS TraceId=\"" + trace + "\"><GeneralInfo UserName=\"agent_utr\" Password=\"pw_utr\" RequestedCurrency=\"GBP\" />"
                + "<FileBookingId>" + fileBookingId + "</FileBookingId></HotelCancelRQRS>");
            Assert.Equal("Success", cancelled.SelectSingleNode("HotelCancelRQRS/CancelStatus").InnerText);
            Assert.Equal(booked.SelectSingleNode("HotelBookRS/SupplierRef").InnerText, cancelled.SelectSingleNode("HotelCancelRQRS/SupplierRef").InnerText);
        }
    }
}
