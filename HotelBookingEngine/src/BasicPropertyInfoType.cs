using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization
    /// <summary>
    /// Summary description for BasicPropertyInfoType
    /// </summary>
    public class BasicPropertyInfoType
    {
        #region Properties
        /// <summary>
        /// Gets or Sets the GEO Location of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Latitude {get;set;}
        
        /// <summary>
        /// Gets or Sets the GEO Location of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Longitude {get;set;}

        /// <summary>
        /// Gets or Sets the HotelAmenity of the Hotel
        /// </summary>
        public BasicAmenity HotelAmenity { get; set; }

        /// <summary>
        /// Gets or Sets the AddressType of the Hotel
        /// </summary>
        public AddressType Address { get; set; }

        /// <summary>
        /// Gets or Sets the Chain Code / Brand Id of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ChainCode { get; set; }

        /// <summary>
        /// Gets or Sets the Rating Value of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string StarRating { get; set; }

        /// <summary>
        /// Gets or Sets the Hotel Code / Hotel Id
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string HotelCode { get; set; }

        /// <summary>
        /// Gets or Sets the Hotel Name
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string HotelName { get; set; }

        /// <summary>
        /// Gets or Sets the Chain Name / Brand Name of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ChainName { get; set; }

        /// <summary>
        /// Gets or Sets Brand Name of the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string BrandName { get; set; }

        /// <summary>
        /// Gets or Sets the Hotel Picture URLs
        /// </summary>
        public string HotelPictures { get; set; }

        /// <summary>
        /// Gets or Sets the HotelDescription
        /// </summary>
        public string HotelDescription { get; set; }
        
        /// <summary>
        /// Gets or Sets the Offer for Hotel
        /// </summary>
        public string Offer { get; set; }

        /// <summary>
        /// Gets or Sets the Meals Offered by the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Meals { get; set; }
        
        /// <summary>
        /// Gets or Sets the Bed Types Offered by the Hotel
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string BedType { get; set; }

        /// <summary>
        /// Gets or Sets the Property Type Ex:Hotel,Resort
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string PropertyType { get; set; }

        /// <summary>
        /// Gets or Sets the Cancellation Policy 
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string CnxPolicy { get; set; }

        /// <summary>
        /// Gets or Sets the List of the Hotel Facilities to be shown on Availability Results Page
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string HotelFacility { get; set; }
        #endregion
    }
    #endregion
}
