using System;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to Lanvano alone, answered by its stand-in (stubs/suppliers/lanvano.py).
    /// Lanvano has no CheckRates and is searched only for a check-in more than three days away.
    /// </summary>
    public class LanvanoTests
    {
        [Fact]
        public void LondonIsSearchedPricedBookedAndCancelled()
        {
            SupplierChain chain = new SupplierChain("mik", 2);
            XmlNode room = chain.AssertSearchAndPrice("Camden Lodge");

            XmlNode booking = chain.Book(room);
            Assert.Matches("^MIK-[0-9]{6}$", booking["SupplierRef"].InnerText);
            chain.Cancel(booking);
        }

        [Fact]
        public void ACheckInThreeDaysAwayIsNotSearched()
        {
            XmlDocument answer = new SupplierChain("mik", 2).Search(checkIn: DateTime.Now.Date.AddDays(3));
            Assert.Equal("No Record Found!", answer.SelectSingleNode("ErrorRS/Error/ShortText").InnerText);
        }
    }
}
