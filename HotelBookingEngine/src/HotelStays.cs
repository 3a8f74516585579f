using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization

    #region class HotelStays
    /// <summary>
    /// Wrapper that serializes its HotelStay items under a HotelStay element; null items are not
    /// allowed because IsNullable is false.
    /// </summary>
    public class HotelStays
    {
        #region Properties
        /// <summary>
        /// Container List for BasicProperty Info and Availability
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("HotelStay", IsNullable = false)]
        public HotelStay[] HotelStay { get; set; }
        #endregion
    }
    #endregion

    #region class HotelStay
    /// <summary>
    /// One hotel in the search results. TotalAmount includes markup and OriginalAmount does not, so
    /// the markup is their difference: 120 against 100 means 20 was added.
    /// </summary>
    public class HotelStay
    {
        #region Properties
        /// <summary>
        /// Contains the Status of HotelAvailablity
        /// </summary>
        [System.Xml.Serialization.XmlElement("Availability")]
        public Availability Availability { get; set; }

        /// <summary>
        /// Contains the Information about the Basic Properties Of Hotel
        /// </summary>
        public BasicPropertyInfoType BasicPropertyInfo { get; set; }

        /// <summary>
        /// Source Id of The Following Room
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int SourceId { get; set; }

        /// <summary>
        /// Gets or Sets the Total Amount for the Hotel with Markup
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// Gets or Sets the OriginalAmount for the Hotel Without Markup
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal OriginalAmount { get; set; }

        /// <summary>
        /// Gets or sets the info about the Room availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string RoomsAvailableFor { get; set; }

        /// <summary>
        /// Markup of the Rule 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string MarkupRule { get; set; }
        #endregion
    }
    #endregion

    #region class Availability
    /// <summary>
    /// Availability dates are strings rather than DateTime, so their format is whatever the
    /// producer writes.
    /// </summary>
    public class Availability
    {
        #region Properties
        /// <summary>
        /// Holds the Status of Hotel Availablity
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public AvailabilityStatusType Status {get;set;}

        /// <summary>
        /// Holds the CheckIn Date
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Start { get; set; }

        /// <summary>
        /// Holds the CheckOut Date
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string End { get; set; }
        #endregion
    }
    #endregion
    #region class BasicAmenity
    /// <summary>
    /// List of Amenities offered by the Hotel
    /// </summary>
    public class BasicAmenity
    {
        #region Properties
        /// <summary>
        /// Free WiFi Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool FreeWifi { get; set; }

        /// <summary>
        /// Free Airport Transfer Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool FreeAirportTransfer { get; set; }

        /// <summary>
        /// Free Parking Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool FreeParking { get; set; }

        /// <summary>
        /// AirConditioned Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool AC { get; set; }

        /// <summary>
        /// Pool Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool Pool { get; set; }

        /// <summary>
        /// Pet Friendly Facility Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool PetFriendly { get; set; }

        /// <summary>
        /// Gym Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool Gym { get; set; }

        /// <summary>
        /// Kithchen Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool Kitchen { get; set; }

        /// <summary>
        /// Spa Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool Spa { get; set; }

        /// <summary>
        /// Bar Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool Bar { get; set; }

        /// <summary>
        /// Availability of Handicapped Bathroom Accessibility
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool AccessibleBathroom { get; set; }

        /// <summary>
        /// Availability of In Room Support for Handicapped
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool InRoomAccessibility { get; set; }

        /// <summary>
        /// Availability of Roll Shower for Handicapped
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool RollInShower { get; set; }

        /// <summary>
        /// Availability of Wheelchair Accessible Rooms
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool WheelchairAccessibleRooms { get; set; }

        /// <summary>
        /// Availability of TV
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool TV { get; set; }

        /// <summary>
        /// Internet Connection Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool InternetConnection { get; set; }

        /// <summary>
        /// Extra Bed OnDemand Availability
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool ExtraBedOnDemand { get; set; }
        #endregion
    }
    #endregion

    #region class Address
    /// <summary>
    /// Address Details for the Hotel
    /// </summary>
    public class AddressType
    {
        #region Properties
        /// <summary>
        /// Address of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("AddressLine")]
        public string[] AddressLines { get; set; }

        /// <summary>
        /// City Name of the Hotel
        /// </summary>
        public string CityName { get; set; }

        /// <summary>
        /// Postal Code of the Hotel
        /// </summary>
        public string PostalCode { get; set; }

        /// <summary>
        /// Country of the Hotel
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        /// Province / State of the Hotel
        /// </summary>
        public string Province { get; set; }
        #endregion
    }
    #endregion

    #region class Bed Types
    /// <summary>
    /// Bed type flags; more than one can be true at the same time.
    /// </summary>
    public class BedTypes
    {
        /// <summary>
        /// Defines if the Hotel offers large Bed Type
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool LargeDoubleBed { get; set; }

        /// <summary>
        /// Defines if the Hotel offers Twin Beds Type
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool TwinBeds { get; set; }

        /// <summary>
        /// Defines if the Hotel offers single Bed Type
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool SingleBed { get; set; }

        /// <summary>
        /// Defines if the Hotel offers other Bed Types
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool Others { get; set; }
    }
    #endregion

    #region class Cancel Penalties
    /// <summary>
    /// Cancellation penalties are written as CancelPenalty elements inside a CancelPenalties
    /// wrapper.
    /// </summary>
    public class CancelPenaltiesType
    {
        /// <summary>
        /// An empty array gives an empty wrapper element, and null leaves the wrapper out.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("CancelPenalty")]
        public CancelPenaltyType[] CancelPenalties { get; set; }
    }
    #endregion
    #region class Cancel Penalty
    /// <summary>
    /// One penalty band; nothing here stops bands from overlapping, and Start is not checked to
    /// come before End.
    /// </summary>
    public class CancelPenaltyType
    {
        /// <summary>
        /// The charge applied when a booking is cancelled within this band.
        /// </summary>
        public AmountPercentType AmountPercent { get; set; }

        /// <summary>
        /// Start of the band as an xs:dateTime attribute.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public DateTime Start { get; set; }
        /// <summary>
        /// End of the band; DateTime always serializes, so an unset value is written as
        /// DateTime.MinValue.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public DateTime End { get; set; }
        /// <summary>
        /// Room identifies which room the penalty covers, as free text.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Room { get; set; }
    }
    #endregion
    #region class Basis
    /// <summary>
    /// Criteria Type
    /// </summary>
    public class AmountPercentType
    {
        #region Properties
        /// <summary>
        /// Gets or sets NmbrOfNights(NumberOfNights)
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int NmbrOfNights { get; set; }

        /// <summary>
        /// Basis:Criteria Type
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public AmountPercentTypeBasisType BasisType { get; set; }

        /// <summary>
        /// Criteria Amount
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal Percent { get; set; }

        /// <summary>
        /// Percent and Amount are both always written; BasisType decides which one counts.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal Amount { get; set; }
        #endregion
    }
    #endregion

    #region class AllSupplier
    /// <summary>
    /// A hotel listed by name, code and supplier source, with no XML attributes set.
    /// </summary>
    public class AllSupplier
    {
        /// <summary>
        /// HotelName, HotelCode and SourceId serialize as elements by default.
        /// </summary>
        public string HotelName { get; set; }
        /// <summary>
        /// HotelCode is a string, matching HotelRefType.HotelId.
        /// </summary>
        public string HotelCode { get; set; }
        /// <summary>
        /// SourceId is an int, so an unset value reads as 0.
        /// </summary>
        public int SourceId { get; set; }
    }
    #endregion
    #endregion
}
