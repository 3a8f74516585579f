using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization

    #region class RoomsType
    /// <summary>
    /// One bookable room option. OriginalAmount is the price before markup and TotalPrice the price
    /// after it; RoomAvailability is never serialized.
    /// </summary>
    public class RoomsType
    {
        #region Properties
        /// <summary>
        /// Gets or Sets the GTSourceId of the Room
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the Hotel code of the Room
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string HotelCode { get; set; }

        /// <summary>
        /// Gets or Sets the Board Basis associated with a Room
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string BoardBasis { get; set; }

        /// <summary>
        /// Gets or Sets the FilterMealType as specified in the request flter 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string FilterMealType { get; set; }

        /// <summary>
        /// gets or Sets the RoomType of the Room 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string RoomType { get; set; }

        /// <summary>
        /// Gets or Sets the RoomTypeCode of the Room
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string RoomTypeCode { get; set; }

        /// <summary>
        /// Original Rate of the Room
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal OriginalAmount { get; set; }

        /// <summary>
        /// Total Price with Markup of the Room
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal TotalPrice { get; set; }

        /// <summary>
        /// Gets or Sets the Room Availablity Count
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int RoomAvailability { get; set; }

        /// <summary>
        /// Gets or Sets the Room Description
        /// </summary>
        public string RoomDescription { get; set; }
        
        /// <summary>
        /// Gets or Sets the Room Images
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Image", IsNullable = true)]
        public Image[] RoomImages { get; set; }

        /// <summary>
        /// Gets or Sets the Room Additional Details
        /// </summary>
        public string AdditionalDetails { get; set; }
        
        /// <summary>
        /// Gets or Sets the Offer for Room (if any) 
        /// </summary>
        public string Offer { get; set; }

        /// <summary>
        /// Gets or sets the OfferAmount of the Room
        /// </summary>
        public string OfferAmount { get; set; }

        /// <summary>
        /// Gets or Sets the BasicAmenity Class allocated for a Room
        /// </summary>
        public BasicAmenity RoomAmenities { get; set; }

        /// <summary>
        /// Other Facilities offered by the Room ,
        /// </summary>
        public string OtherFacilities { get; set; }

        /// <summary>
        /// Gets or Sets the Cancel Policy
        /// </summary>
        public CancelPenaltiesType CancelPolicies { get; set; }

        /// <summary>
        /// Gets or Sets the Room Status
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Status { get; set; }

        /// <summary>
        /// Gets or Sets whether Room is Refundable or not
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool NonRefundable { get; set; }

        /// <summary>
        /// Gets or Sets the FreeText to the Room
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string FreeText { get; set; }
        
        /// <summary>
        /// CheckCNX is a bool attribute, so false is always written even when it was never set.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool CheckCNX {get;set;}

        /// <summary>
        /// Gets or sets whether rates are mandatory for the request or not
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool CheckRatesMandatory {get;set;}

        /// <summary>
        /// CnxPolicy is plain text kept beside the structured CancelPolicies, and nothing here
        /// keeps the two consistent.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string CnxPolicy {get;set;}
        #endregion
    }
    #endregion
    #endregion
}
