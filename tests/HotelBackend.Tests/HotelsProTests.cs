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
        [Fact]
        public void DubaiIsSearchedAndPriced()
        {
            SupplierChain chain = new SupplierChain("pro");
            chain.AssertSearchAndPrice("Creek View Inn");
            Assert.Equal(new[] { "Standard Double RO", "Deluxe Double BB" }, SupplierChain.RoomNames(chain.PriceRS));
        }
    }
}
