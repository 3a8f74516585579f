/*
 * Holds an agent's account, agency and booking settings as plain get/set properties with no logic
 * of its own. HotelSearchRQ, HotelBookRQ and GetHotelCityRQ each carry one in an XmlIgnore
 * property, so XML serialization of those requests skips it.
 */
using System;
using System.Data.SqlClient;
using System.Web;
using Technology.Data;

namespace HotelBookingEngine
{
    /// <summary>
    /// Comprises of the Credentials for the Agent
    /// </summary>
    public class Agent
    {
        #region Agent Properties
        public int UserId { get; set; }
        public int AccessCode { get; set; }
        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public string PasswordHash { get; set; }
        public bool IsActive { get; set; }
        public bool CheckIP { get; set; }
        /// <summary>
        /// AgentId and AgencyId are Int64, but ZALLANEXInfo and GetSupplierIdBySourceId hold ids as
        /// int, so copying across needs an explicit cast that wraps above int.MaxValue in unchecked
        /// code.
        /// </summary>
        public Int64 AgentId { get; set; }
        public Int64 AgencyId { get; set; }
        public string AgencyName { get; set; }
        public bool IsParent { get; set; }
        public string ViewPriceCurrency { get; set; }
        public int XMLProcessTime { get; set; }
        public int PrePaymentDeadline { get; set; }
        public bool IsAllowBooking { get; set; }
        public bool IsAllowBookingUnderCancellation { get; set; }
        public bool IsManualFare { get; set; }
        public bool IsReturnPath { get; set; }
        public bool IsMetasearch { get; set; }
        public int MarkupLevel { get; set; }
        public bool IsAPIUser { get; set; }
        public decimal CreditLimit { get; set; }
        #endregion
    }
}
