using HotelBookingEngine;
using HotelBookingEngine.Utilities;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// Summary description for HotelBookRQ
    /// </summary>
    public class HotelBookRQ
    {
        #region Properties
        /// <summary>
        /// Holds the Information of the Rooms and its Occupants and Bedding Type
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("Room", IsNullable = true)]
        public RoomInfo[] Rooms;

        /// <summary>
        /// Authentication Elements
        /// </summary>
        public GeneralInfo GeneralInfo { get; set; }

        /// <summary>
        /// Accommodetail Contains Hotel Id, GiataId and Source Id
        /// </summary>
        public accommodetail Accommodation { get; set; }

        /// <summary>
        /// Comprises Check-In and Check-Out Date Range that user has specified for the booking
        /// </summary>
        public StayDateRangeType StayDateRange { get; set; }

        /// <summary>
        /// Unique token assosiated with every request
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string TraceId { get; set; }

        /// <summary>
        /// Holds the Customer Address of the Person
        /// </summary>
        public AddressType CustomerAddress { get; set; }

        /// <summary>
        /// Holds the Email Id of the Person
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string EmailId { get; set; }

        /// <summary>
        /// Holds the Mobile No of the Person
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string MobileNo { get; set; }

        /// <summary>
        /// Contains any additional Remarks 
        /// </summary>
        public string Remarks { get; set; }

        /// <summary>
        /// Contains the CountryCode For Money Receive
        /// </summary>
        public int CountryCode_MoneyReceive { get; set; }

        /// <summary>
        /// Gets or sets the Agency Booking Ref
        /// </summary>
        public string AgencyBookingRef { get; set; }

        /// <summary>
        /// List of CurrencyConversion
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<CurrencyConversion> CurrencyConversion { get; set; }

        /// <summary>
        /// Holds the FileBookingId of the Transaction
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string FileBookingId { get; set; }

        /// <summary>
        /// Holds the BookingId in the Hotel and Booking Services
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string BookingId { get; set; }

        /// <summary>
        /// Mapping of Agent with Suppliers
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }

        /// <summary>
        /// Agent Class
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Agent Agent { get; set; }

        /// <summary>
        /// Markup Rules
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<Markup> Markup { get; set; }

        /// <summary>
        /// Gets or sets ZALLANEXInfo class
        /// </summary>
        public ZALLANEXInfo ZALLANEXInfo { get; set; }

        /// <summary>
        /// Identity is an optional attribute that is left out when null.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Identity { get; set; }
        #endregion

    }
}
