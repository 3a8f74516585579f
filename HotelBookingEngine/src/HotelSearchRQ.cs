using HotelBookingEngine;
using HotelBookingEngine.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// Summary description for HotelSearchRQ
    /// </summary>
    public class HotelSearchRQ
    {
        #region Properties
        /// <summary>
        ///  Will be returned in the response
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string EchoToken { get; set; }

        /// <summary>
        /// Request
        /// </summary>
        public Request Request { get; set; }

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

        /// <summary>
        /// Markup Rules
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<Markup> Markup { get; set; }

        /// <summary>
        /// List of CurrencyConversion
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public List<CurrencyConversion> CurrencyConversion { get; set; }

        /// <summary>
        /// Dataset of Hotel Data
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DataSet dsHotelData { get; set; }

        /// <summary>
        /// HTTPContext to record transaction
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public System.Web.HttpContext context { get; set; }

        /// <summary>
        /// Xml document for Hotel Data
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public System.Xml.XmlDocument docHotelData { get; set; }
        #endregion

    }
}
