using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to YouTravel alone, answered by its stand-in (stubs/suppliers/youtravel.py).
    /// </summary>
    public class YouTravelTests
    {
        [Fact]
        public void DubaiIsSearchedPricedCheckedBookedAndCancelled()
        {
            SupplierChain chain = new SupplierChain("utr");
            XmlNode room = chain.AssertSearchAndPrice("Creek View Inn");
            Assert.Equal(new[] { "Standard Double Room Only", "Deluxe Double Bed And Breakfast" }, SupplierChain.RoomNames(chain.PriceRS));

            // The rate check answers the supplier's cancel penalty: the whole stay, without the markup.
            XmlNode rates = chain.CheckRates(room);
            Assert.Equal(SupplierChain.SupplierTotal("utr", 60m, 1.0m), SupplierChain.Amount(rates.SelectSingleNode("CancelPolicies/CancelPenalties/CancelPenalty/AmountPercent/@Amount")));

            XmlNode booking = chain.Book(room);
            Assert.Matches("^UTR-[0-9]{6}$", booking["SupplierRef"].InnerText);
            Assert.Equal(booking["SupplierRef"].InnerText, chain.Cancel(booking)["SupplierRef"].InnerText);
        }
    }
}
