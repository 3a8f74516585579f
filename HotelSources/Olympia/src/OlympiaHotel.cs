using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelSources
{
    /// <summary>
    /// One Hotel node of the availability reply (OTA_HotelAvailRS/Hotels/Hotel), read for its rooms
    /// only. The reply's namespace is stripped before the read, so no namespace is given here.
    /// </summary>
    [XmlRoot(ElementName = "Hotel")]
    public class Hotel
    {
        [XmlElement(ElementName = "Rooms")]
        public Rooms Rooms { get; set; }
    }

    [XmlRoot(ElementName = "Rooms")]
    public class Rooms
    {
        [XmlElement(ElementName = "Room")]
        public List<Room> Room { get; set; }
    }

    [XmlRoot(ElementName = "Room")]
    public class Room
    {
        /// <summary>
        /// The requested room numbers this room fits, comma separated.
        /// </summary>
        [XmlAttribute(AttributeName = "RPH")]
        public string RPH { get; set; }
        [XmlElement(ElementName = "RoomType")]
        public RoomType RoomType { get; set; }
        [XmlElement(ElementName = "RoomRates")]
        public RoomRates RoomRates { get; set; }
    }

    [XmlRoot(ElementName = "RoomType")]
    public class RoomType
    {
        [XmlAttribute(AttributeName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "Special")]
        public string Special { get; set; }
    }

    [XmlRoot(ElementName = "RoomRates")]
    public class RoomRates
    {
        [XmlElement(ElementName = "RoomRate")]
        public List<RoomRate> RoomRate { get; set; }
    }

    [XmlRoot(ElementName = "RoomRate")]
    public class RoomRate
    {
        /// <summary>
        /// RPH, Special and Name are not in the reply's RoomRate; the room combination copies them
        /// from the Room the rate belongs to.
        /// </summary>
        [XmlIgnore]
        public string RPH { get; set; }
        [XmlIgnore]
        public string Special { get; set; }
        [XmlIgnore]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "BookingCode")]
        public string BookingCode { get; set; }
        [XmlAttribute(AttributeName = "MealPlan")]
        public string MealPlan { get; set; }
        [XmlElement(ElementName = "Total")]
        public Total Total { get; set; }
        [XmlElement(ElementName = "CancelPenalties")]
        public CancelPenalties CancelPenalties { get; set; }
    }

    [XmlRoot(ElementName = "Total")]
    public class Total
    {
        [XmlAttribute(AttributeName = "Amount")]
        public string Amount { get; set; }
        [XmlAttribute(AttributeName = "Currency")]
        public string Currency { get; set; }
    }

    [XmlRoot(ElementName = "CancelPenalties")]
    public class CancelPenalties
    {
        [XmlElement(ElementName = "CancelPenalty")]
        public List<CancelPenalty> CancelPenalty { get; set; }
    }

    [XmlRoot(ElementName = "CancelPenalty")]
    public class CancelPenalty
    {
        [XmlElement(ElementName = "Deadline")]
        public Deadline Deadline { get; set; }
        [XmlElement(ElementName = "Charge")]
        public Charge Charge { get; set; }
    }

    /// <summary>
    /// Units is the number of days before check-in from which the charge applies.
    /// </summary>
    [XmlRoot(ElementName = "Deadline")]
    public class Deadline
    {
        [XmlAttribute(AttributeName = "Units")]
        public string Units { get; set; }
    }

    [XmlRoot(ElementName = "Charge")]
    public class Charge
    {
        [XmlAttribute(AttributeName = "Amount")]
        public string Amount { get; set; }
    }
}
