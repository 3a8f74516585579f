using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// Booking response: the back-office booking id, the supplier's status and reference.
    /// </summary>
    public class HotelBookRS
    {
        #region Properties
        public string FileBookingId { get; set; }

        public string Status { get; set; }

        public string ImportantInfo { get; set; }

        public string SupplierRef { get; set; }

        public string Currency { get; set; }

        public CancelPenaltiesType CancelPolicies { get; set; }

        public AddressType HotelAddress { get; set; }

        public string PhoneNo { get; set; }

        public Payable_By Payable_By { get; set; }
        #endregion
    }

    /// <summary>
    /// Re-checked rate of one room before booking; the same fields as a booking response.
    /// </summary>
    public class CheckRatesRS : HotelBookRS
    {
        #region Properties
        [System.Xml.Serialization.XmlAttribute]
        public string TraceId { get; set; }

        public string TotalAmount { get; set; }
        #endregion
    }

    /// <summary>
    /// Who the hotel is paid by, with the booking locator.
    /// </summary>
    public class Payable_By
    {
        public string Name { get; set; }

        public string Locator { get; set; }
    }

    /// <summary>
    /// The root XmlSerializer gives a List of AllSupplier.
    /// </summary>
    public class ArrayOfAllSupplier
    {
        [XmlElement("AllSupplier")]
        public List<AllSupplier> AllSupplier { get; set; }
    }
}
