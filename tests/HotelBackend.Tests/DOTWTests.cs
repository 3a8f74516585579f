using System;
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
            string traceId = Guid.NewGuid().ToString();
            SupplierChain.AssertDubaiSearch(SupplierChain.Search("agent_dow", "pw_dow", traceId), 16, 1.04m);

            XmlNode room = SupplierChain.AssertPalmShoreRooms(SupplierChain.Price("agent_dow", "pw_dow", traceId), 16, 1.04m);
            Assert.StartsWith("0|0|STD|", room.Attributes["RoomTypeCode"].Value);
            Assert.Equal("Free CXL until " + SupplierChain.CheckIn.AddDays(-5).ToString("dd/MM/yyyy"), room.Attributes["CnxPolicy"].Value);

            XmlNode rates = SupplierChain.CheckRates("agent_dow", "pw_dow", traceId, room).SelectSingleNode("CheckRatesRS");
            Assert.Equal("Success", rates["Status"].InnerText);
            Assert.Equal(SupplierChain.WithMarkup(SupplierChain.SupplierTotal(120m, 1.0m, 1.04m)), decimal.Parse(rates["TotalAmount"].InnerText, System.Globalization.CultureInfo.InvariantCulture));

            XmlNode booking = SupplierChain.Book("agent_dow", "pw_dow", traceId, room).SelectSingleNode("HotelBookRS");
            Assert.Equal("Success", booking["Status"].InnerText);
            Assert.Matches("^DOW-[0-9]{6}$", booking["SupplierRef"].InnerText);
            Assert.Matches("^[0-9]+$", booking["FileBookingId"].InnerText);

            Assert.Equal("Success", SupplierChain.Cancel("agent_dow", "pw_dow", booking["FileBookingId"].InnerText).SelectSingleNode("HotelCancelRQRS/CancelStatus").InnerText);
        }

        [Fact]
        public void SearchCheckingInYesterdayIsRefused()
        {
            XmlDocument search = SupplierChain.Search("agent_dow", "pw_dow", Guid.NewGuid().ToString(), checkIn: DateTime.Now.Date.AddDays(-1));
            Assert.Equal("Invalid Request. Check in date must be greater then today.", search.SelectSingleNode("HotelSearchRS/Error/Error/Error/@ShortText").Value);
            Assert.Null(search.SelectSingleNode("HotelSearchRS/HotelStays"));
        }
    }
}
