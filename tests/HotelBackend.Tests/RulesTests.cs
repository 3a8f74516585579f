/*
 * Calls static helpers of HotelBookingEngine directly with hand-built inputs and checks their
 * results: cancel policy deadlines and wording, the default policy, credential lookup in a
 * supplier mapping, distinct EventType values, grouping of room names, amenity and board-basis
 * matching, an Image serialization round trip, and the hotel details and property-type filter
 * taken from a hotel DataSet.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using HotelBookingEngine;
using Xunit;

namespace HotelBackend.Tests
{
    /// <summary>
    /// Rules of the shared classes that run without logging (no System.Web statics).
    /// </summary>
    public class RulesTests
    {
        [Fact]
        public void CancelPolicyMovesSupplierDeadlinesByThePrepaymentDeadlineNotBeforeToday()
        {
            // The agent moves every supplier deadline two days earlier.
            Agent agent = new Agent { PrePaymentDeadline = 2 };
            CancelPenaltyType penalty = new CancelPenaltyType();
            List<CancelPenaltyType> list = new List<CancelPenaltyType>();
            // The supplier's window runs from tomorrow to day 10: the start moves to yesterday and
            // is held at today, and the end moves to day 8.
            CancelPolicy.getCancelPolicyDeadLine(ref penalty, agent, DateTime.Now.Date.AddDays(1), DateTime.Now.Date.AddDays(10), "t", "DOTW", ref list);

            Assert.Equal(DateTime.Now.Date, penalty.Start);
            Assert.Equal(DateTime.Now.Date.AddDays(8), penalty.End);
            // The penalty passed by ref is the same object appended to the list.
            Assert.Same(penalty, Assert.Single(list));
            // Day 10 less the two days gives day 8, written dd/MM/yyyy.
            Assert.Equal("Free CXL until " + DateTime.Now.Date.AddDays(8).ToString("dd/MM/yyyy"), CancelPolicy.getCnxPolicy(DateTime.Now.Date.AddDays(10), 2));
            // Day 2 less two days is today, which leaves no free window.
            Assert.Equal("Non Refundable", CancelPolicy.getCnxPolicy(DateTime.Now.Date.AddDays(2), 2));
            // A DateTime.MinValue deadline is read as no free cancellation.
            Assert.Equal("Non Refundable", CancelPolicy.getCnxPolicy(DateTime.MinValue, 2));
            // The array overload gives the same wording for the list, whose only penalty starts
            // today.
            Assert.Equal("Non Refundable", CancelPolicy.getCnxPolicy(list.ToArray()));
        }

        [Fact]
        public void DefaultCancelPolicyChargesTheWholeStayFromToday()
        {
            // The method creates the policies itself through the ref argument.
            CancelPenaltiesType policies = null;
            CancelPolicy.getDefaultCancelPolicy(ref policies, DateTime.Now.Date.AddDays(5));

            CancelPenaltyType penalty = Assert.Single(policies.CancelPenalties);
            Assert.Equal(DateTime.Now.Date, penalty.Start);
            Assert.Equal(DateTime.Now.Date.AddDays(5), penalty.End);
            Assert.Equal(AmountPercentTypeBasisType.PERCENT, penalty.AmountPercent.BasisType);
            // The whole stay is charged as 100 percent, from today until the date given (day 5).
            Assert.Equal(100, penalty.AmountPercent.Percent);
        }

        [Fact]
        public void CredentialsAreThoseOfTheSuppliersMapping()
        {
            // The codes differ in case from the lookups ("dow" here, "DOW" asked), so the match
            // ignores case.
            List<AgentSupplierMapping> mapping = new List<AgentSupplierMapping>
            {
                new AgentSupplierMapping { SupplierCode = "ASA", LiveUserName = "a", LivePassword = "b" },
                new AgentSupplierMapping { SupplierCode = "dow", LiveUserName = "u", LivePassword = "p", LiveMiscellaneousField = "7001", TestUserName = "tu" }
            };
            string user = "", password = "", misc = "";

            // True selects the live user name, password and miscellaneous field.
            Assert.True(Credentials.getCredentials(mapping, ref user, ref password, ref misc, "t", "DOW", true));
            Assert.Equal(new[] { "u", "p", "7001" }, new[] { user, password, misc });
            // False selects the test fields; only TestUserName is set here.
            Assert.True(Credentials.getCredentials(mapping, ref user, ref password, ref misc, "t", "DOW", false));
            Assert.Equal("tu", user);
            // With no TBO row the lookup fails; the last argument takes its default.
            Assert.False(Credentials.getCredentials(mapping, ref user, ref password, ref misc, "t", "TBO"));
        }

        [Fact]
        public void EachEventTypeHasAValueOfItsOwn()
        {
            // Events are logged by name: a value shared by two names logs one supplier's events as the other's.
            Assert.Equal(Enum.GetNames(typeof(Core.EventType)).Length, Enum.GetValues(typeof(Core.EventType)).Cast<int>().Distinct().Count());
        }

        [Fact]
        public void RoomInfoGroupsAlikeRooms()
        {
            // Alike names are counted and prefixed "2 x ", and each kind is listed once, in order
            // of first appearance.
            Assert.Equal("2 x Double, Single", HotelRoomsInfo.GetHotelRoomInfo(new List<string> { "Double", "Single", "Double" }));
        }

        [Fact]
        public void AmenitiesAndBoardBasesMatchWholeNames()
        {
            BasicAmenity hotel = new BasicAmenity(), room = new BasicAmenity();
            string filter = "";
            // Only whole names match: "Terrace bar" gives Bar and "Air conditioning" gives AC,
            // while "Carpet floors" adds nothing; the filter joins them with commas.
            FilterHotelAmenity.FilterHotelAmenities("Terrace bar|Carpet floors|Air conditioning", ref hotel, ref filter);
            Assert.Equal("Bar,AC", filter);
            // Neither "Terrace" nor "Carpeted floors" sets AC or PetFriendly.
            FilterHotelAmenity.FilterRoomAmenities("Terrace|Carpeted floors", ref room);
            Assert.False(room.AC || room.PetFriendly);

            // A longer board name still maps to FULL BOARD.
            Assert.Equal("FULL BOARD", MapHotelBoardBasis.GetMappedBoardBasis("Full Board Beverages Included"));

            XmlSerializer serializer = new XmlSerializer(typeof(Image));
            StringWriter xml = new StringWriter();
            // Caption has to survive serializing and reading back.
            serializer.Serialize(xml, new Image { Url = "https://images.example/1001/main.jpg", Caption = "Exterior" });
            Assert.Equal("Exterior", ((Image)serializer.Deserialize(new StringReader(xml.ToString()))).Caption);
        }

        [Fact]
        public void SearchResultTakesItsOwnHotelRowAndEachPropertyType()
        {
            DataSet hotels = new DataSet();
            DataTable table = hotels.Tables.Add();
            // The last column is named for the supplier code and lists hotel ids between commas.
            foreach (string column in new[] { "GTHotelId", "HotelAddress", "CityName", "Latitude", "Longitude", "HotelPicture", "StarRating", "HotelName", "HotelDescription", "PropertyType", "FacilityNames", "DOTW" })
                table.Columns.Add(column);
            table.Rows.Add("11001", null, null, null, null, null, null, "Marina Flats", null, "Aparthotel", null, ",11001,");
            table.Rows.Add("1001", null, null, null, null, null, null, "Palm Shore Hotel", null, "Hotel,Resort", null, ",1001,");
            table.Rows.Add("1002", null, null, null, null, null, null, "Creek View Inn", null, "Hotel", null, ",1002,");
            HotelSearchRS response = new HotelSearchRS { Filter = new Filter() };
            HotelStay flats = new HotelStay { BasicPropertyInfo = new BasicPropertyInfoType { HotelCode = "11001" } };
            HotelStay palm = new HotelStay { BasicPropertyInfo = new BasicPropertyInfoType { HotelCode = "1001" } };
            // The second call passes "ENT", yet palm still gets its own row by HotelCode.
            HotelProperty.GetCommonHotelInfo(hotels, "DOTW", ref response, ref flats);
            HotelProperty.GetCommonHotelInfo(hotels, "ENT", ref response, ref palm);

            Assert.Equal("1001|1001", palm.BasicPropertyInfo.HotelCode);
            Assert.Equal("Palm Shore Hotel", palm.BasicPropertyInfo.HotelName);
            // Each type is added to the filter once, uppercased: APARTHOTEL from the flats, then
            // HOTEL and RESORT from the palm.
            Assert.Equal("APARTHOTEL,HOTEL,RESORT", response.Filter.PropertyType);
            HotelStay inn = new HotelStay { BasicPropertyInfo = new BasicPropertyInfoType { HotelCode = "1002" } };
            response.Filter.PropertyType = "APARTHOTEL";
            // The filter is reset to APARTHOTEL first, so only HOTEL is new here.
            HotelProperty.GetCommonHotelInfo(hotels, "DOTW", ref response, ref inn);
            Assert.Equal("APARTHOTEL,HOTEL", response.Filter.PropertyType);
        }
    }
}
