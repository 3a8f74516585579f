using System;
using System.Linq;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to Olympia alone, answered by its stand-in (stubs/suppliers/olympia.py).
    /// </summary>
    public class OlympiaTests
    {
        [Fact]
        public void LondonIsSearchedPricedRateCheckedBookedAndCancelled()
        {
            SupplierChain chain = new SupplierChain("olm", 2);
            XmlNode room = chain.AssertSearchAndPrice("Thames Bridge Hotel");
            chain.CheckRates(room);

            XmlNode booking = chain.Book(room);
            Assert.Matches("^OLM-[0-9]{6}$", booking["SupplierRef"].InnerText);
            chain.Cancel(booking);

            // In AED (GBP 1 = AED 4.6) the hotel's cheapest room costs its GBP price converted once.
            string traceId = Guid.NewGuid().ToString();
            Func<string, string, XmlDocument> inAed = (echoToken, hotelId) => Service.PostXml(
                Service.SearchRequest("agent_olm", "pw_olm", 2, null, SupplierChain.Nights, echoToken, hotelId, traceId).Replace("\"GBP\"", "\"AED\""));
            XmlNode stay = SupplierChain.Stays(inAed("Search", null)).Single(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == "Thames Bridge Hotel");
            XmlDocument price = inAed("Price", stay.SelectSingleNode("BasicPropertyInfo/@HotelCode").Value);
            Assert.Equal(Math.Round(SupplierChain.Price("olm", 150m, 1.0m) * 4.6m, 2), SupplierChain.Amount(SupplierChain.Rooms(price)[0].Attributes["TotalPrice"]));
        }
    }
}
