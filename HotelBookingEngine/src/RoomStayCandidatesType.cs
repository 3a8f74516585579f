using System;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization

    #region class RoomStayCandidatesType
    /// <summary>
    ///  Criteria for Supply Sources / Accommodation Providers (like Primary InterContinental RezTalk, etc)
    /// </summary>
    public class RoomStayCandidatesType
    {
        #region Properties
        /// <summary>
        /// Each room holds its own guest counts, written as repeated GuestCount elements inside a
        /// GuestCounts wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("GuestCount", IsNullable = true)]
        public GuestCountType[] GuestCounts { get; set; }
        #endregion
    }
    #endregion

    #endregion
}
