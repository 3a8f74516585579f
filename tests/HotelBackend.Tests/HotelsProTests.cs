using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to HotelsPro alone, answered by its stand-in (stubs/suppliers/hotelspro.py);
    /// HotelsPro has Search and Price only.
    /// </summary>
    public class HotelsProTests
    {
        /// <summary>
        /// Inventory nightly rate of each Dubai hotel; HotelsPro quotes it times 1.06, the deluxe room 1.4 times that.
        /// </summary>
        static readonly (string Name, decimal Rate)[] Dubai = { ("Palm Shore Hotel", 120m), ("Creek View Inn", 60m), ("Desert Rose Suites", 90m) };

        /// <summary>
        /// Two nights for one room, marked up 10 % as the service does.
        /// </summary>
        static decimal Price(decimal rate, decimal factor)
        {
            decimal total = Math.Round(Math.Round(rate * factor * 1.06m, 2) * 2, 2);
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
            return Service.SearchRequest("agent_pro", "pw_pro", 1, 30, 2, echoToken, hotelId, traceId)
                .Replace("PaxCode=\"ADT\"", "PaxCode=\"10\"").Replace("RequestedCurrency", "ClientNationality=\"GB\" ClientCountry=\"GB\" RequestedCurrency");
        }

        [Fact]
        public void DubaiIsSearchedAndPriced()
        {
            string trace = Guid.NewGuid().ToString();

            XmlNodeList stays = Service.PostXml(Search("Search", trace, null)).SelectNodes("HotelSearchRS/HotelStays/HotelStay");
            Assert.Equal(Dubai.Select(h => h.Name + " " + Money(Price(h.Rate, 1m))).OrderBy(s => s),
                stays.Cast<XmlNode>().Select(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value + " " + Money(Amount(s.Attributes["TotalAmount"].Value))).OrderBy(s => s));

            string hotelId = stays.Cast<XmlNode>().Single(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == "Creek View Inn").SelectSingleNode("BasicPropertyInfo/@HotelCode").Value;
            XmlNodeList rooms = Service.PostXml(Search("Price", trace, hotelId)).SelectNodes("HotelRoomRS/RoomTypes/RoomType");
            Assert.Equal(new[] { "Standard Double RO " + Money(Price(60m, 1m)), "Deluxe Double BB " + Money(Price(60m, 1.4m)) },
                rooms.Cast<XmlNode>().OrderBy(r => Amount(r.Attributes["TotalPrice"].Value)).Select(r => r.Attributes["RoomType"].Value + " " + r.Attributes["BoardBasis"].Value + " " + Money(Amount(r.Attributes["TotalPrice"].Value))));
        }
    }
}
