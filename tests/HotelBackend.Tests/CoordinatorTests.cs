using System.Linq;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// How the coordinator merges the searches of two suppliers that answer the same hotels (with
    /// AllSupplier, every offer is kept: AllSuppliersTests): the
    /// agent agent_dow_tot (stubs/backoffice.json) is mapped to DOTW (factor 1.04) and TotalStay
    /// (factor 1.09).
    /// </summary>
    public class CoordinatorTests
    {
        [Fact]
        public void SearchKeepsTheCheaperOfferPerHotelAndFiltersTheMealOfTheSavedSearch()
        {
            // The cheaper supplier per hotel name, marked up on TotalAmount.
            SupplierChain chain = new SupplierChain("dow_tot");
            chain.AssertSearch(chain.Search(), "dow");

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
