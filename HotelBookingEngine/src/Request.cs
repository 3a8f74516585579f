using HotelBookingEngine;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// Summary description for Request
    /// </summary>
    public class Request
    {
        #region Properties
        /// <summary>
        /// Comprises City Criteria and Country Criteria
        /// </summary>
        public HotelCity HotelCity { get; set; }

        /// <summary>
        /// Criteria for Supply Sources / Accommodation Providers (like Primary InterContinental RezTalk, etc)
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Room", IsNullable = true)]
        public RoomStayCandidatesType[] Rooms;

        /// <summary>
        /// Comprises Check-In and Check-Out Date Range that user is interested for the search
        /// </summary>
        public StayDateRangeType StayDateRange { get; set; }

        /// <summary>
        /// Star Rating of the Hotel
        /// </summary>
        public HotelStarRating Rating { get; set; }

        /// <summary>
        /// Hotel Reference containing Hotel Id Name
        /// </summary>
        public HotelRefType HotelRef { get; set; }

        /// <summary>
        /// Comprises Meal Type (Commissionable, Non-Commissionable)
        /// </summary>
        public string MealType { get; set; }

        /// <summary>
        /// To retrieve results from all suppliers
        /// </summary>
        public bool AllSupplier { get; set; }
        #endregion
    }
}
