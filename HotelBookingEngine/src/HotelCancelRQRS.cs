/*
 * Declares the XML shape of a hotel cancellation exchange. TraceId is written as an attribute of
 * the root element, the booking identifiers and results as child elements, and the agent data is
 * left out of the message entirely.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// Cancel request, answered in the same shape with CancelStatus and CancelId filled.
    /// </summary>
    public class HotelCancelRQRS
    {
        #region Properties
        [System.Xml.Serialization.XmlAttribute]
        public string TraceId { get; set; }

        public GeneralInfo GeneralInfo { get; set; }

        public string FileBookingId { get; set; }

        public int HoldBookingId { get; set; }

        public string IsHoldBooking { get; set; }

        public string SupplierRef { get; set; }

        public int SourceId { get; set; }

        public string CancelId { get; set; }

        public string CancelStatus { get; set; }

        public string CancellationCharge { get; set; }

        public string ErrorMsg { get; set; }

        /// <summary>
        /// XmlIgnore keeps this and the supplier mappings below out of the XML in both directions,
        /// so they can only be set in code.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Agent Agent { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public List<AgentSupplierMapping> AgentSupplierMapping { get; set; }
        #endregion
    }
}
