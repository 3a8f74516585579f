using System;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization
    /// <summary>
    /// Contains the Url, Caption, Category of the Image 
    /// </summary>
    public class Image
    {
        #region Properties
        /// <summary>
        /// Gets or Sets the URL of an Image
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Url { get; set; }

        /// <summary>
        /// Gets or Sets the Caption of an Image
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Caption { get; set; }

        /// <summary>
        /// Gets or Sets the Category of an Image
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Category { get; set; }
        #endregion
    }
    #endregion
}
