using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to TotalStay alone (stubs/suppliers/totalstay.py). Its booking
    /// needs the price check of the same trace.
    /// </summary>
    public class TotalStayTests
    {
        [Fact]
        public void SearchPriceCheckRatesBookAndCancelAtTotalStay()
        {
            SupplierChain chain = new SupplierChain("tot");
            XmlNode room = chain.AssertSearchAndPrice("Palm Shore Hotel");
            Assert.StartsWith("100101|", room.Attributes["RoomTypeCode"].Value);

            Assert.Equal(SupplierChain.Price("tot", 120m, 1.0m), SupplierChain.Amount(chain.CheckRates(room)["TotalAmount"]));

            XmlNode booking = chain.Book(room);
            Assert.Matches("^TOT-[0-9]{6}$", booking["SupplierRef"].InnerText);
            chain.Cancel(booking);
        }
    }
}
