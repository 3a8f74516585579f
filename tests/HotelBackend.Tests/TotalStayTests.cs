using System;
using System.Globalization;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to TotalStay alone (stubs/suppliers/totalstay.py). Its booking
    /// needs the price check of the same trace.
    /// </summary>
    public class TotalStayTests
    {
        [Fact]
        public void SearchPriceCheckRatesBookAndCancelAtTotalStay()
        {
            string traceId = Guid.NewGuid().ToString();
            SupplierChain.AssertDubaiSearch(SupplierChain.Search("agent_tot", "pw_tot", traceId), 39, 1.09m);

            XmlNode room = SupplierChain.AssertPalmShoreRooms(SupplierChain.Price("agent_tot", "pw_tot", traceId), 39, 1.09m);
            Assert.StartsWith("100101|", room.Attributes["RoomTypeCode"].Value);

            XmlNode rates = SupplierChain.CheckRates("agent_tot", "pw_tot", traceId, room).SelectSingleNode("CheckRatesRS");
            Assert.Equal("Success", rates["Status"].InnerText);
            Assert.Equal(SupplierChain.WithMarkup(SupplierChain.SupplierTotal(120m, 1.0m, 1.09m)), decimal.Parse(rates["TotalAmount"].InnerText, CultureInfo.InvariantCulture));

            XmlNode booking = SupplierChain.Book("agent_tot", "pw_tot", traceId, room).SelectSingleNode("HotelBookRS");
            Assert.Equal("Success", booking["Status"].InnerText);
            Assert.Matches("^TOT-[0-9]{6}$", booking["SupplierRef"].InnerText);
            Assert.Matches("^[0-9]+$", booking["FileBookingId"].InnerText);

            Assert.Equal("Success", SupplierChain.Cancel("agent_tot", "pw_tot", booking["FileBookingId"].InnerText).SelectSingleNode("HotelCancelRQRS/CancelStatus").InnerText);
        }
    }
}
