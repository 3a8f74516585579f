using System;
using System.Linq;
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
            XmlNode aed = Service.PostXml("<CheckRatesRQ TraceId=\"" + Guid.NewGuid() + "\">" + chain.Stay(room).Replace("\"GBP\"", "\"AED\"") + "</CheckRatesRQ>").DocumentElement;
            Assert.Equal(Math.Round(dirhams * 1.1m, 2), SupplierChain.Amount(aed["TotalAmount"]));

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
            SupplierChain chain = new SupplierChain("tot", checkIn: DateTime.Now.Date.AddDays(2));
            XmlNode room = SupplierChain.Rooms(chain.Price(chain.Search(), "Palm Shore Hotel"))[0];

            XmlNode rates = chain.CheckRates(room);
            XmlNode penalty = Assert.Single(rates.SelectNodes("CancelPolicies/CancelPenalties/CancelPenalty").Cast<XmlNode>());
            Assert.StartsWith(DateTime.Now.Date.ToString("yyyy-MM-dd"), penalty.Attributes["Start"].Value);
            Assert.Equal(SupplierChain.SupplierTotal("tot", 120m, 1.0m), SupplierChain.Amount(penalty["AmountPercent"].Attributes["Amount"]));

            chain.Cancel(chain.Book(room));
        }
    }
}
