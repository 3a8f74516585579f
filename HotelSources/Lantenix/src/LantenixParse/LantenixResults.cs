namespace HotelSources.LantenixParse
{
    /// <summary>
    /// One element of an inline XSD schema. Only its place in Sequence and Choice is needed; none of
    /// its attributes are read.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "element", Namespace = "http://www.w3.org/2001/XMLSchema")]
    public class Element
    {
    }

    /// <summary>
    /// The booking reply. FileID is the supplier's file number, kept as the booking reference and sent
    /// back to confirm and to cancel.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "Booking_Accommodation_Result", Namespace = "http://travelcontrol.softexsw.us/")]
    public class Booking_Accommodation_Result
    {
        [System.Xml.Serialization.XmlElement(ElementName = "FileID", Namespace = "http://travelcontrol.softexsw.us/")]
        public string FileID { get; set; }
    }

    /// <summary>
    /// Result text of a file reply, in the dtcws namespace. Nothing reads it.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "ResultTxt", Namespace = "http://dtcws.softexsw.us")]
    public class ResultTxt
    {
    }

    /// <summary>
    /// The code the cancellation charge check hands out; it must be sent back with the cancel itself.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "CancelCode", Namespace = "http://dtcws.softexsw.us")]
    public class CancelCode
    {
        [System.Xml.Serialization.XmlText]
        public string Text { get; set; }
    }

    /// <summary>
    /// The cancellation charge, in the dtcws namespace. Nothing reads it.
    /// </summary>
    [System.Xml.Serialization.XmlRoot(ElementName = "Amount", Namespace = "http://dtcws.softexsw.us")]
    public class Amount
    {
    }
}
