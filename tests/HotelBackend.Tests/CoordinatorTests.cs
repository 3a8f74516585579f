using System;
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
            string traceId = Guid.NewGuid().ToString();
            SupplierChain.AssertDubaiSearch(SupplierChain.Search("agent_dow_tot", "pw_dow_tot", traceId), 16, 1.04m);

            // With AllSupplier both offers of every hotel, each marked up.
            XmlDocument all = SupplierChain.Search("agent_dow_tot", "pw_dow_tot", Guid.NewGuid().ToString(), "<AllSupplier>true</AllSupplier>");
            Assert.Equal(6, all.SelectNodes("HotelSearchRS/HotelStays/HotelStay").Count);
            foreach (var hotel in SupplierChain.DubaiHotels)
            {
                XmlNodeList stays = all.SelectNodes("HotelSearchRS/HotelStays/HotelStay[BasicPropertyInfo/@HotelName='" + hotel.Value.Key + "']");
                Assert.Equal(new[] { "16", "39" }, stays.Cast<XmlNode>().Select(s => s.Attributes["SourceId"].Value).OrderBy(s => s));
                Assert.Equal(new[] { 1.04m, 1.09m }.Select(f => SupplierChain.WithMarkup(SupplierChain.SupplierTotal(hotel.Value.Value, 1.0m, f))),
                    stays.Cast<XmlNode>().Select(s => SupplierChain.Amount(s, "TotalAmount")).OrderBy(a => a));
            }

            // A meal type re-filters the first search: the cheapest bed-and-breakfast room per hotel.
            XmlDocument breakfast = SupplierChain.Search("agent_dow_tot", "pw_dow_tot", traceId, "<MealType>BED &amp; BREAKFAST</MealType>");
            Assert.Equal(3, breakfast.SelectNodes("HotelSearchRS/HotelStays/HotelStay").Count);
            foreach (var hotel in SupplierChain.DubaiHotels)
            {
                XmlNode stay = breakfast.SelectSingleNode("HotelSearchRS/HotelStays/HotelStay[BasicPropertyInfo/@HotelName='" + hotel.Value.Key + "']");
                Assert.Equal("16", stay.Attributes["SourceId"].Value);
                Assert.Equal(hotel.Key + "|" + hotel.Key + "|BED & BREAKFAST", stay.SelectSingleNode("BasicPropertyInfo/@HotelCode").Value);
                Assert.Equal(SupplierChain.WithMarkup(SupplierChain.SupplierTotal(hotel.Value.Value, 1.4m, 1.04m)), SupplierChain.Amount(stay, "TotalAmount"));
            }
        }
    }
}
