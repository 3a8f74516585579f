/*
 * Describes a SOAP response for XmlSerializer. It starts at HotelResults, which wraps a SOAP
 * Envelope whose Body holds one operation response. Body declares several operation responses side
 * by side; only the one present in a message is filled and the rest stay null. For availability,
 * the path runs from Body through the CheckAvailability response and result wrappers to D, which
 * carries rate, hotel and room-type rows as three separate lists. Most members state an explicit
 * namespace, and binding depends on it: an element in another namespace is skipped without error
 * and leaves its property null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelSources.LantenixParse
{
    #region CheckAvailability_ViaPropertiesIds_WithFullResponseControl response
    /// <summary>
    /// One offered rate, with every value kept as a string. A RatePerNight of 120.50 arrives as
    /// "120.50", and the caller does any numeric or boolean conversion, including for
    /// IsNonRefundable and HasMealUpgrade.
    /// </summary>
    [XmlRoot(ElementName = "AccRates", Namespace = "http://travelcontrol.softexsw.us/")]
    public class AccRates
    {
        [XmlElement(ElementName = "Serial", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string Serial { get; set; }
        [XmlElement(ElementName = "Offers", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string Offers { get; set; }
        [XmlElement(ElementName = "Hotel", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string Hotel { get; set; }
        [XmlElement(ElementName = "RoomType", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string RoomType { get; set; }
        [XmlElement(ElementName = "MealPlan", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string MealPlan { get; set; }
        [XmlElement(ElementName = "RatePerNight", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string RatePerNight { get; set; }
        [XmlElement(ElementName = "RatePerStay", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string RatePerStay { get; set; }
        [XmlElement(ElementName = "Availability", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string Availability { get; set; }
        [XmlElement(ElementName = "IsNonRefundable", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string IsNonRefundable { get; set; }
        [XmlElement(ElementName = "CancellationPolicy", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string CancellationPolicy { get; set; }
        [XmlElement(ElementName = "HasMealUpgrade", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string HasMealUpgrade { get; set; }
        [XmlElement(ElementName = "Occupancy", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string Occupancy { get; set; }
        [XmlElement(ElementName = "SourceRoomInfo", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string SourceRoomInfo { get; set; }
        [XmlElement(ElementName = "RequestID", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string RequestID { get; set; }
        /// <summary>
        /// The diffgram id and msdata rowOrder attributes, which a .NET DataSet writes on each row
        /// of a diffgram. They are matched by namespace, not by prefix.
        /// </summary>
        [XmlAttribute(AttributeName = "id", Namespace = "urn:schemas-microsoft-com:xml-diffgram-v1")]
        public  string Id { get; set; }
        [XmlAttribute(AttributeName = "rowOrder", Namespace = "urn:schemas-microsoft-com:xml-msdata")]
        public  string RowOrder { get; set; }
    }

    /// <summary>
    /// One hotel row; each Hotels element in D describes a single hotel, and repeated elements
    /// collect into D.Hotels.
    /// </summary>
    [XmlRoot(ElementName = "Hotels", Namespace = "http://travelcontrol.softexsw.us/")]
    public class Hotels
    {
        [XmlElement(ElementName = "HotelID", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string HotelID { get; set; }
        [XmlElement(ElementName = "Name", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string Name { get; set; }
        [XmlElement(ElementName = "LargeImgLink", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string LargeImgLink { get; set; }
        [XmlElement(ElementName = "SmallImgLink", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string SmallImgLink { get; set; }
    }

    /// <summary>
    /// One room type row pairing an ID with its name; repeated elements collect into D.RoomTypes.
    /// </summary>
    [XmlRoot(ElementName = "RoomTypes", Namespace = "http://travelcontrol.softexsw.us/")]
    public class RoomTypes
    {
        [XmlElement(ElementName = "RoomTypeID", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string RoomTypeID { get; set; }
        [XmlElement(ElementName = "RoomTypeName", Namespace = "http://travelcontrol.softexsw.us/")]
        public  string RoomTypeName { get; set; }
    }

    /// <summary>
    /// Holds both the availability lists and the confirmation, location, Analysis and Cancellation
    /// members. A response fills only the members it contains and leaves the rest null.
    /// </summary>
    [XmlRoot(ElementName = "D", Namespace = "http://travelcontrol.softexsw.us/")]
    public class D
    {
        /// <summary>
        /// The three lists take repeated sibling elements without a wrapper, so rows of different
        /// kinds can arrive interleaved and still land in their own lists.
        /// </summary>
        [XmlElement(ElementName = "AccRates", Namespace = "http://travelcontrol.softexsw.us/")]
        public List<AccRates> AccRates { get; set; }
        [XmlElement(ElementName = "Hotels", Namespace = "http://travelcontrol.softexsw.us/")]
        public List<Hotels> Hotels { get; set; }
        [XmlElement(ElementName = "RoomTypes", Namespace = "http://travelcontrol.softexsw.us/")]
        public List<RoomTypes> RoomTypes { get; set; }
        /// <summary>
        /// Unlike the three lists above, these members set no Namespace. They match only when the
        /// element's namespace equals the serializer's default namespace, not merely the service
        /// namespace used by the lists.
        /// </summary>
        [XmlElement(ElementName = "IsConfirmed")]
        public  string IsConfirmed { get; set; }
        [XmlElement(ElementName = "ConfirmationNo")]
        public  string ConfirmationNo { get; set; }
        [XmlElement(ElementName = "CountryID")]
        public  string CountryID { get; set; }
        [XmlElement(ElementName = "CityID")]
        public  string CityID { get; set; }
        [XmlElement(ElementName = "HotelId")]
        public  string HotelId { get; set; }
        [XmlElement(ElementName = "HotelName")]
        public  string HotelName { get; set; }
        [XmlElement(ElementName = "RoomTypeID")]
        public  string RoomTypeID { get; set; }
        [XmlElement(ElementName = "MealPlanID")]
        public  string MealPlanID { get; set; }
        [XmlElement(ElementName = "Analysis")]
        public  List <Analysis> Analysis { get; set; }
        [XmlElement(ElementName = "Cancellation")]
        public List<Cancellation> Cancellation { get; set; }
        [XmlAttribute(AttributeName = "xmlns")]
        public  string Xmlns { get; set; }
    }

    /// <summary>
    /// The single wrapper element between the operation response and D.
    /// </summary>
    [XmlRoot(ElementName = "CheckAvailability_ViaPropertiesIds_WithFullResponseControlResult", Namespace = "http://travelcontrol.softexsw.us/")]
    public class CheckAvailability_ViaPropertiesIds_WithFullResponseControlResult
    {
        [XmlElement(ElementName = "D", Namespace = "http://travelcontrol.softexsw.us/")]
        public D D { get; set; }
    }

    [XmlRoot(ElementName = "CheckAvailability_ViaPropertiesIds_WithFullResponseControlResponse", Namespace = "http://travelcontrol.softexsw.us/")]
    public class CheckAvailability_ViaPropertiesIds_WithFullResponseControlResponse
    {
        /// <summary>
        /// Both this wrapper and its parent must carry the service namespace, or the chain breaks
        /// and D is never reached.
        /// </summary>
        [XmlElement(ElementName = "CheckAvailability_ViaPropertiesIds_WithFullResponseControlResult", Namespace = "http://travelcontrol.softexsw.us/")]
        public CheckAvailability_ViaPropertiesIds_WithFullResponseControlResult CheckAvailability_ViaPropertiesIds_WithFullResponseControlResult { get; set; }
        [XmlAttribute(AttributeName = "xmlns")]
        public  string Xmlns { get; set; }
    }

    /// <summary>
    /// Each member maps one operation's response element. Because a message carries one operation,
    /// normally just one member is non-null, and callers find the result by checking which one.
    /// </summary>
    [XmlRoot(ElementName = "Body", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class Body
    {
        [XmlElement(ElementName = "CheckAvailability_ViaPropertiesIds_WithFullResponseControlResponse", Namespace = "http://travelcontrol.softexsw.us/")]
        public CheckAvailability_ViaPropertiesIds_WithFullResponseControlResponse CheckAvailability_ViaPropertiesIds_WithFullResponseControlResponse { get; set; }
        [XmlElement(ElementName = "CancelHotelReservationResponse", Namespace = "http://travelcontrol.softexsw.us/")]
        public CancelHotelReservationResponse CancelHotelReservationResponse { get; set; }
        [XmlElement(ElementName = "CheckHotelCancellationChargesResponse", Namespace = "http://travelcontrol.softexsw.us/")]
        public CheckHotelCancellationChargesResponse CheckHotelCancellationChargesResponse { get; set; }
        [XmlElement(ElementName = "GetFileDetailsResponse", Namespace = "http://travelcontrol.softexsw.us/")]
        public GetFileDetailsResponse GetFileDetailsResponse { get; set; }
        [XmlElement(ElementName = "GetHotelsConfirmationDetails_ViaFileIDResponse", Namespace = "http://travelcontrol.softexsw.us/")]
        public GetHotelsConfirmationDetails_ViaFileIDResponse GetHotelsConfirmationDetails_ViaFileIDResponse { get; set; }
        [XmlElement(ElementName = "SubmitBooking_AccomodationResponse", Namespace = "http://travelcontrol.softexsw.us/")]
        public SubmitBooking_AccomodationResponse SubmitBooking_AccomodationResponse { get; set; }
        [XmlElement(ElementName = "CheckAvailabilityWithCancellation_NoCache_LiveCalculationResponse", Namespace = "http://travelcontrol.softexsw.us/")]
        public CheckAvailabilityWithCancellation_NoCache_LiveCalculationResponse CheckAvailabilityWithCancellation_NoCache_LiveCalculationResponse { get; set; }
    }

    /// <summary>
    /// The soap, xsi and xsd members are keyed to the reserved xmlns namespace, so they name
    /// namespace-declaration prefixes rather than ordinary attributes.
    /// </summary>
    [XmlRoot(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
    public class Envelope
    {
        [XmlElement(ElementName = "Body", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
        public Body Body { get; set; }
        [XmlAttribute(AttributeName = "soap", Namespace = "http://www.w3.org/2000/xmlns/")]
        public  string Soap { get; set; }
        [XmlAttribute(AttributeName = "xsi", Namespace = "http://www.w3.org/2000/xmlns/")]
        public  string Xsi { get; set; }
        [XmlAttribute(AttributeName = "xsd", Namespace = "http://www.w3.org/2000/xmlns/")]
        public  string Xsd { get; set; }
    }

    /// <summary>
    /// Expects an unqualified HotelResults root wrapping the SOAP envelope. Deserializing a bare
    /// envelope with this type throws because the root element does not match; use Envelope as the
    /// root type for that case.
    /// </summary>
    [XmlRoot(ElementName = "HotelResults")]
    public class HotelResults
    {
        [XmlElement(ElementName = "Envelope", Namespace = "http://schemas.xmlsoap.org/soap/envelope/")]
        public Envelope Envelope { get; set; }
    }
    #endregion


}
