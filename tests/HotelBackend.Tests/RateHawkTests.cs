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
            Assert.Matches("^RHK[0-9]{14}-[0-9]{6}$", booking["SupplierRef"].InnerText);
            Assert.Equal(booking["SupplierRef"].InnerText, chain.Cancel(booking)["SupplierRef"].InnerText);
        }
    }
}
