/*
 * Defines the document shapes that the logging methods store in and read from the MongoDB HotelLog
 * database. HotelLog rows hold one traced step. BookingLog rows hold a whole booking's request and
 * response pairs.
 */
using MongoDB.Bson;
using System;

namespace Core
{
    public class HotelLog
    {
        /// <summary>
        /// This maps to the Mongo document key. None of the shown inserts set it.
        /// </summary>
        public ObjectId _id { set; get; }
        public string TraceId { set; get; }
        public string Supplier { set; get; }
        public string MethodName { set; get; }
        public string Status { set; get; }
        public string ShortMessage { set; get; }
        public string DetailMessage { set; get; }
        public DateTime UpdatedDate { set; get; }
        public string IpAddress { set; get; }
        public string ApiName { set; get; }
        public string UserName { set; get; }
        public string Password { set; get; }
        public int AccessCode { get; set; }
        public int SupplierCount { get; set; }
        public int ParseCount { get; set; }
        public string Request { get; set; }
        public string Response { get; set; }
        /// <summary>
        /// The value is the text "x,y", where each part is "1" when Request or Response, in that
        /// order, was non-empty.
        /// </summary>
        public string RecordExist { get; set; }
    }
    public class BookingLog
    {
        public ObjectId _id { get; set; }
        public string TraceId { set; get; }
        public string BookingId { set; get; }
        public string Supplier { get; set; }
        public string ClientName { set; get; }
        public string Status { set; get; }
        public string GTSearchRQ { set; get; }
        public string GTSearchRS { set; get; }
        public string GTPriceRQ { set; get; }
        public string GTPriceRS { set; get; }
        public string GTCheckRateRQ { set; get; }
        public string GTCheckRateRS { set; get; }
        public string GTBookRQ { set; get; }
        public string GTBookRS { set; get; }
        public string SupplierSearchRQ { set; get; }
        public string SupplierSearchRS { set; get; }
        public string SupplierPriceRQ { set; get; }
        public string SupplierPriceRS { set; get; }
        public string SupplierCheckRateRQ { set; get; }
        public string SupplierCheckRateRS { set; get; }
        public string SupplierBookRQ { set; get; }
        public string SupplierBookRS { set; get; }
        /// <summary>
        /// GetBookingDetail returns this value. None of the shown inserts fill it.
        /// </summary>
        public string SupplierRef { set; get; }
        public DateTime BookingDate { get; set; }
        public string IPAddress { get; set; }
        public string ApiName { get; set; }
        public string UserName { set; get; }
        /// <summary>
        /// The logging methods put only the masked form here, either "****" or the empty value.
        /// </summary>
        public string Password { set; get; }
        public int AccessCode { get; set; }

    }
}
