using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to Olympia alone, answered by its stand-in (stubs/suppliers/olympia.py).
    /// </summary>
    public class OlympiaTests
    {
        [Fact]
        public void LondonIsSearchedPricedRateCheckedBookedAndCancelled()
        {
            SupplierChain chain = new SupplierChain("olm", 2);
            XmlNode room = chain.AssertSearchAndPrice("Thames Bridge Hotel");
            chain.CheckRates(room);

            XmlNode booking = chain.Book(room);
            Assert.Matches("^OLM-[0-9]{6}$", booking["SupplierRef"].InnerText);
            chain.Cancel(booking);
        }
    }
}
