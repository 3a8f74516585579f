/*
 * Runs the whole Stuba chain in pounds through SupplierChain: search, price, rate check, booking
 * and cancel. It then runs a second chain under a new trace id, with requests built by hand so
 * that the currency asked for is USD. The search, the price and the rate check must all give the
 * same amount. The lead guest's name must reach the supplier's log unchanged.
 */
using System;
using System.IO;
using System.Linq;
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
            // The code starts with the hotel's GTCityId 1001, STD and the check-in as yyyyMMdd,
            // and it carries 49, Stuba's source id in Suppliers.
            Assert.StartsWith("1001-STD-" + chain.CheckIn.ToString("yyyyMMdd") + "-2-1|49|", room.Attributes["RoomTypeCode"].Value);

            // 120 × 1.0 × 1.05 = 126.00 a night, × 2 nights = 252.00, plus 10 % markup = 277.20.
            Assert.Equal(SupplierChain.Price("stu", 120m, 1.0m), SupplierChain.Amount(chain.CheckRates(room)["TotalAmount"]));

            XmlNode booking = chain.Book(room);
            Assert.Matches("^STU-[0-9]{6}$", booking["SupplierRef"].InnerText);
            chain.Cancel(booking);

            // Asked in USD, Stuba prices in USD: the search, the price and the check of the rate agree;
            // a guest's name out of ASCII reaches it as it is (its stand-in logs each lead guest).
            SupplierChain usd = new SupplierChain("stu");
            // Replacing the quoted "GBP" changes only RequestedCurrency. Both calls share usd's
            // check-in and trace id, so the price is asked under the search's trace.
            Func<string, string, XmlDocument> inUsd = (echoToken, hotelId) => Service.PostXml(
                Service.SearchRequest("agent_stu", "pw_stu", 1, usd.CheckIn, SupplierChain.Nights, echoToken, hotelId, usd.TraceId).Replace("\"GBP\"", "\"USD\""));
            XmlNode stay = SupplierChain.Stays(inUsd("Search", null)).Single(s => s.SelectSingleNode("BasicPropertyInfo/@HotelName").Value == "Palm Shore Hotel");
            // The chain's own Price method is not used here, so HotelId is set by hand; Stay reads
            // it into the Accommodation element.
            usd.HotelId = stay.SelectSingleNode("BasicPropertyInfo/@HotelCode").Value;
            XmlNode usdRoom = SupplierChain.Rooms(inUsd("Price", usd.HotelId))[0];
            Assert.Equal(SupplierChain.Amount(stay.Attributes["TotalAmount"]), SupplierChain.Amount(usdRoom.Attributes["TotalPrice"]));
            // "John Smith" is the first adult of the first room, so the replacement changes the
            // lead guest.
            string guests = usd.Stay(usdRoom).Replace("\"GBP\"", "\"USD\"").Replace("FirstName=\"John\" LastName=\"Smith\"", "FirstName=\"José\" LastName=\"Muñoz\"");
            Assert.Equal(SupplierChain.Amount(usdRoom.Attributes["TotalPrice"]), SupplierChain.Amount(Service.PostXml("<CheckRatesRQ TraceId=\"" + usd.TraceId + "\">" + guests + "</CheckRatesRQ>").SelectSingleNode("CheckRatesRS/TotalAmount")));
            XmlNode booked = Service.PostXml("<HotelBookRQ TraceId=\"" + usd.TraceId + "\">" + guests + "</HotelBookRQ>").SelectSingleNode("HotelBookRS");
            Assert.Equal("Success", booked["Status"].InnerText);
            // The log line has to match exactly, so any change to the accented name fails the
            // test.
            Assert.Contains(booked["SupplierRef"].InnerText + " lead guest: José Muñoz", File.ReadAllLines(Path.Combine(Service.RunFolder, "suppliers.log")));
        }
    }
}
