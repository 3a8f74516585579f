using System;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to DOTW alone (stubs/suppliers/dotw.py), and a search the
    /// handler refuses.
    /// </summary>
    public class DOTWTests
    {
        [Fact]
        public void SearchPriceCheckRatesBookAndCancelAtDOTW()
        {
            SupplierChain chain = new SupplierChain("dow");
            XmlNode room = chain.AssertSearchAndPrice("Palm Shore Hotel");
            Assert.StartsWith("0|0|STD|", room.Attributes["RoomTypeCode"].Value);
            Assert.Equal("Free CXL until " + chain.CheckIn.AddDays(-5).ToString("dd/MM/yyyy"), room.Attributes["CnxPolicy"].Value);

            Assert.Equal(SupplierChain.Price("dow", 120m, 1.0m), SupplierChain.Amount(chain.CheckRates(room)["TotalAmount"]));

            XmlNode booking = chain.Book(room);
            Assert.Matches("^DOW-[0-9]{6}$", booking["SupplierRef"].InnerText);
            chain.Cancel(booking);
        }

        [Fact]
        public void SearchCheckingInYesterdayIsRefused()
        {
            XmlDocument search = new SupplierChain("dow").Search(checkIn: DateTime.Now.Date.AddDays(-1));
            Assert.Equal("Invalid Request. Check in date must be greater then today.", search.SelectSingleNode("HotelSearchRS/Error/Error/Error/@ShortText").Value);
            Assert.Null(search.SelectSingleNode("HotelSearchRS/HotelStays"));
        }
    }
}
