using System;
using System.Linq;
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
        public void ACheckInFourDaysAwayIsPricedNonRefundableWithItsChargesInTheRequestedCurrency()
        {
            // The first night's charge has begun, the full stay's (a fixed amount) begins tomorrow
            // (it replaces the first, it doesn't add to it); in dirhams every charge is converted, as
            // the prices are.
            string traceId = Guid.NewGuid().ToString(), request = Service.SearchRequest("agent_mik", "pw_mik", 2, DateTime.Now.Date.AddDays(4), traceId: traceId).Replace("\"GBP\"", "\"AED\"");
            string hotelId = SupplierChain.Stays(Service.PostXml(request)).Single(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == "Camden Lodge").SelectSingleNode("BasicPropertyInfo/@HotelCode").Value;
            XmlNode[] rooms = SupplierChain.Rooms(Service.PostXml(request.Replace("EchoToken=\"Search\"", "EchoToken=\"Price\"").Replace("</Request>", "<HotelRef HotelId=\"" + hotelId + "\" /></Request>")));
            Assert.Equal(2, rooms.Length);
            Assert.Equal("Non Refundable", rooms[0].Attributes["CnxPolicy"].Value);
            decimal stay = SupplierChain.SupplierTotal("mik", 80m, 1.0m);
            Assert.Equal(new[] { (DateTime.Now.Date, stay / SupplierChain.Nights * 4.6m), (DateTime.Now.Date.AddDays(1), stay * 4.6m) },
                rooms[0].SelectNodes("CancelPolicies/CancelPenalties/CancelPenalty").Cast<XmlNode>().Select(c => (DateTime.Parse(c.Attributes["Start"].Value), SupplierChain.Amount(c.SelectSingleNode("AmountPercent/@Amount")))));
        }

        [Fact]
        public void ACheckInThreeDaysAwayIsNotSearched()
        {
            XmlDocument answer = new SupplierChain("mik", 2, checkIn: DateTime.Now.Date.AddDays(3)).Search();
            Assert.Equal("No Record Found!", answer.SelectSingleNode("ErrorRS/Error/ShortText").InnerText);
        }
    }
}
