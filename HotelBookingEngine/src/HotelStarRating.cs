using System;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization

    #region class HotelStarRating
    /// <summary>
    /// Summary description for HotelStarRating
    /// </summary>
    public class HotelStarRating
    {
        #region Properties
        /// <summary>
        /// Gets or sets the minimum possible hotel rating to search hotels
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string MinRating { get; set; }

        /// <summary>
        /// Gets or sets the maximum possible hotel rating to search hotels
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string MaxRating { get; set; }
        #endregion
    }
    #endregion
    #endregion
}
