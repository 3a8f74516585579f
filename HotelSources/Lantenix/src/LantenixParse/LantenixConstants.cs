/*
 * Maps the XML responses of a hotel booking web service onto plain classes for XmlSerializer. Each
 * operation has an outer Response class that wraps a Result class holding the payload. A caller
 * deserializes one Response root, for example file details, cancellation charges or a booking
 * submission, then walks down through its Result to a File, D or cancellation values. A File in
 * turn holds its Passengers and Services lists. Every scalar value declared here is a string, so
 * dates, prices and flags are neither parsed nor checked during deserialization, and a missing
 * element just leaves its property null.
 */
using System.Collections.Generic;

namespace HotelSources.LantenixParse
{
    /// <summary>
    /// One flat rate row keyed by Acc_Serial, Day, Hotel, RoomType and MealPlan. Price, IsWeekEnd,
    /// AllAvailableRooms and Occupancy stay as raw text, so a Price of "120.50" must be converted
    /// by whoever reads it, with a culture chosen there.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "Analysis")]
    public class Analysis
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Acc_Serial")]
        public string Acc_Serial { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Day")]
        public string Day { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Hotel")]
        public string Hotel { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "RoomType")]
        public string RoomType { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "MealPlan")]
        public string MealPlan { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Price")]
        public string Price { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "IsWeekEnd")]
        public string IsWeekEnd { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Code")]
        public string Code { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "AllAvailableRooms")]
        public string AllAvailableRooms { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Occupancy")]
        public string Occupancy { get; set; }

        /// <summary>
        /// Id and RowOrder are read from attributes on the row's own tag, not from child elements,
        /// in the DiffGram and msdata namespaces that DataSet DiffGram output stamps on each row.
        /// If the namespace on the incoming attribute differs even slightly, the property stays
        /// null.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "id", Namespace = "urn:schemas-microsoft-com:xml-diffgram-v1")]
        public string Id { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "rowOrder", Namespace = "urn:schemas-microsoft-com:xml-msdata")]
        public string RowOrder { get; set; }
    }

    /// <summary>
    /// One cancellation-charge entry covering FromDate to ToDate with an Amount and AmountType, all
    /// kept as text. It carries the same Acc_Serial field as Analysis.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "Cancellation")]
    public class Cancellation
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Acc_Serial")]
        public string Acc_Serial { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "FromDate")]
        public string FromDate { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "ToDate")]
        public string ToDate { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Amount")]
        public string Amount { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "AmountType")]
        public string AmountType { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// The element name is lowercase "roomtypes". XML names are case-sensitive, so an incoming
        /// "RoomTypes" element would not bind and Roomtypes would stay null.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "roomtypes")]
        public string Roomtypes { get; set; }
    }

    /// <summary>
    /// Result wrapper of the availability check; it holds only the D child, which is bound without
    /// a namespace of its own.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "CheckAvailabilityWithCancellation_NoCache_LiveCalculationResult", Namespace = "http://travelcontrol.softexsw.us/")]
    public class CheckAvailabilityWithCancellation_NoCache_LiveCalculationResult
    {
        [System.Xml.Serialization.XmlElement(ElementName = "D")]
        public D D { get; set; }
    }

    /// <summary>
    /// Root of the availability response. XmlSerializer checks the root's name and namespace
    /// against this XmlRoot and throws InvalidOperationException if either differs, so both must
    /// match the service exactly.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "CheckAvailabilityWithCancellation_NoCache_LiveCalculationResponse", Namespace = "http://travelcontrol.softexsw.us/")]
    public class CheckAvailabilityWithCancellation_NoCache_LiveCalculationResponse
    {
        [System.Xml.Serialization.XmlElement(ElementName = "CheckAvailabilityWithCancellation_NoCache_LiveCalculationResult", Namespace = "http://travelcontrol.softexsw.us/")]
        public CheckAvailabilityWithCancellation_NoCache_LiveCalculationResult CheckAvailabilityWithCancellation_NoCache_LiveCalculationResult { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
    }
    /// <summary>
    /// XmlRoot here only matters when File is deserialized as the document root. When File is
    /// nested, the XmlElement on the parent property decides the name and namespace:
    /// GetFileDetailsResult gives it the data namespace, while
    /// GetHotelsConfirmationDetails_ViaFileIDResult gives none.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "File")]
    public class File
    {
        /// <summary>
        /// D is declared without a namespace, unlike every sibling field below, which all use the
        /// data namespace.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "D")]
        public D D { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Serial", Namespace = "http://dtcws.softexsw.us")]
        public string Serial { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Agent", Namespace = "http://dtcws.softexsw.us")]
        public string Agent { get; set; }

        /// <summary>
        /// AdultPax and ChildPax are text counts and are not checked against the number of
        /// PassengerInfo entries in Passengers.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "AdultPax", Namespace = "http://dtcws.softexsw.us")]
        public string AdultPax { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "ChildPax", Namespace = "http://dtcws.softexsw.us")]
        public string ChildPax { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Currency", Namespace = "http://dtcws.softexsw.us")]
        public string Currency { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Market", Namespace = "http://dtcws.softexsw.us")]
        public string Market { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "AgentRef", Namespace = "http://dtcws.softexsw.us")]
        public string AgentRef { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "CurrencyName", Namespace = "http://dtcws.softexsw.us")]
        public string CurrencyName { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "MarketName", Namespace = "http://dtcws.softexsw.us")]
        public string MarketName { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Price", Namespace = "http://dtcws.softexsw.us")]
        public string Price { get; set; }

        /// <summary>
        /// Passengers and Services are wrapper elements around repeated children, for example a
        /// Passengers element holding three PassengerInfo elements. If a wrapper is absent from the
        /// response, this property is null, so callers must test it before reaching the list.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "Passengers", Namespace = "http://dtcws.softexsw.us")]
        public Passengers Passengers { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Services", Namespace = "http://dtcws.softexsw.us")]
        public Services Services { get; set; }
    }

    /// <summary>
    /// Result of the confirmation lookup by file id. Its File child is matched without an explicit
    /// namespace, unlike the File inside GetFileDetailsResult.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "GetHotelsConfirmationDetails_ViaFileIDResult", Namespace = "http://travelcontrol.softexsw.us/")]
    public class GetHotelsConfirmationDetails_ViaFileIDResult
    {
        [System.Xml.Serialization.XmlElement(ElementName = "File")]
        public File File { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "GetHotelsConfirmationDetails_ViaFileIDResponse", Namespace = "http://travelcontrol.softexsw.us/")]
    public class GetHotelsConfirmationDetails_ViaFileIDResponse
    {
        [System.Xml.Serialization.XmlElement(ElementName = "GetHotelsConfirmationDetails_ViaFileIDResult", Namespace = "http://travelcontrol.softexsw.us/")]
        public GetHotelsConfirmationDetails_ViaFileIDResult GetHotelsConfirmationDetails_ViaFileIDResult { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
    }

    /// <summary>
    /// Mirrors an xs:sequence from an inline XML Schema. Because XmlElement sits directly on the
    /// List, each repeated element child becomes one list entry with no wrapper element between
    /// them.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "sequence", Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class Sequence
    {
        [System.Xml.Serialization.XmlElement(ElementName = "element", Namespace = "http://www.w3.org/2001/XMLSchema")]
        public List<Element> Element { get; set; }
    }

    /// <summary>
    /// Mirrors an xs:choice; it has the same flattened Element list as Sequence, plus the
    /// occurrence bounds.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "choice", Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class Choice
    {
        [System.Xml.Serialization.XmlElement(ElementName = "element", Namespace = "http://www.w3.org/2001/XMLSchema")]
        public List<Element> Element { get; set; }

        /// <summary>
        /// MinOccurs and MaxOccurs are strings because the schema allows maxOccurs="unbounded",
        /// which would not fit a numeric property; minOccurs="0" maxOccurs="unbounded" is read as
        /// the two strings "0" and "unbounded".
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "minOccurs")]
        public string MinOccurs { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "maxOccurs")]
        public string MaxOccurs { get; set; }
    }

    /// <summary>
    /// Result of a booking submission; Booking_Accommodation_Result is bound with no namespace on
    /// its XmlElement.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "SubmitBooking_AccomodationResult", Namespace = "http://travelcontrol.softexsw.us/")]
    public class SubmitBooking_AccomodationResult
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Booking_Accommodation_Result")]
        public Booking_Accommodation_Result Booking_Accommodation_Result { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "SubmitBooking_AccomodationResponse", Namespace = "http://travelcontrol.softexsw.us/")]
    public class SubmitBooking_AccomodationResponse
    {
        [System.Xml.Serialization.XmlElement(ElementName = "SubmitBooking_AccomodationResult", Namespace = "http://travelcontrol.softexsw.us/")]
        public SubmitBooking_AccomodationResult SubmitBooking_AccomodationResult { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
    }

    /// <summary>
    /// One traveller of a file. Age, IsPrimary and PassType are kept as unparsed text, so an empty
    /// Age element yields an empty string rather than a parse error.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "PassengerInfo", Namespace = "http://dtcws.softexsw.us")]
    public class PassengerInfo
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Serial", Namespace = "http://dtcws.softexsw.us")]
        public string Serial { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Age", Namespace = "http://dtcws.softexsw.us")]
        public string Age { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Name", Namespace = "http://dtcws.softexsw.us")]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "IsPrimary", Namespace = "http://dtcws.softexsw.us")]
        public string IsPrimary { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "PassType", Namespace = "http://dtcws.softexsw.us")]
        public string PassType { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "Passengers", Namespace = "http://dtcws.softexsw.us")]
    public class Passengers
    {
        /// <summary>
        /// One PassengerInfo per traveller of the file.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "PassengerInfo", Namespace = "http://dtcws.softexsw.us")]
        public List<PassengerInfo> PassengerInfo { get; set; }
    }

    /// <summary>
    /// One booked service of a file with its own FromDate, ToDate, ConfNo and Price. These are held
    /// per service, separately from the Price on File, and nothing here relates the two.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "ServiceInfo", Namespace = "http://dtcws.softexsw.us")]
    public class ServiceInfo
    {
        [System.Xml.Serialization.XmlElement(ElementName = "Serial", Namespace = "http://dtcws.softexsw.us")]
        public string Serial { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Product", Namespace = "http://dtcws.softexsw.us")]
        public string Product { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "ServiceType", Namespace = "http://dtcws.softexsw.us")]
        public string ServiceType { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "ProductName", Namespace = "http://dtcws.softexsw.us")]
        public string ProductName { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "FromDate", Namespace = "http://dtcws.softexsw.us")]
        public string FromDate { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "ToDate", Namespace = "http://dtcws.softexsw.us")]
        public string ToDate { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "ConfNo", Namespace = "http://dtcws.softexsw.us")]
        public string ConfNo { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Price", Namespace = "http://dtcws.softexsw.us")]
        public string Price { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "Services", Namespace = "http://dtcws.softexsw.us")]
    public class Services
    {
        /// <summary>
        /// One ServiceInfo per booked service of the file, like PassengerInfo.
        /// </summary>
        [System.Xml.Serialization.XmlElement(ElementName = "ServiceInfo", Namespace = "http://dtcws.softexsw.us")]
        public List<ServiceInfo> ServiceInfo { get; set; }
    }

    /// <summary>
    /// Result of the file-details call. File and ResultTxt are both read from the data namespace,
    /// not the operation namespace of this wrapper.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "GetFileDetailsResult", Namespace = "http://travelcontrol.softexsw.us/")]
    public class GetFileDetailsResult
    {
        [System.Xml.Serialization.XmlElement(ElementName = "File", Namespace = "http://dtcws.softexsw.us")]
        public File File { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "ResultTxt", Namespace = "http://dtcws.softexsw.us")]
        public ResultTxt ResultTxt { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "GetFileDetailsResponse", Namespace = "http://travelcontrol.softexsw.us/")]
    public class GetFileDetailsResponse
    {
        [System.Xml.Serialization.XmlElement(ElementName = "GetFileDetailsResult", Namespace = "http://travelcontrol.softexsw.us/")]
        public GetFileDetailsResult GetFileDetailsResult { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
    }

    /// <summary>
    /// Result of the cancellation-charge check. Here CancelCode and Amount bind to their own
    /// classes, whereas Cancellation keeps Amount as a plain string.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "CheckHotelCancellationChargesResult", Namespace = "http://travelcontrol.softexsw.us/")]
    public class CheckHotelCancellationChargesResult
    {
        [System.Xml.Serialization.XmlElement(ElementName = "CancelCode", Namespace = "http://dtcws.softexsw.us")]
        public CancelCode CancelCode { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "Amount", Namespace = "http://dtcws.softexsw.us")]
        public Amount Amount { get; set; }

        [System.Xml.Serialization.XmlElement(ElementName = "ResultTxt", Namespace = "http://dtcws.softexsw.us")]
        public ResultTxt ResultTxt { get; set; }
    }

    [System.Xml.Serialization.XmlRoot(ElementName = "CheckHotelCancellationChargesResponse", Namespace = "http://travelcontrol.softexsw.us/")]
    public class CheckHotelCancellationChargesResponse
    {
        [System.Xml.Serialization.XmlElement(ElementName = "CheckHotelCancellationChargesResult", Namespace = "http://travelcontrol.softexsw.us/")]
        public CheckHotelCancellationChargesResult CheckHotelCancellationChargesResult { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
    }

    /// <summary>
    /// Unlike the other responses, the result is bound straight to a string, so the text content of
    /// the result element is taken as is, with no nested Result class to walk through.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "CancelHotelReservationResponse", Namespace = "http://travelcontrol.softexsw.us/")]
    public class CancelHotelReservationResponse
    {
        [System.Xml.Serialization.XmlElement(ElementName = "CancelHotelReservationResult", Namespace = "http://travelcontrol.softexsw.us/")]
        public string CancelHotelReservationResult { get; set; }

        [System.Xml.Serialization.XmlAttribute(AttributeName = "xmlns")]
        public string Xmlns { get; set; }
    }




}
