using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to Lantenix alone, answered by its stand-in (stubs/suppliers/lantenix.py).
    /// Lantenix has no CheckRates.
    /// </summary>
    public class LantenixTests
    {
        [Fact]
        public void DubaiIsSearchedPricedBookedAndCancelled()
        {
            SupplierChain chain = new SupplierChain("drn");
            XmlNode room = chain.AssertSearchAndPrice("Creek View Inn");

            XmlNode booking = chain.Book(room);
            Assert.Matches("^DRN-[0-9]{6}$", booking["SupplierRef"].InnerText);
            chain.Cancel(booking);

            // A room of adults alone may leave out its Childs.
            XmlNode adults = Service.PostXml("<HotelBookRQ TraceId=\"" + chain.TraceId + "\">" + chain.Stay(room).Replace("<Childs />", "") + "</HotelBookRQ>").SelectSingleNode("HotelBookRS");
            Assert.Equal("Success", adults["Status"].InnerText);
            chain.Cancel(adults);
        }
    }
}
