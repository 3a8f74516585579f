/*
 * Each test posts one static-data request through Service.PostXml and checks the answer against
 * the fixed sample data by counts, ids and names. None of them needs a search or a trace id first,
 * so they do not depend on one another.
 */
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// City, landmark, hotel-list and supplier-list jobs, answered from the HSD sample
    /// (stubs/hsd_sample.sql).
    /// </summary>
    public class StaticDataTests
    {
        [Fact]
        public void GetHotelCityAnswersTheMatchingCitiesOnly()
        {
            // The partial name "Dub" must match exactly one city, the one with GTCityId 1; a
            // second match would fail the count below.
            var dubai = Service.PostXml("<GetHotelCityRQ><HotelCity CityName=\"Dub\" /><GeneralInfo UserName=\"agent_all\" Password=\"pw_all\" /></GetHotelCityRQ>");
            Assert.Equal("1", dubai.SelectSingleNode("GetHotelCityRS/HotelCity/GTCityId").InnerText);
            Assert.Equal("United Arab Emirates", dubai.SelectSingleNode("GetHotelCityRS/HotelCity/CountryName").InnerText);
            Assert.Equal(1, dubai.SelectNodes("GetHotelCityRS/HotelCity").Count);

            // A name that matches nothing still has to come back as well-formed XML, only with no
            // HotelCity in it.
            var unknown = Service.PostXml("<GetHotelCityRQ><HotelCity CityName=\"Atlantis\" /><GeneralInfo UserName=\"agent_all\" Password=\"pw_all\" /></GetHotelCityRQ>");
            Assert.Equal(0, unknown.SelectNodes("GetHotelCityRS/HotelCity").Count);
        }

        [Fact]
        public void GetHotelLandmarkAnswersEveryLandmark()
        {
            var landmarks = Service.PostXml("<GetHotelLandmarkRQ />");
            Assert.Equal(6, landmarks.SelectNodes("GetHotelLandmarkRS/Landmark").Count);
            // The XPath selects by the text of the Landmark's GTCityId child element.
            Assert.Equal("Burj Khalifa", landmarks.SelectSingleNode("GetHotelLandmarkRS/Landmark[GTCityId=1]/LandmarkName").InnerText);
        }

        [Fact]
        public void HotelListAnswersTheHotelsOfTheCity()
        {
            // The whole request body is the city id, 2, and the assertion fixes the order in which
            // the two hotels are answered.
            var hotels = Service.PostXml("<HotelList>2</HotelList>");
            Assert.Equal(new[] { "Thames Bridge Hotel", "Camden Lodge" }, new[] { hotels.SelectNodes("HotelList/Hotel/HotelName")[0].InnerText, hotels.SelectNodes("HotelList/Hotel/HotelName")[1].InnerText });
            Assert.Equal(2, hotels.SelectNodes("HotelList/Hotel").Count);
        }

        [Fact]
        public void GetSupplierListAnswersEverySupplier()
        {
            var suppliers = Service.PostXml("<GetSupplierList />");
            Assert.Equal(12, suppliers.SelectNodes("GetSupplierListRS/Supplier").Count);
            // 48 is the source id that SupplierChain.Suppliers gives to "tbo".
            Assert.Equal("48", suppliers.SelectSingleNode("GetSupplierListRS/Supplier[SupplierCode='TBO']/SourceId").InnerText);
        }
    }
}
