using System.Security;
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
            XmlNode adults = Service.PostXml("<HotelBookRQ TraceId=\"" + chain.TraceId + "\"><Rooms><Room TotalAdult=\"2\" TotalChild=\"0\"><Adults>"
                + "<Adult Title=\"Mr\" FirstName=\"John\" LastName=\"Smith\" Age=\"40\" /><Adult Title=\"Mrs\" FirstName=\"Jane\" LastName=\"Smith\" Age=\"38\" /></Adults></Room></Rooms>"
                + "<StayDateRange Start=\"" + chain.CheckIn.ToString("yyyy-MM-dd") + "\" End=\"" + chain.CheckIn.AddDays(SupplierChain.Nights).ToString("yyyy-MM-dd") + "\" />"
                + "<GeneralInfo UserName=\"agent_drn\" Password=\"pw_drn\" RequestedCurrency=\"GBP\" ClientNationality=\"GB\" ClientCountry=\"GB\" />"
                + "<Accommodation HotelId=\"" + SecurityElement.Escape(chain.HotelId) + "\" RoomTypeCode=\"" + SecurityElement.Escape(room.Attributes["RoomTypeCode"].Value)
                + "\" TotalPrice=\"" + room.Attributes["TotalPrice"].Value + "\" /></HotelBookRQ>").SelectSingleNode("HotelBookRS");
            Assert.Equal("Success", adults["Status"].InnerText);
            chain.Cancel(adults);
        }
    }
}
