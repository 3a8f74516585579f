using System;
using System.IO;
using System.Linq;
using System.Security;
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
            SupplierChain chain = new SupplierChain("stu");
            XmlNode room = chain.AssertSearchAndPrice("Palm Shore Hotel");
            Assert.StartsWith("1001-STD-" + chain.CheckIn.ToString("yyyyMMdd") + "-2-1|49|", room.Attributes["RoomTypeCode"].Value);

            Assert.Equal(SupplierChain.Price("stu", 120m, 1.0m), SupplierChain.Amount(chain.CheckRates(room)["TotalAmount"]));

            XmlNode booking = chain.Book(room);
            Assert.Matches("^STU-[0-9]{6}$", booking["SupplierRef"].InnerText);
            chain.Cancel(booking);

            // Asked in USD, Stuba prices in USD: the search, the price and the check of the rate agree;
            // a guest's name out of ASCII reaches it as it is (its stand-in logs each lead guest).
            string trace = Guid.NewGuid().ToString();
            XmlNode stay = SupplierChain.Stays(Service.PostXml(Service.SearchRequest("agent_stu", "pw_stu", 1, chain.CheckIn, SupplierChain.Nights, "Search", null, trace).Replace("\"GBP\"", "\"USD\"")))
                .Single(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == "Palm Shore Hotel");
            string hotelId = stay.SelectSingleNode("BasicPropertyInfo/@HotelCode").Value;
            XmlNode usd = SupplierChain.Rooms(Service.PostXml(Service.SearchRequest("agent_stu", "pw_stu", 1, chain.CheckIn, SupplierChain.Nights, "Price", hotelId, trace).Replace("\"GBP\"", "\"USD\"")))[0];
            Assert.Equal(SupplierChain.Amount(stay.Attributes["TotalAmount"]), SupplierChain.Amount(usd.Attributes["TotalPrice"]));
            string guests = "<Rooms><Room TotalAdult=\"2\" TotalChild=\"0\"><Adults><Adult Title=\"Mr\" FirstName=\"José\" LastName=\"Muñoz\" Age=\"40\" />"
                + "<Adult Title=\"Mrs\" FirstName=\"Zoë\" LastName=\"Muñoz\" Age=\"38\" /></Adults><Childs /></Room></Rooms>"
                + "<StayDateRange Start=\"" + chain.CheckIn.ToString("yyyy-MM-dd") + "\" End=\"" + chain.CheckIn.AddDays(SupplierChain.Nights).ToString("yyyy-MM-dd") + "\" />"
                + "<GeneralInfo UserName=\"agent_stu\" Password=\"pw_stu\" RequestedCurrency=\"USD\" ClientNationality=\"GB\" ClientCountry=\"GB\" />"
                + "<Accommodation HotelId=\"" + SecurityElement.Escape(hotelId) + "\" RoomTypeCode=\"" + SecurityElement.Escape(usd.Attributes["RoomTypeCode"].Value) + "\" TotalPrice=\"" + usd.Attributes["TotalPrice"].Value + "\" />";
            Assert.Equal(SupplierChain.Amount(usd.Attributes["TotalPrice"]), SupplierChain.Amount(Service.PostXml("<CheckRatesRQ TraceId=\"" + trace + "\">" + guests + "</CheckRatesRQ>").SelectSingleNode("CheckRatesRS/TotalAmount")));
            XmlNode booked = Service.PostXml("<HotelBookRQ TraceId=\"" + trace + "\">" + guests + "</HotelBookRQ>").SelectSingleNode("HotelBookRS");
            Assert.Equal("Success", booked["Status"].InnerText);
            Assert.Contains(booked["SupplierRef"].InnerText + " lead guest: José Muñoz", File.ReadAllLines(Path.Combine(Service.RunFolder, "suppliers.log")));
        }
    }
}
