using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// Requests the handler answers without the back office or the database.
    /// </summary>
    public class HandlerTests
    {
        [Fact]
        public void BlankAndMalformedRequestsAnswerTheErrorResponse()
        {
            var blank = Service.PostXml("");
            Assert.Equal("Request is blank", blank.SelectSingleNode("HotelSearchRS/Error/Error/Error/@ShortText").InnerText);
            Assert.Equal("00000000-0000-0000-0000-000000000000", blank.SelectSingleNode("HotelSearchRS/Error/Error/Error/@RecordID").InnerText);

            var malformed = Service.PostXml("<HotelSearchRQ EchoToken=\"Search\">");
            Assert.NotEmpty(malformed.SelectSingleNode("HotelSearchRS/Error/Error/Error/@ShortText").InnerText);
            Assert.Matches("^[0-9a-f-]{36}$", malformed.SelectSingleNode("HotelSearchRS/Error/Error/Error/@RecordID").InnerText);
        }

        [Fact]
        public void DeleteClearsTheCachedAgents()
        {
            Assert.Equal("File Deleted", Service.Post("<Delete><Type>agent</Type></Delete>"));
        }
    }
}
