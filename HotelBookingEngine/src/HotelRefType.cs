using System;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization

    #region class HotelRefType
    /// <summary>
    /// Hotel Reference containing Hotel Id, Source Id and Board Basis
    /// </summary>
    public class HotelRefType
    {
        #region Properties
        /// <summary>
        /// Hotel Code / Hotel Id Of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string HotelId { get; set; }

        /// <summary>
        /// SourceId of the Room
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public int SourceId {get;set;}

        /// <summary>
        /// Value used to indicate what the rates for the accommodation include
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string BoardBasis { get; set; }

        #endregion
    }
    #endregion
    
    #endregion
}
