using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to TBO alone, answered by its stand-in (stubs/suppliers/tbo.py).
    /// Its booking carries the customer's address; a second chain books two rooms, the second with a
    /// child, which the rate check prices anew.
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

            string address = "<CustomerAddress><AddressLines><AddressLine>Flat 2 &amp; 3, High Street</AddressLine></AddressLines><CityName>London</CityName>"
                + "<PostalCode>N1 1AA</PostalCode><Country>GB</Country><Province>London</Province></CustomerAddress>";
            XmlNode booking = chain.Book(room, extra: address);
            Assert.Matches("^TBO-[0-9]{6}$", booking["SupplierRef"].InnerText);
            Assert.Equal(2, booking.SelectNodes("CancelPolicies/CancelPenalties/CancelPenalty").Count);
            chain.Cancel(booking);

            // Two rooms, the second with a child: the rate check charges the child 10.00 a night,
            // a price change whose rooms the booking sends.
            SupplierChain two = new SupplierChain("tbo", 1, 2);
            XmlNode rooms = SupplierChain.Rooms(two.Price(two.AssertSearch(two.Search()), "Creek View Inn"))[0];
            decimal total = SupplierChain.SupplierTotal("tbo", 60m, 1.0m, 2) + 10m * SupplierChain.Nights;
            Assert.Equal(decimal.Round(total + total * 10 / 100, 2), SupplierChain.Amount(two.CheckRates(rooms)["TotalAmount"]));
            two.Book(rooms, extra: address);
        }
    }
}
