using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to Stuba alone (stubs/suppliers/stuba.py).
    /// </summary>
    public class StubaTests
    {
        [Fact]
        public void SearchPriceCheckRatesBookAndCancelAtStuba()
        {
            SupplierChain chain = new SupplierChain("stu");
            XmlNode room = chain.AssertSearchAndPrice("Palm Shore Hotel");
            Assert.StartsWith("1001-STD-" + chain.CheckIn.ToString("yyyyMMdd") + "-2-1|49|", room.Attributes["RoomTypeCode"].Value);

            Assert.Equal(SupplierChain.Price("stu", 120m, 1.0m), SupplierChain.Amount(chain.CheckRates(room)["TotalAmount"]));

            XmlNode booking = chain.Book(room);
            Assert.Matches("^STU-[0-9]{6}$", booking["SupplierRef"].InnerText);
            chain.Cancel(booking);
        }
    }
}
