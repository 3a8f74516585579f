using System;
using System.Linq;
using System.Security;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to TotalStay alone (stubs/suppliers/totalstay.py). Its booking
    /// needs the price check of the same trace. The supplier sends a cancellation band a day from the
    /// free-cancellation day (three days before arrival), each charging the stay, and none after that day.
    /// </summary>
    public class TotalStayTests
    {
        [Fact]
        public void SearchPriceCheckRatesBookAndCancelAtTotalStay()
        {
            SupplierChain chain = new SupplierChain("tot");
            XmlNode room = chain.AssertSearchAndPrice("Palm Shore Hotel");
            Assert.StartsWith("100101|", room.Attributes["RoomTypeCode"].Value);

            // Dirhams, which the supplier does not sell in: its pounds are converted.
            decimal dirhams = Math.Round(SupplierChain.SupplierTotal("tot", 120m, 1.0m) * 4.6m, 2);
            Assert.Equal(Math.Round(dirhams * 1.1m, 2), SupplierChain.Amount(Post("CheckRatesRQ", Guid.NewGuid().ToString(), chain.HotelId, room, chain.CheckIn, "AED")["TotalAmount"]));

            XmlNode rates = chain.CheckRates(room);
            Assert.Equal(SupplierChain.Price("tot", 120m, 1.0m), SupplierChain.Amount(rates["TotalAmount"]));
            // The three bands, two days earlier (the agent's prepayment deadline), are one penalty.
            XmlNode penalty = Assert.Single(rates.SelectNodes("CancelPolicies/CancelPenalties/CancelPenalty").Cast<XmlNode>());
            Assert.StartsWith(chain.CheckIn.AddDays(-5).ToString("yyyy-MM-dd"), penalty.Attributes["Start"].Value);
            Assert.StartsWith(chain.CheckIn.AddDays(-2).ToString("yyyy-MM-dd"), penalty.Attributes["End"].Value);
            Assert.Equal(SupplierChain.SupplierTotal("tot", 120m, 1.0m), SupplierChain.Amount(penalty["AmountPercent"].Attributes["Amount"]));

            XmlNode booking = chain.Book(room);
            Assert.Matches("^TOT-[0-9]{6}$", booking["SupplierRef"].InnerText);
            chain.Cancel(booking);
            // The supplier refuses a second cancel, and the answer says so.
            XmlNode again = chain.Cancel("<FileBookingId>" + booking["FileBookingId"].InnerText + "</FileBookingId>");
            Assert.Equal("Fail", again["CancelStatus"].InnerText);
            Assert.Contains("<CancelStatus>Fail</CancelStatus>", again["ErrorMsg"].InnerText);
        }

        [Fact]
        public void AStayPastTheFreeCancellationDayIsCheckedAndBooked()
        {
            // Two days ahead the supplier sends no band: the stay is charged from today.
            SupplierChain chain = new SupplierChain("tot");
            DateTime checkIn = DateTime.Now.Date.AddDays(2);
            string hotelId = SupplierChain.Stays(chain.Search(checkIn: checkIn)).Single(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == "Palm Shore Hotel")
                .SelectSingleNode("BasicPropertyInfo/@HotelCode").Value;
            XmlNode room = SupplierChain.Rooms(Service.PostXml(Service.SearchRequest("agent_tot", "pw_tot", 1, checkIn, SupplierChain.Nights, "Price", hotelId, chain.TraceId)))[0];

            XmlNode rates = Post("CheckRatesRQ", chain.TraceId, hotelId, room, checkIn);
            Assert.Equal("Success", rates["Status"].InnerText);
            XmlNode penalty = Assert.Single(rates.SelectNodes("CancelPolicies/CancelPenalties/CancelPenalty").Cast<XmlNode>());
            Assert.StartsWith(DateTime.Now.Date.ToString("yyyy-MM-dd"), penalty.Attributes["Start"].Value);
            Assert.Equal(SupplierChain.SupplierTotal("tot", 120m, 1.0m), SupplierChain.Amount(penalty["AmountPercent"].Attributes["Amount"]));

            XmlNode booking = Post("HotelBookRQ", chain.TraceId, hotelId, room, checkIn);
            Assert.Equal("Success", booking["Status"].InnerText);
            chain.Cancel(booking);
        }

        /// <summary>
        /// The CheckRatesRQ or HotelBookRQ (root) of agent_tot for two adults in the priced room of
        /// the hotel, checking in on checkIn, in currency.
        /// </summary>
        static XmlNode Post(string root, string traceId, string hotelId, XmlNode room, DateTime checkIn, string currency = "GBP")
        {
            return Service.PostXml("<" + root + " TraceId=\"" + traceId + "\"><Rooms><Room TotalAdult=\"2\" TotalChild=\"0\"><Adults>"
                + "<Adult Title=\"Mr\" FirstName=\"John\" LastName=\"Smith\" Age=\"40\" /><Adult Title=\"Mrs\" FirstName=\"Jane\" LastName=\"Smith\" Age=\"38\" />"
                + "</Adults><Childs /></Room></Rooms><StayDateRange Start=\"" + checkIn.ToString("yyyy-MM-dd") + "\" End=\"" + checkIn.AddDays(SupplierChain.Nights).ToString("yyyy-MM-dd") + "\" />"
                + "<GeneralInfo UserName=\"agent_tot\" Password=\"pw_tot\" RequestedCurrency=\"" + currency + "\" ClientNationality=\"GB\" ClientCountry=\"GB\" />"
                + "<Accommodation HotelId=\"" + SecurityElement.Escape(hotelId) + "\" RoomTypeCode=\"" + SecurityElement.Escape(room.Attributes["RoomTypeCode"].Value)
                + "\" TotalPrice=\"" + room.Attributes["TotalPrice"].Value + "\" /></" + root + ">").DocumentElement;
        }
    }
}
