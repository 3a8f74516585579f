using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelSources
{
    /// <summary>
    /// One &lt;PropertyResult&gt; of a SearchResponse, read for its room types when pricing.
    /// </summary>
    [XmlRoot("PropertyResult")]
    public class PropertyResult
    {
        public RoomTypes RoomTypes { get; set; }
    }

    public class RoomTypes
    {
        [XmlElement("RoomType")]
        public List<RoomType> RoomType { get; set; }
    }

    /// <summary>
    /// One rate of one requested room: Seq is the room's position (1-based), Total and RSP its price.
    /// </summary>
    public class RoomType
    {
        public string Seq { get; set; }
        public string PropertyRoomTypeID { get; set; }
        public string BookingToken { get; set; }
        public string MealBasisID { get; set; }
        /// <summary>
        /// The room name, element &lt;RoomType&gt; (a member cannot share its class's name).
        /// </summary>
        [XmlElement("RoomType")]
        public string Roomtype { get; set; }
        public string RoomView { get; set; }
        public string MealBasis { get; set; }
        public string RSP { get; set; }
        public string Total { get; set; }
        public string SpecialOfferApplied { get; set; }
        public string Discount { get; set; }
        public Adjustments Adjustments { get; set; }
        public Errata Errata { get; set; }
    }

    public class Adjustments
    {
        [XmlElement("Adjustment")]
        public List<Adjustment> Adjustment { get; set; }
    }

    public class Adjustment
    {
        public string AdjustmentType { get; set; }
        public string AdjustmentName { get; set; }
    }

    public class Errata
    {
        [XmlElement("Erratum")]
        public List<Erratum> Erratum { get; set; }
    }

    public class Erratum
    {
        public string Subject { get; set; }
        public string Description { get; set; }
    }
}
