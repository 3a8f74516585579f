using System;
using System.Linq;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to RateHawk alone, answered by its stand-in (stubs/suppliers/ratehawk.py).
    /// RateHawk has no CheckRates.
    /// </summary>
    public class RateHawkTests
    {
        [Fact]
        public void DubaiIsSearchedPricedBookedAndCancelled()
        {
            SupplierChain chain = new SupplierChain("rhk");
            XmlNode room = chain.AssertSearchAndPrice("Creek View Inn");
            Assert.Equal(new[] { "Standard Double Room Only", "Deluxe Double Bed & Breakfast" }, SupplierChain.RoomNames(chain.PriceRS));

            XmlNode booking = chain.Book(room);
            Assert.Matches("^RHK[0-9]{14}[0-9A-F]{32}-[0-9]{6}$", booking["SupplierRef"].InnerText);
            Assert.Equal(booking["SupplierRef"].InnerText, chain.Cancel(booking)["SupplierRef"].InnerText);
        }

        [Fact]
        public void DeiraIsSearchedInEachRegionOfItsCodeAndPricedForOneNight()
        {
            // Deira's RateHawk code lists Dubai's region and one with no hotels; two rooms, one night.
            string traceId = Guid.NewGuid().ToString();
            DateTime checkIn = DateTime.Now.Date.AddDays(30);
            XmlDocument search = Service.PostXml(Service.SearchRequest("agent_rhk", "pw_rhk", 3, checkIn, 1, "Search", null, traceId, "", 2));
            Assert.Equal(new[] { "Creek View Inn", "Desert Rose Suites", "Palm Shore Hotel" },
                SupplierChain.Stays(search).Select(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value).OrderBy(n => n));
            // The one rate of both rooms is free to cancel until the agent's two days before the
            // supplier's charge (two days before check-in).
            Assert.All(SupplierChain.Stays(search), s => Assert.Equal("Free CXL until " + checkIn.AddDays(-4).ToString("dd/MM/yyyy"),
                s.SelectSingleNode("BasicPropertyInfo/@CnxPolicy").Value));

            // One night is charged alike on each day from the supplier's charge to check-in.
            string hotelId = SupplierChain.Stays(search)[0].SelectSingleNode("BasicPropertyInfo/@HotelCode").Value;
            XmlDocument price = Service.PostXml(Service.SearchRequest("agent_rhk", "pw_rhk", 3, checkIn, 1, "Price", hotelId, traceId, "", 2));
            Assert.Equal(2, SupplierChain.Rooms(price).Length);
        }
    }
}
