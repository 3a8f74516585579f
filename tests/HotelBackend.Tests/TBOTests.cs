using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to TBO alone, answered by its stand-in (stubs/suppliers/tbo.py).
    /// Its booking carries the customer's address.
    /// </summary>
    public class TBOTests
    {
        [Fact]
        public void DubaiIsSearchedPricedRateCheckedBookedAndCancelled()
        {
            SupplierChain chain = new SupplierChain("tbo");
            XmlNode room = chain.AssertSearchAndPrice("Desert Rose Suites");
            // The cancellation and the no-show penalty.
            Assert.Equal(2, chain.CheckRates(room).SelectNodes("CancelPolicies/CancelPenalties/CancelPenalty").Count);

            XmlNode booking = chain.Book(room, extra: "<CustomerAddress><AddressLines><AddressLine>Flat 2 &amp; 3, High Street</AddressLine></AddressLines><CityName>London</CityName>"
                + "<PostalCode>N1 1AA</PostalCode><Country>GB</Country><Province>London</Province></CustomerAddress>");
            Assert.Matches("^TBO-[0-9]{6}$", booking["SupplierRef"].InnerText);
            Assert.Equal(2, booking.SelectNodes("CancelPolicies/CancelPenalties/CancelPenalty").Count);
            chain.Cancel(booking);
        }
    }
}
