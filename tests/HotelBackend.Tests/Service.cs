using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;

// One request at a time, as one user: the service runs a pool thread per supplier for each search.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HotelBackend.Tests
{
    /// <summary>
    /// The running service (scripts/start.sh): a request is POSTed as a user would post it.
    /// </summary>
    public static class Service
    {
        public const string Url = "http://127.0.0.1:8740/Service1.svc/GetData";

        /// <summary>
        /// The run folder of scripts/start.sh (RUN, else the project's .run), which holds the logs.
        /// </summary>
        public static readonly string RunFolder = Environment.GetEnvironmentVariable("RUN") ?? Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../.run"));

        /// <summary>
        /// The handler's answer: the text of GetDataResponse/GetDataResult.
        /// </summary>
        public static string Post(string request)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "text/xml";
                return XDocument.Parse(client.UploadString(Url, request)).Root.Value;
            }
        }

        /// <summary>
        /// The answer loaded as XML.
        /// </summary>
        public static XmlDocument PostXml(string request)
        {
            XmlDocument answer = new XmlDocument();
            answer.LoadXml(Post(request));
            return answer;
        }

        /// <summary>
        /// A search (or, with a hotel, a price) of the city for two adults (PaxCode 10) of Great
        /// Britain, and with two rooms an adult and a child of 9 (PaxCode 8) in the second, star
        /// ratings 1 to 5, checking in on checkIn (else 30 days from today); extra is added to Request.
        /// </summary>
        public static string SearchRequest(string userName, string password, int gtCityId, DateTime? checkIn = null, int nights = 2, string echoToken = "Search", string hotelId = null, string traceId = null, string extra = "", int rooms = 1)
        {
            DateTime start = checkIn ?? DateTime.Now.Date.AddDays(30);
            return "<HotelSearchRQ EchoToken=\"" + echoToken + "\"" + (traceId == null ? "" : " TraceId=\"" + traceId + "\"") + "><Request><HotelCity GTCityId=\"" + gtCityId + "\" />"
                + "<Rooms><Room><GuestCounts><GuestCount PaxCode=\"10\" Count=\"2\" /></GuestCounts></Room>"
                + (rooms > 1 ? "<Room><GuestCounts><GuestCount PaxCode=\"10\" Count=\"1\" /><GuestCount PaxCode=\"8\" Count=\"1\" Age=\"9\" /></GuestCounts></Room>" : "") + "</Rooms>"
                + "<StayDateRange Start=\"" + start.ToString("yyyy-MM-dd") + "\" End=\"" + start.AddDays(nights).ToString("yyyy-MM-dd") + "\" />"
                + "<Rating MinRating=\"1\" MaxRating=\"5\" />" + (hotelId == null ? "" : "<HotelRef HotelId=\"" + System.Security.SecurityElement.Escape(hotelId) + "\" />") + extra
                + "</Request><GeneralInfo UserName=\"" + userName + "\" Password=\"" + password + "\" ClientNationality=\"GB\" ClientCountry=\"GB\" RequestedCurrency=\"GBP\" /></HotelSearchRQ>";
        }
    }
}
