using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to DOTW alone (stubs/suppliers/dotw.py), and a search the
    /// handler refuses.
    /// </summary>
    public class DOTWTests
    {
        [Fact]
        public void SearchPriceCheckRatesBookAndCancelAtDOTW()
        {
            SupplierChain chain = new SupplierChain("dow");
            XmlNode room = chain.AssertSearchAndPrice("Palm Shore Hotel");
            Assert.StartsWith("0|0|STD|", room.Attributes["RoomTypeCode"].Value);
            Assert.Equal("Free CXL until " + chain.CheckIn.AddDays(-5).ToString("dd/MM/yyyy"), room.Attributes["CnxPolicy"].Value);

            Assert.Equal(SupplierChain.Price("dow", 120m, 1.0m), SupplierChain.Amount(chain.CheckRates(room)["TotalAmount"]));

            XmlNode booking = chain.Book(room);
            Assert.Matches("^DOW-[0-9]{6}$", booking["SupplierRef"].InnerText);
            Assert.Equal("****", BookedPassword(chain.TraceId));
            chain.Cancel(booking);

            // Two rooms booked with no check of their rates first.
            SupplierChain two = new SupplierChain("dow", 1, 2);
            two.Book(SupplierChain.Rooms(two.Price(two.Search(), "Creek View Inn"))[0]);
        }

        /// <summary>
        /// The password of the supplier request in the booking record of the trace, which the service
        /// appends, off the request thread, to the daily booking log (ddMMyy.xml) of the run folder.
        /// </summary>
        static string BookedPassword(string traceId)
        {
            Regex record = new Regex(Regex.Escape("|" + traceId + "|DOTW|") + "[^<]*<customer><username>[^<]*</username><password>([^<]*)</password>");
            for (int i = 0; i < 50; i++, System.Threading.Thread.Sleep(100))
                foreach (string log in Directory.GetFiles(Service.RunFolder, "??????.xml"))
                {
                    Match match = record.Match(File.ReadAllText(log));
                    if (match.Success)
                        return match.Groups[1].Value;
                }
            return null;
        }

        [Fact]
        public void AWeekWithNoFreeCancellationRuleIsPricedAtDOTW()
        {
            // The stand-in lists no free rule for a stay of seven nights, only the charge from its
            // deadline.
            string traceId = Guid.NewGuid().ToString();
            DateTime checkIn = DateTime.Now.Date.AddDays(30);
            string policy = "Free CXL until " + checkIn.AddDays(-5).ToString("dd/MM/yyyy");
            XmlNode stay = SupplierChain.Stays(Service.PostXml(Service.SearchRequest("agent_dow", "pw_dow", 1, checkIn, 7, "Search", null, traceId)))
                .First(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == "Palm Shore Hotel");
            Assert.Equal(policy, stay.SelectSingleNode("BasicPropertyInfo/@CnxPolicy").Value);

            string hotelId = stay.SelectSingleNode("BasicPropertyInfo/@HotelCode").Value;
            XmlNode[] rooms = SupplierChain.Rooms(Service.PostXml(Service.SearchRequest("agent_dow", "pw_dow", 1, checkIn, 7, "Price", hotelId, traceId)));
            Assert.Equal(2, rooms.Length);
            Assert.All(rooms, r => Assert.Equal(policy, r.Attributes["CnxPolicy"].Value));
        }

        [Fact]
        public void SearchCheckingInYesterdayIsRefused()
        {
            XmlDocument search = new SupplierChain("dow", checkIn: DateTime.Now.Date.AddDays(-1)).Search();
            Assert.Equal("Invalid Request. Check in date must be greater then today.", search.SelectSingleNode("HotelSearchRS/Error/Error/Error/@ShortText").Value);
            Assert.Null(search.SelectSingleNode("HotelSearchRS/HotelStays"));
        }
    }
}
