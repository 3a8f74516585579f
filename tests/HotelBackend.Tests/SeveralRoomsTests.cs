using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// Two rooms, the second for an adult and a child of 9, at the suppliers that read a room's
    /// occupancy or combine several rooms in one room code: DOTW, HotelsPro (search and price),
    /// RateHawk, Lanvano, YouTravel and Olympia.
    /// </summary>
    public class SeveralRoomsTests
    {
        [Fact]
        public void TwoRoomsWithAChildAreSearchedPricedAndBookedAtEverySupplier()
        {
            foreach (string agent in new[] { "dow", "pro", "rhk", "mik", "utr", "olm" })
            {
                // Every room is priced: the cheapest offer is two standard rooms.
                SupplierChain chain = new SupplierChain(agent, 1, 2);
                XmlDocument price = chain.Price(chain.AssertSearch(chain.Search()), "Creek View Inn");
                XmlNode room = SupplierChain.Rooms(price)[0];
                Assert.Equal(SupplierChain.Price(agent, 60m, 1.0m, 2), SupplierChain.Amount(room.Attributes["TotalPrice"]));

                if (agent == "dow" || agent == "utr" || agent == "olm")
                    chain.CheckRates(room);
                if (agent != "pro")
                    chain.Book(room);
            }
        }
    }
}
