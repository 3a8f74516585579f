/*
 * One markup rule: nullable scope filters for country, state, city, hotel and supplier, booking
 * and service date windows, and a fixed value plus a percentage. Search and booking requests keep
 * a List of these under XmlIgnore.
 */
using System;
using System.Data.SqlClient;
using Technology.Data;

namespace HotelBookingEngine
{
    public class Markup
    {
        #region Request Properties
        public int MarkupId { get; set; }
        public int UserId  {get;set;}
        public int ComponentTypeId{get;set;}
        public string AirlineCode{get;set;}
        public int? CountryId{get;set;}
        public int? StateId{get;set;}
        public int? CityId{get;set;}
        public long? HotelId{get;set;}
        public int? SupplierId{get;set;}
        public bool IsAdult{get;set;}
        public bool IsChild{get;set;}
        public string Destination{get;set;}
        /// <summary>
        /// Date bounds are nullable, so a window can be open at either end; the matching time
        /// bounds are plain strings.
        /// </summary>
        public DateTime? BookingDateFrom{get;set;}
        public DateTime? BookingDateTo{get;set;}
        public DateTime? ServiceDateFrom{get;set;}
        public DateTime? ServiceDateTo{get;set;}
        public string BookingTimeFrom{get;set;}
        public string BookingTimeTo{get;set;}
        public decimal MarkupValue{get;set;}
        public decimal MarkupPercentage{get;set;}
        public bool IsActive{get;set;}

        public string SupplierName { get; set; }
        #endregion
    }
}
