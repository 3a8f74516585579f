using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to WebbedsSunHotels alone, answered by its stand-in (stubs/suppliers/webbeds.py),
    /// and the search of a city whose code lists two areas.
    /// </summary>
    public class WebbedsSunHotelsTests
    {
        [Fact]
        public void DubaiIsSearchedPricedCheckedBookedAndCancelled()
        {
            SupplierChain chain = new SupplierChain("wbs");
            XmlNode room = chain.AssertSearchAndPrice("Creek View Inn");
            Assert.Equal(new[] { "Standard Double Room Only", "Deluxe Double Bed And Breakfast" }, SupplierChain.RoomNames(chain.PriceRS));

            Assert.Equal(SupplierChain.Price("wbs", 60m, 1.0m), SupplierChain.Amount(chain.CheckRates(room)["TotalAmount"]));

            XmlNode booking = chain.Book(room);
            Assert.Matches("^WBS-[0-9]{6}$", booking["SupplierRef"].InnerText);
            Assert.Equal(booking["SupplierRef"].InnerText, chain.Cancel(booking)["SupplierRef"].InnerText);

            // Deira's code lists two areas: each is searched, Dubai's answers its three hotels.
            Assert.Equal(3, SupplierChain.Stays(new SupplierChain("wbs", 3).Search()).Length);
        }
    }
}
