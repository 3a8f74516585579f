/*
 * Holds a stay's Start and End dates, serialized as XML attributes; used by search and booking
 * requests.
 */
using System;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// Summary description for StayDateRangeType
    /// </summary>
    public class StayDateRangeType
    {
        [XmlAttribute]
        public DateTime Start { get; set; }

        [XmlAttribute]
        public DateTime End { get; set; }
    }
}
