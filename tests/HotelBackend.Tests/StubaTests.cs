using System;
using System.Globalization;
using System.Xml;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// The chain of the agent mapped to Stuba alone (stubs/suppliers/stuba.py).
    /// </summary>
    public class StubaTests
    {
        [Fact]
        public void SearchPriceCheckRatesBookAndCancelAtStuba()
        {
            string traceId = Guid.NewGuid().ToString();
            SupplierChain.AssertDubaiSearch(SupplierChain.Search("agent_stu", "pw_stu", traceId), 49, 1.05m);

            XmlNode room = SupplierChain.AssertPalmShoreRooms(SupplierChain.Price("agent_stu", "pw_stu", traceId), 49, 1.05m);
            Assert.StartsWith("1001-STD-" + SupplierChain.CheckIn.ToString("yyyyMMdd") + "-2-1|49|", room.Attributes["RoomTypeCode"].Value);

            XmlNode rates = SupplierChain.CheckRates("agent_stu", "pw_stu", traceId, room).SelectSingleNode("CheckRatesRS");
            Assert.Equal("Success", rates["Status"].InnerText);
            Assert.Equal(SupplierChain.WithMarkup(SupplierChain.SupplierTotal(120m, 1.0m, 1.05m)), decimal.Parse(rates["TotalAmount"].InnerText, CultureInfo.InvariantCulture));

            XmlNode booking = SupplierChain.Book("agent_stu", "pw_stu", traceId, room).SelectSingleNode("HotelBookRS");
            Assert.Equal("Success", booking["Status"].InnerText);
            Assert.Matches("^STU-[0-9]{6}$", booking["SupplierRef"].InnerText);
            Assert.Matches("^[0-9]+$", booking["FileBookingId"].InnerText);

            Assert.Equal("Success", SupplierChain.Cancel("agent_stu", "pw_stu", booking["FileBookingId"].InnerText).SelectSingleNode("HotelCancelRQRS/CancelStatus").InnerText);
        }
    }
}
