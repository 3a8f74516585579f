using System;
using System.Collections.Generic;

namespace HotelSources
{
    /// <summary>
    /// Search answer: {"currency":"GBP","hotels":[{"hotel_code":..,"rooms":[..]}]}; prices are in currency.
    /// </summary>
    public class HotelsProSearchRS
    {
        public string currency { get; set; }
        public List<HotelsProHotel> hotels { get; set; }
    }

    public class HotelsProHotel
    {
        public string hotel_code { get; set; }
        public List<HotelsProRoom> rooms { get; set; }
    }

    /// <summary>
    /// One offer for the whole stay and every requested room; free_cancellation_before is null when
    /// the offer is non-refundable, and after it the whole price is charged.
    /// </summary>
    public class HotelsProRoom
    {
        public string room_code { get; set; }
        public string room_name { get; set; }
        public string meal { get; set; }
        public decimal price { get; set; }
        public DateTime? free_cancellation_before { get; set; }
    }
}
