using System;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization

    #region class RoomInfo
    /// <summary>
    ///  Criteria for Supply Sources / Accommodation Providers (like Primary InterContinental RezTalk, etc)
    /// </summary>
    public class RoomInfo
    {
        #region Properties
        /// <summary>
        /// Adults and Childs lists are separate from TotalAdult and TotalChild, and nothing here
        /// keeps those counts equal to the array lengths.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Adult", IsNullable = true)]
        public Paxinfo[] Adults { get; set; }

        /// <summary>
        /// Each child is written as a Child element, so the list follows the same shape as Adults.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Child", IsNullable = true)]
        public Paxinfo[] Childs { get; set; }

        /// <summary>
        /// RoomType and BoardBasis identify the rate chosen for this room.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string RoomType { get; set; }

        /// <summary>
        /// Board basis for this room; it can differ from the one given on the accommodation.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string BoardBasis { get; set; }

        /// <summary>
        /// TotalAdult and TotalChild are int attributes, so 0 is always written.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int TotalAdult { get; set; }

        /// <summary>
        /// TotalChild of 2 with an empty Childs array still serializes without error.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int TotalChild { get; set; }
        #endregion
    }
    #endregion
    #region class Paxinfo
    /// <summary>
    /// Passenger Information Class
    /// </summary>
    public class Paxinfo
    {
        #region Properties
        /// <summary>
        /// Title of the Passenger 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Title { get; set; }

        /// <summary>
        /// FirstName of the Passenger 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string FirstName { get; set; }

        /// <summary>
        /// LastName of the Passenger 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string LastName { get; set; }

        /// <summary>
        /// Date of Birth of the Passenger 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string DOB { get; set; }

        /// <summary>
        /// Document Type / Travel Document of the Passenger 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(DataType = "integer")]
        public string DocumentType { get; set; }

        /// <summary>
        /// Document ID / Passport Number or PNR No of the Passenger 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string DocumentId { get; set; }

        /// <summary>
        /// Applicable for Passengers who are Children
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(DataType = "integer")]
        public string Age { get; set; }
        #endregion
    }
    #endregion
    #region class accommodetail
    /// <summary>
    /// Accommodetail Contains Hotel Id, GiataId and Source Id
    /// </summary>
    public class accommodetail : HotelRefType
    {
        #region Constructor
        /// <summary>
        /// A parameterless constructor is required by XmlSerializer to create the object during
        /// deserialization.
        /// </summary>
        public accommodetail()
        { }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or Sets the Room Type Code
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string RoomTypeCode { get; set; }

        /// <summary>
        /// Gets or Sets the SortIndex Id
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string OfferId { get; set; }

        /// <summary>
        /// Gets or Sets the Checkpriceid of the following request.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string RoomPrice { get; set; }

        /// <summary>
        /// Gets or Sets the Total Price of the Following Accommodation
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal TotalPrice { get; set; }

        /// <summary>
        /// Gets or Sets the boolean to determine whether a room is held for a following departement 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool IsHoldBooking { get; set; }

        /// <summary>
        /// Gets or Sets 1 or 2 , 1 meaning Hospitality, 2 meaning From Head Office 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int HoldBy { get; set; }
        
        /// <summary>
        /// Gets or Sets the IPAddress of the machine
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string IpAddress { get; set; }
        #endregion
    }
    #endregion
    #region class CheckRatesRQ
    /// <summary>
    /// Check-rate requests reuse the booking request's whole shape, with no extra members, so they
    /// serialize the same fields.
    /// </summary>
    public class CheckRatesRQ : HotelBookRQ
    {
    }
    #endregion
    #region Class ZALLANEXInfo
    /// <summary>
    /// Gets or sets ZALLANEX Technology Information
    /// </summary>
    public class ZALLANEXInfo
    {
        /// <summary>
        /// Data passed on to an external system; nothing here marks any member as an attribute, so
        /// each is written as an element.
        /// </summary>
        public string Version {get;set;}

        public string NationalityOfPax { get; set; }

        public string Address { get; set; }

        public int AgencyId { get; set; }

        public int AgentId { get; set; }

        public int CityCode { get; set; }

        public int DirectClientId { get; set; }

        public string EmailId { get; set; }

        /// <summary>
        /// FileBookingId duplicates the field on HotelBookRQ, and the two are never kept in sync.
        /// </summary>
        public string FileBookingId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// PaymentResponse is raw text carried through unparsed.
        /// </summary>
        public string PaymentResponse { get; set; }

        /// <summary>
        /// PaymentStatusId is an int, so an unset value reads as 0.
        /// </summary>
        public int PaymentStatusId { get; set; }

        public string PhoneNo { get; set; }

        public string PostCode { get; set; }

        public int SalesPersonId { get; set; }

        public int SalesSourceId { get; set; }
        /// <summary>
        /// SupportNo is written as a plain element with no format check.
        /// </summary>
        public string SupportNo { get; set; }
        public string Title { get; set; }
    }
    #endregion
    #endregion
}
