using System.Linq;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// One search by the agent mapped to every supplier (agent_all), with AllSupplier: the
    /// coordinator keeps every supplier's offer of a hotel, and a Price of one hotel asks every
    /// supplier that offered it (by the hotel name saved under the search's trace id) and merges
    /// their rooms.
    /// </summary>
    public class AllSuppliersTests
    {
        [Fact]
        public void DubaiIsAnsweredByEverySupplierAndAPriceMergesTheCheapestRoomOfEachKind()
        {
            // Every supplier serves Dubai 30 days ahead: Lanvano needs a check-in more than three
            // days away, Lantenix a city of the United Arab Emirates.
            string[] all = SupplierChain.Suppliers.Values.Select(s => s.SourceId.ToString()).OrderBy(s => s).ToArray();
            SupplierChain chain = new SupplierChain("all");
            XmlDocument search = chain.Search("<AllSupplier>true</AllSupplier>");
            foreach (var hotel in SupplierChain.Hotels.Where(h => h.City == 1))
            {
                XmlNode[] stays = SupplierChain.Stays(search).Where(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == hotel.Name).ToArray();
                Assert.Equal(all, stays.Select(s => s.Attributes["SourceId"].Value).OrderBy(s => s));
                Assert.All(stays, s => Assert.Equal(SupplierChain.Price(SupplierChain.Supplier(s.Attributes["SourceId"].Value), hotel.Rate, 1.0m),
                    SupplierChain.Amount(s.Attributes["TotalAmount"])));
            }

            // The Price asks every supplier that offered the hotel's name, then keeps the cheapest
            // room per RoomType and CnxPolicy (Coordinator.ThreadSearch). So the rooms of DOTW and
            // HotelsPro give way to ASA's ("Free CXL until" the same day), those of RateHawk, Olympia
            // and Lanvano to WebbedsSunHotels', and those of TotalStay and YouTravel to TBO's (no
            // policy), which prices its own code of the hotel, not the request's (ASA's).
            XmlDocument price = chain.Price(search, "Palm Shore Hotel", "<AllSupplier>true</AllSupplier>");
            Assert.Equal("Palm Shore Hotel", price.SelectSingleNode("HotelRoomRS/@HotelName").Value);
            Assert.Equal(new[] { "27", "48", "49", "5", "93" }, SupplierChain.Rooms(price).Select(SupplierChain.SourceId).Distinct().OrderBy(s => s));
            Assert.All(SupplierChain.Rooms(price), r => Assert.Contains(SupplierChain.Amount(r.Attributes["TotalPrice"]),
                new[] { 1.0m, 1.4m }.Select(f => SupplierChain.Price(SupplierChain.Supplier(SupplierChain.SourceId(r)), 120m, f))));
        }
    }
}
