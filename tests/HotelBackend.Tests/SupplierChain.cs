using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// A user's chain as agent_X / pw_X of stubs/backoffice.json: a search of a city (two adults in
    /// one room, and in a second room an adult and a child of 9; 30 days ahead, two nights), the price
    /// of one hotel under the search's trace id, the check of a room's rate, its booking and the
    /// booking's cancel. Expected prices are those of
    /// stubs/inventory.json: a supplier's nightly rate is the hotel's rate times the room's factor
    /// times the supplier's factor (to the penny), times the nights, and the agents' markup is 10 %.
    /// </summary>
    internal class SupplierChain
    {
        public const int Nights = 2;

        /// <summary>
        /// The inventory hotels: GTHotelId, city, name and nightly rate.
        /// </summary>
        public static readonly (int Id, int City, string Name, decimal Rate)[] Hotels =
        {
            (1001, 1, "Palm Shore Hotel", 120m), (1002, 1, "Creek View Inn", 60m), (1003, 1, "Desert Rose Suites", 90m), (2001, 2, "Thames Bridge Hotel", 150m), (2002, 2, "Camden Lodge", 80m)
        };

        /// <summary>
        /// Source id and rate factor of each supplier, by the code in its agent's name.
        /// </summary>
        public static readonly Dictionary<string, (int SourceId, decimal Factor)> Suppliers = new Dictionary<string, (int, decimal)>
        {
            { "asa", (5, 1.0m) }, { "drn", (93, 1.02m) }, { "dow", (16, 1.04m) }, { "pro", (45, 1.06m) }, { "mik", (1, 1.08m) }, { "olm", (51, 1.1m) },
            { "rhk", (63, 1.03m) }, { "stu", (49, 1.05m) }, { "tbo", (48, 1.07m) }, { "tot", (39, 1.09m) }, { "wbs", (27, 1.01m) }, { "utr", (17, 1.11m) },
        };

        /// <summary>
        /// The code of the supplier of that source id.
        /// </summary>
        public static string Supplier(string sourceId)
        {
            return Suppliers.Single(s => s.Value.SourceId.ToString() == sourceId).Key;
        }

        readonly string agent;
        readonly int city;
        readonly int rooms;
        public readonly string TraceId;
        /// <summary>
        /// The check-in of every step of the chain.
        /// </summary>
        public readonly DateTime CheckIn;
        /// <summary>
        /// The HotelCode of the hotel last priced, which CheckRates and Book send.
        /// </summary>
        public string HotelId;
        public XmlDocument PriceRS;

        /// <summary>
        /// The chain checks in on checkIn (else 30 days from today) under traceId (else a new one).
        /// </summary>
        public SupplierChain(string agent, int city = 1, int rooms = 1, DateTime? checkIn = null, string traceId = null)
        {
            this.agent = agent;
            this.city = city;
            this.rooms = rooms;
            CheckIn = checkIn ?? DateTime.Now.Date.AddDays(30);
            TraceId = traceId ?? Guid.NewGuid().ToString();
        }

        /// <summary>
        /// What the supplier charges for the stay of the rooms, and what the service answers with the markup.
        /// </summary>
        public static decimal SupplierTotal(string supplier, decimal rate, decimal roomFactor, int rooms = 1)
        {
            return Math.Round(rate * roomFactor * Suppliers[supplier].Factor, 2) * Nights * rooms;
        }

        public static decimal Price(string supplier, decimal rate, decimal roomFactor, int rooms = 1)
        {
            decimal total = SupplierTotal(supplier, rate, roomFactor, rooms);
            return Math.Round(total + total * 10 / 100, 2);
        }

        public static decimal Amount(XmlNode node)
        {
            return decimal.Parse(node.InnerText, CultureInfo.InvariantCulture);
        }

        public static XmlNode[] Stays(XmlDocument search)
        {
            return search.SelectNodes("HotelSearchRS/HotelStays/HotelStay").Cast<XmlNode>().ToArray();
        }

        public static XmlNode[] Rooms(XmlDocument price)
        {
            return price.SelectNodes("HotelRoomRS/RoomTypes/RoomType").Cast<XmlNode>().ToArray();
        }

        /// <summary>
        /// "RoomType BoardBasis" of each priced room, in the answer's order.
        /// </summary>
        public static string[] RoomNames(XmlDocument price)
        {
            return Rooms(price).Select(r => r.Attributes["RoomType"].Value + " " + r.Attributes["BoardBasis"].Value).ToArray();
        }

        /// <summary>
        /// The supplier of a priced room: the source id the service puts before the last segment of
        /// its RoomTypeCode ("...|SourceId|Base64").
        /// </summary>
        public static string SourceId(XmlNode room)
        {
            string[] code = room.Attributes["RoomTypeCode"].Value.Replace("{", "|").Split('|');
            return code[code.Length - 2];
        }

        public XmlDocument Search(string extra = "")
        {
            return Service.PostXml(Service.SearchRequest("agent_" + agent, "pw_" + agent, city, CheckIn, Nights, "Search", null, TraceId, extra, rooms));
        }

        /// <summary>
        /// Each hotel of the city is answered once, by the supplier, at its cheapest room: the
        /// supplier's price in OriginalAmount, marked up in TotalAmount.
        /// </summary>
        public XmlDocument AssertSearch(XmlDocument search, string supplier = null)
        {
            supplier = supplier ?? agent;
            var hotels = Hotels.Where(h => h.City == city).ToArray();
            Assert.Equal(hotels.Length, Stays(search).Length);
            foreach (var hotel in hotels)
            {
                XmlNode stay = Assert.Single(Stays(search), s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == hotel.Name);
                Assert.Equal(Suppliers[supplier].SourceId.ToString(), stay.Attributes["SourceId"].Value);
                Assert.Equal(SupplierTotal(supplier, hotel.Rate, 1.0m, rooms), Amount(stay.Attributes["OriginalAmount"]));
                Assert.Equal(Price(supplier, hotel.Rate, 1.0m, rooms), Amount(stay.Attributes["TotalAmount"]));
            }
            return search;
        }

        /// <summary>
        /// The rooms of the hotel of that name, by the HotelCode of its first stay in the search.
        /// </summary>
        public XmlDocument Price(XmlDocument search, string hotelName, string extra = "")
        {
            HotelId = Stays(search).First(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == hotelName).SelectSingleNode("BasicPropertyInfo/@HotelCode").Value;
            return Service.PostXml(Service.SearchRequest("agent_" + agent, "pw_" + agent, city, CheckIn, Nights, "Price", HotelId, TraceId, extra, rooms));
        }

        /// <summary>
        /// The hotel's standard and deluxe rooms at the supplier, marked up, cheapest first; answers
        /// the cheapest.
        /// </summary>
        public XmlNode AssertRooms(XmlDocument price, string hotelName)
        {
            decimal rate = Hotels.Single(h => h.Name == hotelName).Rate;
            Assert.Equal(hotelName, price.SelectSingleNode("HotelRoomRS/@HotelName").Value);
            Assert.Equal(new[] { Price(agent, rate, 1.0m), Price(agent, rate, 1.4m) }, Rooms(price).Select(r => Amount(r.Attributes["TotalPrice"])));
            Assert.All(Rooms(price), r => Assert.Equal(Suppliers[agent].SourceId.ToString(), SourceId(r)));
            return Rooms(price)[0];
        }

        /// <summary>
        /// The agent's search, asserted as the supplier's, then the hotel's rooms, asserted; answers
        /// the cheapest room (the price answer is kept in PriceRS).
        /// </summary>
        public XmlNode AssertSearchAndPrice(string hotelName)
        {
            PriceRS = Price(AssertSearch(Search()), hotelName);
            return AssertRooms(PriceRS, hotelName);
        }

        /// <summary>
        /// The guests of the rooms for the stay, the agent, and the priced room of HotelId.
        /// </summary>
        public string Stay(XmlNode room, string attributes = "")
        {
            return "<Rooms><Room TotalAdult=\"2\" TotalChild=\"0\"><Adults><Adult Title=\"Mr\" FirstName=\"John\" LastName=\"Smith\" Age=\"40\" />"
                + "<Adult Title=\"Mrs\" FirstName=\"Jane\" LastName=\"Smith\" Age=\"38\" /></Adults><Childs /></Room>"
                + (rooms > 1 ? "<Room TotalAdult=\"1\" TotalChild=\"1\"><Adults><Adult Title=\"Mr\" FirstName=\"Tom\" LastName=\"Brown\" Age=\"45\" /></Adults>"
                    + "<Childs><Child Title=\"Mstr\" FirstName=\"Tim\" LastName=\"Brown\" Age=\"9\" /></Childs></Room>" : "") + "</Rooms>"
                + "<StayDateRange Start=\"" + CheckIn.ToString("yyyy-MM-dd") + "\" End=\"" + CheckIn.AddDays(Nights).ToString("yyyy-MM-dd") + "\" />"
                + "<GeneralInfo UserName=\"agent_" + agent + "\" Password=\"pw_" + agent + "\" RequestedCurrency=\"GBP\" ClientNationality=\"GB\" ClientCountry=\"GB\" />"
                + "<Accommodation HotelId=\"" + SecurityElement.Escape(HotelId) + "\" RoomTypeCode=\"" + SecurityElement.Escape(room.Attributes["RoomTypeCode"].Value)
                + "\" TotalPrice=\"" + room.Attributes["TotalPrice"].Value + "\" " + attributes + " />";
        }

        /// <summary>
        /// The supplier's check of the room's rate; it must succeed.
        /// </summary>
        public XmlNode CheckRates(XmlNode room)
        {
            XmlNode rates = Service.PostXml("<CheckRatesRQ TraceId=\"" + TraceId + "\">" + Stay(room, "") + "</CheckRatesRQ>").SelectSingleNode("CheckRatesRS");
            Assert.Equal("Success", rates["Status"].InnerText);
            return rates;
        }

        /// <summary>
        /// The room's booking (extra: more Accommodation attributes, e.g. a hold; or more elements);
        /// it must succeed with a numeric FileBookingId.
        /// </summary>
        public XmlNode Book(XmlNode room, string attributes = "", string fileBookingId = null, string extra = "")
        {
            XmlNode booking = Service.PostXml("<HotelBookRQ TraceId=\"" + TraceId + "\"" + (fileBookingId == null ? "" : " FileBookingId=\"" + fileBookingId + "\"") + ">"
                + Stay(room, attributes) + extra + "</HotelBookRQ>").SelectSingleNode("HotelBookRS");
            Assert.Equal("Success", booking["Status"].InnerText);
            Assert.Matches("^[0-9]+$", booking["FileBookingId"].InnerText);
            return booking;
        }

        /// <summary>
        /// A HotelCancelRQRS of the agent with body (which booking) and its answer.
        /// </summary>
        public XmlNode Cancel(string body)
        {
            return Service.PostXml("<HotelCancelRQRS TraceId=\"" + TraceId + "\"><GeneralInfo UserName=\"agent_" + agent + "\" Password=\"pw_" + agent + "\" RequestedCurrency=\"GBP\" />"
                + body + "</HotelCancelRQRS>").SelectSingleNode("HotelCancelRQRS");
        }

        /// <summary>
        /// The cancel of the booking by its FileBookingId; it must succeed.
        /// </summary>
        public XmlNode Cancel(XmlNode booking)
        {
            XmlNode cancel = Cancel("<FileBookingId>" + booking["FileBookingId"].InnerText + "</FileBookingId>");
            Assert.Equal("Success", cancel["CancelStatus"].InnerText);
            return cancel;
        }
    }
}
