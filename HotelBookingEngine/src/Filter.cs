using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization
    /// <summary>
    /// Contains the Filters for Hotels Categorized According To Suppliers
    /// </summary>
    public class Filter
    {
        #region Properties
        /// <summary>
        /// List of all the Basic Amenities to Filter Hotels
        /// </summary>
        public string BasicAmenities { get; set; }

        /// <summary>
        /// List of Rating of the Hotel to Filter Hotels
        /// </summary>
        public string HotelRating { get; set; }

        /// <summary>
        /// List of All the Bed Types to Filter Hotels
        /// </summary>
        public string BedType { get; set; }

        /// <summary>
        /// List of All the Meals Offered to Filter Hotels
        /// </summary>
        public string Meals { get; set; }

        /// <summary>
        /// List of All the Property Types to Filter Hotels.Ex:Hotel,Resort
        /// </summary>
        public string PropertyType { get; set; }
        #endregion
    }
    #endregion
}
