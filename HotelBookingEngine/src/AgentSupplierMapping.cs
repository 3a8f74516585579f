/*
 * Links one agent to one supplier with two parallel credential sets, test and live, plus a markup
 * value and percentage. HotelSearchRQ, HotelBookRQ and GetHotelCityRQ keep a list of these under
 * XmlIgnore.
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
    public class AgentSupplierMapping
    {
        #region Agent Supplier Mapping Properties
        public Int64 AgentId { get; set; }
        public Int64 SupplierId { get; set; }
        public string SupplierCode { get; set; }
        /// <summary>
        /// These Test fields pair one for one with the Live fields below.
        /// </summary>
        public string TestUserName { get; set; }
        public string TestPassword { get; set; }
        public string TestMiscellaneousField { get; set; }
        public string LiveUserName { get; set; }
        public string LivePassword { get; set; }
        public string LiveMiscellaneousField { get; set; }
        public decimal MarkupValue { get; set; }
        public decimal MarkupPercentage { get; set; }
        #endregion
    }
}
