using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to ASA alone (stubs/suppliers/asa.py), and a hold booking.
    /// ASA has no CheckRates.
    /// </summary>
    public class ASATests
    {
        [Fact]
        public void SearchPriceBookAndCancelAtASA()
        {
            string traceId = Guid.NewGuid().ToString();
            SupplierChain.AssertDubaiSearch(SupplierChain.Search("agent_asa", "pw_asa", traceId), 5, 1.0m);

            XmlNode room = SupplierChain.AssertPalmShoreRooms(SupplierChain.Price("agent_asa", "pw_asa", traceId), 5, 1.0m);
            Assert.StartsWith("11AC1001STD|5|", room.Attributes["RoomTypeCode"].Value);

            XmlNode booking = SupplierChain.Book("agent_asa", "pw_asa", traceId, room).SelectSingleNode("HotelBookRS");
            Assert.Equal("Success", booking["Status"].InnerText);
            Assert.Matches("^ASA-[0-9]{6}[|]1$", booking["SupplierRef"].InnerText);
            Assert.Matches("^[0-9]+$", booking["FileBookingId"].InnerText);

            Assert.Equal("Success", SupplierChain.Cancel("agent_asa", "pw_asa", booking["FileBookingId"].InnerText).SelectSingleNode("HotelCancelRQRS/CancelStatus").InnerText);
        }

        [Fact]
        public void HoldBookingAnswersTheHoldIdAndItsCancelReleasesIt()
        {
            string traceId = Guid.NewGuid().ToString();
            SupplierChain.Search("agent_asa", "pw_asa", traceId);
            XmlNode room = SupplierChain.AssertPalmShoreRooms(SupplierChain.Price("agent_asa", "pw_asa", traceId), 5, 1.0m);

            XmlNode hold = SupplierChain.Book("agent_asa", "pw_asa", traceId, room, "IsHoldBooking=\"true\"", "900001").SelectSingleNode("HotelBookRS");
            Assert.Equal("Success", hold["Status"].InnerText);
            Assert.Matches("^ASA-[0-9]{6}[|]1$", hold["SupplierRef"].InnerText);
            Assert.NotEqual("900001", hold["FileBookingId"].InnerText);

            string cancel = "<HotelCancelRQRS TraceId=\"" + Guid.NewGuid() + "\"><GeneralInfo UserName=\"agent_asa\" Password=\"pw_asa\" /><HoldBookingId>" + hold["FileBookingId"].InnerText
                + "</HoldBookingId><IsHoldBooking>true</IsHoldBooking><SupplierRef>5^ASA^" + hold["SupplierRef"].InnerText + "</SupplierRef></HotelCancelRQRS>";
            Assert.Equal("Success", Service.PostXml(cancel).SelectSingleNode("HotelCancelRQRS/CancelStatus").InnerText);
            Assert.NotEqual("Success", Service.PostXml(cancel).SelectSingleNode("HotelCancelRQRS/CancelStatus").InnerText);
        }
    }

    /// <summary>
    /// The requests of a user's chain (two adults in one room in Dubai, 30 days ahead, two nights)
    /// and the prices the service must answer for the Dubai hotels of stubs/inventory.json: a
    /// supplier's nightly rate is the hotel's rate times the room's factor times the supplier's
    /// factor, and the agents' markup is 10 %.
    /// </summary>
    internal static class SupplierChain
    {
        public const int Nights = 2;
        public static readonly DateTime CheckIn = DateTime.Now.Date.AddDays(30);
        public static readonly Dictionary<string, KeyValuePair<string, decimal>> DubaiHotels = new Dictionary<string, KeyValuePair<string, decimal>>
        {
            { "1001", new KeyValuePair<string, decimal>("Palm Shore Hotel", 120m) },
            { "1002", new KeyValuePair<string, decimal>("Creek View Inn", 60m) },
            { "1003", new KeyValuePair<string, decimal>("Desert Rose Suites", 90m) },
        };

        /// <summary>
        /// What the supplier charges for the stay: the nightly rate (rounded to pence) times the nights.
        /// </summary>
        public static decimal SupplierTotal(decimal rate, decimal roomFactor, decimal supplierFactor)
        {
            return Math.Round(rate * roomFactor * supplierFactor, 2) * Nights;
        }

        public static decimal WithMarkup(decimal amount)
        {
            return Math.Round(amount + amount * 10 / 100, 2);
        }

        public static decimal Amount(XmlNode node, string attribute)
        {
            return decimal.Parse(node.Attributes[attribute].Value, CultureInfo.InvariantCulture);
        }

        public static XmlDocument Search(string userName, string password, string traceId, string extra = "", string echoToken = "Search", string hotelId = null, DateTime? checkIn = null)
        {
            DateTime start = checkIn ?? CheckIn;
            return Service.PostXml("<HotelSearchRQ EchoToken=\"" + echoToken + "\" TraceId=\"" + traceId + "\"><Request><HotelCity GTCityId=\"1\" />"
                + "<Rooms><Room><GuestCounts><GuestCount PaxCode=\"10\" Count=\"2\" /></GuestCounts></Room></Rooms>"
                + "<StayDateRange Start=\"" + start.ToString("yyyy-MM-dd") + "\" End=\"" + start.AddDays(Nights).ToString("yyyy-MM-dd") + "\" />"
                + "<Rating MinRating=\"1\" MaxRating=\"5\" />" + (hotelId == null ? "" : "<HotelRef HotelId=\"" + hotelId + "\" />") + extra
                + "</Request><GeneralInfo UserName=\"" + userName + "\" Password=\"" + password + "\" RequestedCurrency=\"GBP\" /></HotelSearchRQ>");
        }

        /// <summary>
        /// The rooms of the Palm Shore Hotel (1001), priced under the search's trace id.
        /// </summary>
        public static XmlDocument Price(string userName, string password, string traceId)
        {
            return Search(userName, password, traceId, "", "Price", "1001|1001");
        }

        /// <summary>
        /// Every Dubai hotel is answered once, by the supplier, at its cheapest room with the markup
        /// on TotalAmount and the supplier's price in OriginalAmount.
        /// </summary>
        public static void AssertDubaiSearch(XmlDocument search, int sourceId, decimal supplierFactor)
        {
            Assert.Equal(3, search.SelectNodes("HotelSearchRS/HotelStays/HotelStay").Count);
            foreach (var hotel in DubaiHotels)
            {
                XmlNode stay = search.SelectSingleNode("HotelSearchRS/HotelStays/HotelStay[BasicPropertyInfo/@HotelCode='" + hotel.Key + "|" + hotel.Key + "']");
                Assert.Equal(hotel.Value.Key, stay.SelectSingleNode("BasicPropertyInfo/@HotelName").Value);
                Assert.Equal(sourceId.ToString(), stay.Attributes["SourceId"].Value);
                decimal total = SupplierTotal(hotel.Value.Value, 1.0m, supplierFactor);
                Assert.Equal(total, Amount(stay, "OriginalAmount"));
                Assert.Equal(WithMarkup(total), Amount(stay, "TotalAmount"));
            }
        }

        /// <summary>
        /// The Palm Shore Hotel's two room types, marked up, cheapest first; answers the cheapest.
        /// </summary>
        public static XmlNode AssertPalmShoreRooms(XmlDocument price, int sourceId, decimal supplierFactor)
        {
            Assert.Equal("Palm Shore Hotel", price.SelectSingleNode("HotelRoomRS/@HotelName").Value);
            XmlNodeList rooms = price.SelectNodes("HotelRoomRS/RoomTypes/RoomType");
            Assert.Equal(2, rooms.Count);
            Assert.Equal(WithMarkup(SupplierTotal(120m, 1.0m, supplierFactor)), Amount(rooms[0], "TotalPrice"));
            Assert.Equal(WithMarkup(SupplierTotal(120m, 1.4m, supplierFactor)), Amount(rooms[1], "TotalPrice"));
            foreach (XmlNode room in rooms)
            {
                string[] code = room.Attributes["RoomTypeCode"].Value.Split('|');
                Assert.Equal(sourceId.ToString(), code[code.Length - 2]);
            }
            return rooms[0];
        }

        static string Rooms()
        {
            return "<Rooms><Room TotalAdult=\"2\" TotalChild=\"0\"><Adults><Adult Title=\"Mr\" FirstName=\"John\" LastName=\"Smith\" /><Adult Title=\"Mrs\" FirstName=\"Jane\" LastName=\"Smith\" /></Adults></Room></Rooms>"
                + "<StayDateRange Start=\"" + CheckIn.ToString("yyyy-MM-dd") + "\" End=\"" + CheckIn.AddDays(Nights).ToString("yyyy-MM-dd") + "\" />";
        }

        static string Accommodation(XmlNode room, string attributes)
        {
            return "<Accommodation HotelId=\"1001|1001\" RoomTypeCode=\"" + System.Security.SecurityElement.Escape(room.Attributes["RoomTypeCode"].Value)
                + "\" TotalPrice=\"" + room.Attributes["TotalPrice"].Value + "\" " + attributes + " />";
        }

        public static XmlDocument CheckRates(string userName, string password, string traceId, XmlNode room)
        {
            return Service.PostXml("<CheckRatesRQ TraceId=\"" + traceId + "\">" + Rooms() + "<GeneralInfo UserName=\"" + userName + "\" Password=\"" + password
                + "\" RequestedCurrency=\"GBP\" />" + Accommodation(room, "") + "</CheckRatesRQ>");
        }

        public static XmlDocument Book(string userName, string password, string traceId, XmlNode room, string attributes = "", string fileBookingId = null)
        {
            return Service.PostXml("<HotelBookRQ TraceId=\"" + traceId + "\"" + (fileBookingId == null ? "" : " FileBookingId=\"" + fileBookingId + "\"") + ">" + Rooms()
                + "<GeneralInfo UserName=\"" + userName + "\" Password=\"" + password + "\" RequestedCurrency=\"GBP\" />" + Accommodation(room, attributes) + "</HotelBookRQ>");
        }

        public static XmlDocument Cancel(string userName, string password, string fileBookingId)
        {
            return Service.PostXml("<HotelCancelRQRS TraceId=\"" + Guid.NewGuid() + "\"><GeneralInfo UserName=\"" + userName + "\" Password=\"" + password
                + "\" RequestedCurrency=\"GBP\" /><FileBookingId>" + fileBookingId + "</FileBookingId></HotelCancelRQRS>");
        }
    }
}
