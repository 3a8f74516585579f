using System;
using System.Collections.Generic;

namespace HotelSources
{
    /// <summary>
    /// region/hotel/list response: {"result":{"ids":[...]}}.
    /// </summary>
    public class HotelLists
    {
        public RateHawkIdList result { get; set; }
    }

    public class RateHawkIdList
    {
        public List<string> ids { get; set; }
    }

    /// <summary>
    /// The search responses wrapped as {"HotelResults":[...]}, or the hotel/info response {"data":{...}}.
    /// </summary>
    public class Root
    {
        public List<HotelResults> HotelResults { get; set; }
        public RateHawkHotelInfo data { get; set; }
    }

    /// <summary>
    /// hotel/rates or hotelpage response: {"result":{"hotels":[...]}}.
    /// </summary>
    public class HotelResults
    {
        public RateHawkSearchResult result { get; set; }
    }

    public class RateHawkSearchResult
    {
        public List<RateHawkHotel> hotels { get; set; }
    }

    public class RateHawkHotel
    {
        public string id { get; set; }
        public List<RateHawkRate> rates { get; set; }
    }

    /// <summary>
    /// One rate of a hotel; non_refundable counts only as the string "true".
    /// </summary>
    public class RateHawkRate
    {
        public string room_name { get; set; }
        public string meal { get; set; }
        public string rate_price { get; set; }
        public string rate_currency { get; set; }
        public string book_hash { get; set; }
        public object non_refundable { get; set; }
        public RateHawkCancellationInfo cancellation_info { get; set; }
        public RateHawkPaymentOptions payment_options { get; set; }
    }

    public class RateHawkPaymentOptions
    {
        public List<RateHawkPaymentType> payment_types { get; set; }
    }

    public class RateHawkPaymentType
    {
        public RateHawkTaxData tax_data { get; set; }
    }

    public class RateHawkTaxData
    {
        public List<RateHawkTax> taxes { get; set; }
    }

    public class RateHawkTax
    {
        public bool included_by_supplier { get; set; }
        public string currency_code { get; set; }
        public string amount { get; set; }
        public string trans_key { get; set; }
    }

    public class RateHawkCancellationInfo
    {
        public DateTime? free_cancellation_before { get; set; }
        public List<RateHawkPolicy> policies { get; set; }
    }

    /// <summary>
    /// A penalty window; start_at or end_at is null when open-ended.
    /// </summary>
    public class RateHawkPolicy
    {
        public string start_at { get; set; }
        public string end_at { get; set; }
        public RateHawkPenalty penalty { get; set; }
    }

    public class RateHawkPenalty
    {
        public string amount { get; set; }
    }

    /// <summary>
    /// hotel/info data: image urls (with a {size} token) and amenity groups.
    /// </summary>
    public class RateHawkHotelInfo
    {
        public List<string> images { get; set; }
        public List<AmenityGroup> amenity_groups { get; set; }
    }

    public class AmenityGroup
    {
        public string group_name { get; set; }
        public List<string> amenities { get; set; }
    }

    /// <summary>
    /// order/status response: {"result":{"status":...,"partner_order_id":...,"order_id":...}}.
    /// </summary>
    public class BookResponse
    {
        public RateHawkOrderStatus Result { get; set; }
    }

    public class RateHawkOrderStatus
    {
        public string status { get; set; }
        public string partner_order_id { get; set; }
        public string order_id { get; set; }
    }
}
