using System.Linq;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to ASA alone (stubs/suppliers/asa.py), and a hold booking.
    /// ASA has no CheckRates.
    /// </summary>
    public class ASATests
    {
        [Fact]
        public void SearchPriceBookAndCancelAtASA()
        {
            SupplierChain chain = new SupplierChain("asa");
            XmlNode room = chain.AssertSearchAndPrice("Palm Shore Hotel");
            Assert.StartsWith("11AC1001STD|5|", room.Attributes["RoomTypeCode"].Value);

            // A meal type re-filters the search: each hotel at its bed-and-breakfast option's price.
            XmlDocument breakfast = chain.Search("<MealType>BED &amp; BREAKFAST</MealType>");
            Assert.Equal(3, SupplierChain.Stays(breakfast).Length);
            Assert.All(SupplierChain.Stays(breakfast), s => Assert.Equal(SupplierChain.Price("asa", SupplierChain.Hotels.Single(h => h.Name == s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value).Rate, 1.4m), SupplierChain.Amount(s.Attributes["TotalAmount"])));
            // An option is priced for all the rooms: with two rooms too the meal type keeps every hotel.
            SupplierChain rooms = new SupplierChain("asa", 1, 2);
            rooms.Search();
            Assert.Equal(3, SupplierChain.Stays(rooms.Search("<MealType>BED &amp; BREAKFAST</MealType>")).Length);

            XmlNode booking = chain.Book(room);
            Assert.Matches("^ASA-[0-9]{6}[|]1$", booking["SupplierRef"].InnerText);
            chain.Cancel(booking);

            // Deira's code lists two of ASA's cities: its booking reads the rooms of the search's requests.
            SupplierChain deira = new SupplierChain("asa", 3);
            deira.Cancel(deira.Book(SupplierChain.Rooms(deira.Price(deira.Search(), "Palm Shore Hotel"))[0]));
        }

        [Fact]
        public void HoldBookingAnswersTheHoldIdAndItsCancelReleasesIt()
        {
            SupplierChain chain = new SupplierChain("asa");
            XmlNode room = chain.AssertSearchAndPrice("Palm Shore Hotel");

            XmlNode hold = chain.Book(room, "IsHoldBooking=\"true\"", "900001");
            Assert.Matches("^ASA-[0-9]{6}[|]1$", hold["SupplierRef"].InnerText);
            Assert.NotEqual("900001", hold["FileBookingId"].InnerText);

            string cancel = "<HoldBookingId>" + hold["FileBookingId"].InnerText + "</HoldBookingId><IsHoldBooking>true</IsHoldBooking><SupplierRef>5^ASA^" + hold["SupplierRef"].InnerText + "</SupplierRef>";
            Assert.Equal("Success", chain.Cancel(cancel)["CancelStatus"].InnerText);
            Assert.NotEqual("Success", chain.Cancel(cancel)["CancelStatus"].InnerText);
        }
    }
}
