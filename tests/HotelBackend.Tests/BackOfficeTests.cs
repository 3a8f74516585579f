/*
 * Posts requests to the running service through the Service helpers and checks answers that depend
 * on the back office's agent data: a wrong password, the supplier id mapped to a source id, and a
 * booking by an agent without booking rights.
 */
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// Jobs that rest on the back office (the MyHubService stand-in and stubs/backoffice.json).
    /// </summary>
    public class BackOfficeTests
    {
        [Fact]
        public void SearchWithAWrongPasswordAnswersInvalidCredential()
        {
            var answer = Service.PostXml(Service.SearchRequest("agent_all", "wrong", 1));
            // Even a search's credential error comes back in the HotelSearchRS error tree, three
            // Error levels deep.
            Assert.Equal("Invalid Credential.", answer.SelectSingleNode("HotelSearchRS/Error/Error/Error/@ShortText").Value);
        }

        [Fact]
        public void GetSupplierIdBySourceIdAnswersTheMappedSupplierId()
        {
            // The answer is the bare mapped id as text, so it is compared as a string.
            Assert.Equal("516", Service.Post("<GetSupplierIdBySourceId AgentId=\"1\" SourceId=\"16\" />"));
        }

        [Fact]
        public void BookingByAnAgentNotAllowedToBookIsRefused()
        {
            // No search priced this room; the test expects the rights refusal and no other error.
            var answer = Service.PostXml("<HotelBookRQ TraceId=\"t-nobook\"><GeneralInfo UserName=\"agent_nobook\" Password=\"pw_nobook\" />"
                + "<Accommodation HotelId=\"1001|1001\" RoomTypeCode=\"STD|16|MTIw\" /></HotelBookRQ>");
            Assert.Equal("Sorry! This booking cannot be processed because your account do not have sufficient rights.", answer.SelectSingleNode("HotelSearchRS/Error/Error/Error/@ShortText").Value);
        }
    }
}
