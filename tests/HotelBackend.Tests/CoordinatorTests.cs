using System.Linq;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// How the coordinator merges the searches of two suppliers that answer the same hotels: the
    /// agent agent_dow_tot (stubs/backoffice.json) is mapped to DOTW (factor 1.04) and TotalStay
    /// (factor 1.09).
    /// </summary>
    public class CoordinatorTests
    {
        [Fact]
        public void SearchKeepsTheCheaperOfferPerHotelOrBothAndFiltersTheMealOfTheSavedSearch()
        {
            // The cheaper supplier per hotel name, marked up on TotalAmount.
            SupplierChain chain = new SupplierChain("dow_tot");
            chain.AssertSearch(chain.Search(), "dow");

            // With AllSupplier both offers of every hotel, each marked up.
            XmlDocument all = new SupplierChain("dow_tot").Search("<AllSupplier>true</AllSupplier>");
            Assert.Equal(6, SupplierChain.Stays(all).Length);
            foreach (var hotel in SupplierChain.Hotels.Where(h => h.City == 1))
            {
                XmlNode[] stays = SupplierChain.Stays(all).Where(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == hotel.Name).ToArray();
                Assert.Equal(new[] { "16", "39" }, stays.Select(s => s.Attributes["SourceId"].Value).OrderBy(s => s));
                Assert.Equal(new[] { "dow", "tot" }.Select(s => SupplierChain.Price(s, hotel.Rate, 1.0m)), stays.Select(s => SupplierChain.Amount(s.Attributes["TotalAmount"])).OrderBy(a => a));
            }

            // A meal type re-filters the first search: the cheapest bed-and-breakfast room per hotel.
            XmlDocument breakfast = chain.Search("<MealType>BED &amp; BREAKFAST</MealType>");
            Assert.Equal(3, SupplierChain.Stays(breakfast).Length);
            foreach (var hotel in SupplierChain.Hotels.Where(h => h.City == 1))
            {
                XmlNode stay = SupplierChain.Stays(breakfast).Single(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == hotel.Name);
                Assert.Equal("16", stay.Attributes["SourceId"].Value);
                Assert.Equal(hotel.Id + "|" + hotel.Id + "|BED & BREAKFAST", stay.SelectSingleNode("BasicPropertyInfo/@HotelCode").Value);
                Assert.Equal(SupplierChain.Price("dow", hotel.Rate, 1.4m), SupplierChain.Amount(stay.Attributes["TotalAmount"]));
            }
        }
    }
}
