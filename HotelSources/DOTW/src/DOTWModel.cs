/*
 * XmlSerializer model of two DOTW replies: a getrooms hotel, read down the chain hotel, rooms,
 * room, roomType, rateBases and rateBasis, and a booking result whose bookings list yields one
 * booking code each. Every leaf value is held as text, so a number or flag in an unexpected form
 * does not stop the read. Values marked XmlIgnore stay null after deserializing until code outside
 * the serializer sets them.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Authenticate
{
    /// <summary>
    /// One &lt;hotel&gt; of a getrooms result: rooms → roomType → rateBases → rateBasis.
    /// </summary>
    [XmlRoot("hotel")]
    public class Hotel
    {
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlElement("rooms")]
        public Rooms Rooms { get; set; }
    }

    public class Rooms
    {
        /// <summary>
        /// XmlElement on a List maps each repeated &lt;room&gt; child straight into the list, with
        /// no extra wrapper. The Rooms class itself stands for the &lt;rooms&gt; wrapper.
        /// </summary>
        [XmlElement("room")]
        public List<Room> Room { get; set; }
    }

    /// <summary>
    /// One requested room, with the occupancy its room types were priced for.
    /// </summary>
    public class Room
    {
        /// <summary>
        /// Adults and Children are attributes of &lt;room&gt; and are kept as text, as are all
        /// occupancy values here.
        /// </summary>
        [XmlAttribute("adults")]
        public string Adults { get; set; }
        [XmlAttribute("children")]
        public string Children { get; set; }
        [XmlElement("roomType")]
        public List<RoomType> RoomType { get; set; }
    }

    public class RoomType
    {
        /// <summary>
        /// roomtypecode is an attribute of &lt;roomType&gt;, but name is a child element, so the
        /// two take different mapping attributes.
        /// </summary>
        [XmlAttribute("roomtypecode")]
        public string Roomtypecode { get; set; }
        [XmlElement("name")]
        public string Name { get; set; }
        [XmlElement("rateBases")]
        public RateBases RateBases { get; set; }
    }

    public class RateBases
    {
        [XmlElement("rateBasis")]
        public List<RateBasis> RateBasis { get; set; }
    }

    /// <summary>
    /// One rate of a room type. Name, Adults, Children and Roomtypecode are not in the XML: the
    /// adapter copies them in from the enclosing roomType and room.
    /// </summary>
    public class RateBasis
    {
        /// <summary>
        /// XmlIgnore keeps these four out of both reading and writing, so a freshly read RateBasis
        /// has them all null.
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }
        [XmlIgnore]
        public string Adults { get; set; }
        [XmlIgnore]
        public string Children { get; set; }
        [XmlIgnore]
        public string Roomtypecode { get; set; }
        /// <summary>
        /// runno, id and description are attributes of &lt;rateBasis&gt;. Every member below them
        /// maps to a child element.
        /// </summary>
        [XmlAttribute("runno")]
        public string Runno { get; set; }
        [XmlAttribute("id")]
        public string Id { get; set; }
        [XmlAttribute("description")]
        public string Description { get; set; }
        /// <summary>
        /// The status, flag, count and stay elements are kept as raw text. Any parsing of them into
        /// booleans, numbers or dates is left to the code that reads them.
        /// </summary>
        [XmlElement("status")]
        public string Status { get; set; }
        [XmlElement("rateType")]
        public RateType RateType { get; set; }
        [XmlElement("total")]
        public Amount Total { get; set; }
        [XmlElement("cancellationRules")]
        public CancellationRules CancellationRules { get; set; }
        [XmlElement("allocationDetails")]
        public string AllocationDetails { get; set; }
        [XmlElement("changedOccupancy")]
        public string ChangedOccupancy { get; set; }
        [XmlElement("withinCancellationDeadline")]
        public string WithinCancellationDeadline { get; set; }
        [XmlElement("tariffNotes")]
        public string TariffNotes { get; set; }
        [XmlElement("allowsBeddingPreference")]
        public string AllowsBeddingPreference { get; set; }
        [XmlElement("allowsExtraMeals")]
        public string AllowsExtraMeals { get; set; }
        [XmlElement("allowsSpecialRequests")]
        public string AllowsSpecialRequests { get; set; }
        [XmlElement("dateApplyMinStay")]
        public string DateApplyMinStay { get; set; }
        [XmlElement("extraBedOnRequest")]
        public string ExtraBedOnRequest { get; set; }
        [XmlElement("isBookable")]
        public string IsBookable { get; set; }
        [XmlElement("leftToSell")]
        public string LeftToSell { get; set; }
        [XmlElement("minStay")]
        public string MinStay { get; set; }
        [XmlElement("onRequest")]
        public string OnRequest { get; set; }
        [XmlElement("passengerNamesRequiredForBooking")]
        public string PassengerNamesRequiredForBooking { get; set; }
        /// <summary>
        /// Only copied, never read; kept as raw XML so nested content does not fail the read.
        /// </summary>
        [XmlElement("dates")]
        public XmlElement Dates { get; set; }
        /// <summary>
        /// Like Dates, held as a raw XmlElement, so its nested content needs no model class of its
        /// own.
        /// </summary>
        [XmlElement("validForOccupancy")]
        public XmlElement ValidForOccupancy { get; set; }
    }

    public class RateType
    {
        /// <summary>
        /// Both are attributes of &lt;rateType&gt; read as text. The currency code is not on
        /// Amount, so a price is read together with its RateType.
        /// </summary>
        [XmlAttribute("nonrefundable")]
        public string Nonrefundable { get; set; }
        [XmlAttribute("currencyshort")]
        public string Currencyshort { get; set; }
    }

    /// <summary>
    /// A &lt;total&gt; or &lt;charge&gt;: the amount is read from its &lt;formatted&gt; child.
    /// </summary>
    public class Amount
    {
        [XmlElement("formatted")]
        public string Formatted { get; set; }
    }

    public class CancellationRules
    {
        /// <summary>
        /// Count comes from the attribute as given. It is not checked against how many &lt;rule&gt;
        /// children fill the list.
        /// </summary>
        [XmlAttribute("count")]
        public string Count { get; set; }
        [XmlElement("rule")]
        public List<Rule> Rule { get; set; }
    }

    public class Rule
    {
        [XmlElement("fromDate")]
        public string FromDate { get; set; }
        [XmlElement("toDate")]
        public string ToDate { get; set; }
        [XmlElement("noShowPolicy")]
        public string NoShowPolicy { get; set; }
        /// <summary>
        /// Reuses Amount, so a rule's charge is read from its &lt;formatted&gt; child in the same
        /// way as the rate's total.
        /// </summary>
        [XmlElement("charge")]
        public Amount Charge { get; set; }
    }

    /// <summary>
    /// A confirmbooking / bookitinerary &lt;result&gt;, read for its booking codes.
    /// </summary>
    [XmlRoot("result")]
    public class Result
    {
        [XmlElement("bookings")]
        public Bookings Bookings { get; set; }
    }

    public class Bookings
    {
        /// <summary>
        /// Each &lt;booking&gt; child of &lt;bookings&gt; becomes one list entry, so a reply with
        /// several bookings gives several codes.
        /// </summary>
        [XmlElement("booking")]
        public List<Booking> Booking { get; set; }
    }

    public class Booking
    {
        [XmlElement("bookingCode")]
        public string BookingCode { get; set; }
    }
}
