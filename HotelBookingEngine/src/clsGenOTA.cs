using System;
using System.ServiceModel;
using System.Xml;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    public class HotelFacilities
    {
        public string Type { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }

    public enum AmountPercentTypeBasisType
    {
        /// <remarks/>
        FullStay,

        /// <remarks/>
        Nights,

        /// <remarks/>
        FirstLast,

        /// <remarks/>
        Amount,

        /// <remarks/>
        Percent,

        // Bases named by the handler, the coordinator and the supplier adapters.
        FIXED,
        PERCENT,
        NIGHTS,
        ChargeableRateInfo,
        FixedAmount,
        TotalStayValue,
        NightsValue,
        DeadlineBased,
        Cancellation,
        FullStayCost,
        FlatValue,
        Item3,
        PercentOfRoomsRateOfStayDateRange,
        AmountRequiredToGuaranteeReservation,
        NightsAtRoomRateOfPartyRoomsPartyGuests,
        FirstNightRoomAndTax,
    }
    public enum AvailabilityStatusType
    {

        /// <remarks/>
        Available,

        /// <remarks/>
        OnRequest,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.opentravel.org/OTA/2003/05")]
    public enum BookStatus
    {

        /// <remarks/>
        Ignore,

        /// <remarks/>
        Book,

        /// <remarks/>
        Cancel,

        /// <remarks/>
        VerifyPrice,
    }
}
