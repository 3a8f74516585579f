using System;
using System.Collections.Generic;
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
            Agent agent = new Agent { PrePaymentDeadline = 2 };
            CancelPenaltyType penalty = new CancelPenaltyType();
            List<CancelPenaltyType> list = new List<CancelPenaltyType>();
            CancelPolicy.getCancelPolicyDeadLine(ref penalty, agent, DateTime.Now.Date.AddDays(1), DateTime.Now.Date.AddDays(10), "t", "DOTW", ref list);

            Assert.Equal(DateTime.Now.Date, penalty.Start);
            Assert.Equal(DateTime.Now.Date.AddDays(8), penalty.End);
            Assert.Same(penalty, Assert.Single(list));
            Assert.Equal("Free CXL until " + DateTime.Now.Date.AddDays(8).ToString("dd/MM/yyyy"), CancelPolicy.getCnxPolicy(DateTime.Now.Date.AddDays(10), 2));
            Assert.Equal("Non Refundable", CancelPolicy.getCnxPolicy(DateTime.Now.Date.AddDays(2), 2));
            Assert.Equal("Non Refundable", CancelPolicy.getCnxPolicy(DateTime.MinValue, 2));
            Assert.Equal("Non Refundable", CancelPolicy.getCnxPolicy(list.ToArray()));
        }

        [Fact]
        public void DefaultCancelPolicyChargesTheWholeStayFromToday()
        {
            CancelPenaltiesType policies = null;
            CancelPolicy.getDefaultCancelPolicy(ref policies, DateTime.Now.Date.AddDays(5));

            CancelPenaltyType penalty = Assert.Single(policies.CancelPenalties);
            Assert.Equal(DateTime.Now.Date, penalty.Start);
            Assert.Equal(DateTime.Now.Date.AddDays(5), penalty.End);
            Assert.Equal(AmountPercentTypeBasisType.PERCENT, penalty.AmountPercent.BasisType);
            Assert.Equal(100, penalty.AmountPercent.Percent);
        }

        [Fact]
        public void CredentialsAreThoseOfTheSuppliersMapping()
        {
            List<AgentSupplierMapping> mapping = new List<AgentSupplierMapping>
            {
                new AgentSupplierMapping { SupplierCode = "ASA", LiveUserName = "a", LivePassword = "b" },
                new AgentSupplierMapping { SupplierCode = "dow", LiveUserName = "u", LivePassword = "p", LiveMiscellaneousField = "7001", TestUserName = "tu" }
            };
            string user = "", password = "", misc = "";

            Assert.True(Credentials.getCredentials(mapping, ref user, ref password, ref misc, "t", "DOW", true));
            Assert.Equal(new[] { "u", "p", "7001" }, new[] { user, password, misc });
            Assert.True(Credentials.getCredentials(mapping, ref user, ref password, ref misc, "t", "DOW", false));
            Assert.Equal("tu", user);
            Assert.False(Credentials.getCredentials(mapping, ref user, ref password, ref misc, "t", "TBO"));
        }

        [Fact]
        public void RoomInfoGroupsAlikeRooms()
        {
            Assert.Equal("2 x Double, Single", HotelRoomsInfo.GetHotelRoomInfo(new List<string> { "Double", "Single", "Double" }));
        }
    }
}
