using HotelBookingEngine;
using HotelBookingEngine.Utilities;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// Summary description for GetHotelCityRQ
    /// </summary>
    public class GetHotelCityRQ 
    {
        #region Properties
        /// <summary>
        /// Country and City to Search
        /// </summary>
        public HotelCity HotelCity { get; set; }

        /// <summary>
        /// Authentication Elements
        /// </summary>
        public GeneralInfo GeneralInfo { get; set; }

        /// <summary>
        /// Current DateTime
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public DateTime TimeStamp {get;set;}

        /// <summary>
        /// Unique token assosiated with every request
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string TraceId { get; set; }

        /// <summary>
        /// Agent Class
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Agent Agent { get; set; }

        /// <summary>
        /// Mapping of Agent with Suppliers
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        #endregion

    }
}
