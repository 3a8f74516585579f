/*
 * Connects the engine to the HotelsPro JSON service. getCredentials copies the agent's PRO user
 * name and password into static fields, GetSupplierRS sends an authenticated GET and returns the
 * raw answer, and GetSearchRS or GetRoomRS turn that answer into the common search or room
 * response. The credential fields are static, so every instance in the process shares them, and
 * getCredentials must run before GetSupplierRS for the call to carry the agent's login. Both
 * parsers convert prices into the requested currency and pass supplier cancellation dates through
 * CancelPolicy, which moves them earlier by the agent's PrePaymentDeadline.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using HotelBookingEngine;
using Core;
using Newtonsoft.Json;

namespace HotelSources
{
    public partial class HotelsPro
    {
        /// <summary>
        /// Written through ref by getCredentials and read by GetSupplierRS to build the Basic
        /// header; being static, they hold the last agent's values for every instance.
        /// </summary>
        public static string _userName = string.Empty, _password = string.Empty;
        /// <summary>
        /// Read once when the type is initialised; the request path is appended to it as it stands,
        /// so the setting must carry any separator the path needs.
        /// </summary>
        public static string HotelActionURL = ConfigurationManager.AppSettings["HotelsProUrl"] ?? string.Empty;

        /// <summary>
        /// HotelsPro Credentials: _userName and _password
        /// </summary>
        /// <param name="AgentSupplierMapping">Supplier Mapping</param>
        /// <returns>true when the agent is mapped to HotelsPro</returns>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            string miscellaneousField = string.Empty;
            // PRO is matched case-insensitively against SupplierCode and the live credentials are
            // taken; when no mapping matches, false is returned and the static fields keep their
            // earlier values.
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref miscellaneousField, traceid, "PRO", true);
        }

        /// <summary>
        /// GETs HotelActionURL + request with Basic authentication; false on an empty request, a failed
        /// call or an answer carrying an "error" key.
        /// </summary>
        /// <param name="request">relative path and query</param>
        /// <param name="response">supplier JSON answer, or the serialized error</param>
        private bool GetSupplierRS(string request, ref string response)
        {
            // Any exception below, including the WebException that GetResponse throws for an HTTP
            // error status and a JSON parse failure, ends in the catch with a serialized error and
            // false.
            try
            {
                // Nothing is sent, and response keeps whatever it held on entry.
                if (string.IsNullOrEmpty(request))
                    return false;
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(HotelActionURL + request));
                webRequest.Method = "GET";
                webRequest.Accept = "application/json";
                // Basic credentials are the Base64 of UTF-8 "user:password"; user "a" and password
                // "b" give "Basic YTpi".
                webRequest.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_userName + ":" + _password)));
                // Automatic decompression is not enabled, so a gzip body is unpacked by hand
                // below.
                webRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip");
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    StreamReader reader;
                    // Only a gzip Content-Encoding, in any letter case, is decompressed; any other
                    // body is read as plain text.
                    if (webResponse.Headers.Get("Content-Encoding") != null && webResponse.Headers.Get("Content-Encoding").ToLower() == "gzip")
                        reader = new StreamReader(new System.IO.Compression.GZipStream(webResponse.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress));
                    else
                        reader = new StreamReader(webResponse.GetResponseStream());
                    // Assigned before the error check, so the caller gets the supplier's text even
                    // when false is returned.
                    response = reader.ReadToEnd();
                }
                // An answer with a top-level "error" key, such as {"error":"..."}, returns false;
                // an answer that is not a JSON object makes Parse throw.
                return Newtonsoft.Json.Linq.JObject.Parse(response).SelectToken("error") == null;
            }
            catch (Exception ex)
            {
                // Overwrites any text already read with the serialized message, tagged with
                // traceid.
                response = Audit.SerializeError(ex.Message, traceid);
                return false;
            }
        }

        /// <summary>
        /// Adds every hotel with static data and a priced offer (of the MealType filter, if any) to the
        /// response, at its cheapest offer.
        /// </summary>
        /// <param name="searchRS">supplier JSON answer</param>
        /// <param name="response">common search response</param>
        /// <param name="supplierCount">hotels the supplier returned</param>
        /// <param name="parseCount">hotels added</param>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int supplierCount, ref int parseCount)
        {
            // An exception stops the loop, but hotels already added and counts already raised stay
            // in the response; the failure is only logged.
            try
            {
                HotelsProSearchRS results = JsonConvert.DeserializeObject<HotelsProSearchRS>(searchRS);
                // The rate is 1 when the supplier's currency is the requested one, otherwise the
                // factor of the first conversion entry from that currency; price 100 at factor
                // 1.25 gives 125.00.
                decimal conversionRate = results.currency == _searchRequest.GeneralInfo.RequestedCurrency ? 1 : _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == results.currency).FirstOrDefault().CurrentConversionFactor;
                // Static data is loaded once per search request and kept on it for later calls;
                // only CountryCode is set, so GTCityId goes in as 0.
                if (_searchRequest.dsHotelData == null)
                {
                    HotelStaticData objHotelStaticData = new HotelStaticData();
                    objHotelStaticData.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                    _searchRequest.dsHotelData = objHotelStaticData.GetHotelDetail();
                }
                foreach (HotelsProHotel hotel in results.hotels)
                {
                    // Counts every hotel the supplier returned, including those skipped below.
                    supplierCount++;
                    HotelStay hotelStay = new HotelStay();
                    hotelStay.SourceId = (int)HotelSource.HotelsPro;
                    hotelStay.BasicPropertyInfo = new BasicPropertyInfoType();
                    hotelStay.BasicPropertyInfo.HotelCode = hotel.hotel_code;
                    // Fills name and other details by finding the code in the HotelsPro column of
                    // the static data.
                    HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, HotelSource.HotelsPro.ToString(), ref response, ref hotelStay);
                    // Hotels with no static data are left out.
                    if (string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.HotelName))
                        continue;
                    // A totalFare of 0 means no offer has been taken yet.
                    decimal totalFare = 0;
                    string cheapestMeal = string.Empty;
                    DateTime deadline = DateTime.Now;
                    foreach (HotelsProRoom room in hotel.rooms)
                    {
                        string meal = MapHotelBoardBasis.GetMappedBoardBasis(room.meal);
                        // The MealType filter is a comma list compared uppercased with the mapped
                        // meal; with "bb,ro" an offer mapped to HB is skipped.
                        if (!string.IsNullOrEmpty(_searchRequest.Request.MealType) && !_searchRequest.Request.MealType.ToUpper().Split(',').Contains(meal))
                            continue;
                        // The response-wide filter collects master board bases only, comma-joined;
                        // the hotel's own list below takes every mapped meal.
                        if ((response.Filter.Meals == null || !response.Filter.Meals.Contains(meal)) && MapHotelBoardBasis.IsMasterBoardBasis(meal))
                            response.Filter.Meals = response.Filter.Meals + (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + meal;
                        if (hotelStay.BasicPropertyInfo.Meals == null || !hotelStay.BasicPropertyInfo.Meals.Contains(meal))
                            hotelStay.BasicPropertyInfo.Meals = hotelStay.BasicPropertyInfo.Meals + (!string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.Meals) ? "," : "") + meal;
                        // Keeps the cheapest converted price; the comparison is strict, so the
                        // first of equal prices wins. Offers of 120.004 and 95.5 at rate 1 give
                        // 120.00, then 95.50 with its meal and deadline.
                        if (totalFare == 0 || totalFare > Math.Round(room.price * conversionRate, 2))
                        {
                            totalFare = Math.Round(room.price * conversionRate, 2);
                            cheapestMeal = meal;
                            // An offer without a free-cancellation date takes the current time,
                            // which getCnxPolicy turns into Non Refundable whenever
                            // PrePaymentDeadline is 0 or more.
                            deadline = room.free_cancellation_before ?? DateTime.Now;
                        }
                    }
                    // A hotel whose every offer was filtered out keeps totalFare 0 and is dropped
                    // without raising parseCount.
                    if (totalFare > 0)
                    {
                        // A deadline ten days ahead with PrePaymentDeadline 3 gives "Free CXL
                        // until" the date seven days ahead.
                        hotelStay.BasicPropertyInfo.CnxPolicy = CancelPolicy.getCnxPolicy(deadline, _searchRequest.Agent.PrePaymentDeadline);
                        // BedType carries the cheapest offer's meal.
                        hotelStay.BasicPropertyInfo.BedType = cheapestMeal;
                        hotelStay.TotalAmount = totalFare;
                        parseCount++;
                        response.HotelStays.Add(hotelStay);
                    }
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.SearchRQHotel.ToString(), ex.Message, ex.ToString(), "HotelsPro", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// The offers of one hotel of the search answer as a serialized HotelRoomRS: one room type per
        /// offer, free cancellation until the supplier's date, then the whole price.
        /// </summary>
        /// <param name="searchRS">supplier JSON answer of the search</param>
        /// <param name="hotelId">"GTHotelId|supplier hotel code"</param>
        /// <returns>HotelRoomRS XML, empty when the hotel is not in the answer</returns>
        private string GetRoomRS(string searchRS, string hotelId)
        {
            string roomRS = string.Empty;
            try
            {
                // hotelId is "GTHotelId|code"; a value without '|' makes index 1 throw, which
                // returns the serialized error.
                string[] hotelIdParts = hotelId.Split('|');
                HotelsProSearchRS results = JsonConvert.DeserializeObject<HotelsProSearchRS>(searchRS);
                // Matched by exact code; with no match roomRS stays empty.
                HotelsProHotel hotel = results.hotels.FirstOrDefault(h => h.hotel_code == hotelIdParts[1]);
                if (hotel != null)
                {
                    decimal conversionRate = results.currency == _searchRequest.GeneralInfo.RequestedCurrency ? 1 : _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == results.currency).FirstOrDefault().CurrentConversionFactor;
                    HotelRoomRS objHotelRoom = new HotelRoomRS();
                    BasicAmenity objAmenities = new BasicAmenity();
                    string otherAmenities = string.Empty;
                    objHotelRoom.EchoToken = _searchRequest.EchoToken;
                    objHotelRoom.TransactionIdentifier = traceid;
                    objHotelRoom.TimeStamp = DateTime.Now;
                    objHotelRoom.SourceId = (int)HotelSource.HotelsPro;
                    objHotelRoom.HotelCode = hotel.hotel_code;
                    HotelStaticData objStaticData = new HotelStaticData();
                    objStaticData.GTHotelId = hotelIdParts[0];
                    // Hotel details are read from the database on each call, keyed by the
                    // GTHotelId part.
                    DataSet dsHotelData = objStaticData.GetHotelDetailByGTHotelId();
                    if (dsHotelData != null)
                        HotelProperty.GetHotelData(ref objHotelRoom, dsHotelData, ref objAmenities, ref otherAmenities);
                    objHotelRoom.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                    objHotelRoom.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                    HotelProperty.GetCityInfo(ref objHotelRoom, _searchRequest.Request.HotelCity);
                    List<RoomsType> roomsType = new List<RoomsType>();
                    foreach (HotelsProRoom room in hotel.rooms)
                    {
                        RoomsType roomType = new RoomsType();
                        // The offer's room name and meal are repeated once per requested room.
                        List<string> rooms = Enumerable.Repeat(room.room_name, _searchRequest.Request.Rooms.Length).ToList();
                        List<string> mealBasis = Enumerable.Repeat(room.meal, _searchRequest.Request.Rooms.Length).ToList();
                        // Two requested rooms of "Deluxe" give "2 x Deluxe"; BoardBasis is built
                        // the same way from the meal.
                        roomType.RoomType = HotelRoomsInfo.GetHotelRoomInfo(rooms);
                        roomType.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(mealBasis);
                        roomType.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(room.meal).ToUpper();
                        // The converted price is shown; the unconverted supplier price and
                        // currency go into RoomTypeCode.
                        roomType.TotalPrice = Math.Round(room.price * conversionRate, 2);
                        roomType.RoomAmenities = objAmenities;
                        roomType.OtherFacilities = otherAmenities;
                        roomType.NonRefundable = !room.free_cancellation_before.HasValue;
                        CancelPenaltiesType cancelPenaltiesType = new CancelPenaltiesType();
                        if (room.free_cancellation_before.HasValue)
                        {
                            List<CancelPenaltyType> lstCancelPenalty = new List<CancelPenaltyType>();
                            CancelPenaltyType cancelPenalty = new CancelPenaltyType();
                            cancelPenalty.AmountPercent = new AmountPercentType();
                            cancelPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.PERCENT;
                            cancelPenalty.AmountPercent.Percent = 100;
                            // One 100 percent penalty from the supplier's date to check-out, both
                            // moved earlier by the agent's days and not before today; a date on
                            // the 20th with PrePaymentDeadline 2 starts on the 18th.
                            CancelPolicy.getCancelPolicyDeadLine(ref cancelPenalty, _searchRequest.Agent, room.free_cancellation_before.Value, _searchRequest.Request.StayDateRange.End, traceid, "HotelsPro", ref lstCancelPenalty);
                            cancelPenaltiesType.CancelPenalties = lstCancelPenalty.ToArray();
                        }
                        else
                            CancelPolicy.getDefaultCancelPolicy(ref cancelPenaltiesType, _searchRequest.Request.StayDateRange.End);
                        roomType.CancelPolicies = cancelPenaltiesType;
                        // Takes the earliest penalty start, already shifted, so no second shift is
                        // applied; a start of today reads as Non Refundable.
                        roomType.CnxPolicy = CancelPolicy.getCnxPolicy(cancelPenaltiesType.CancelPenalties);
                        // room code|45|Base64(supplier price|supplier currency|free cancellation date or today)
                        roomType.RoomTypeCode = room.room_code + "|" + objHotelRoom.SourceId + "|" + EncryptDecryptData.Encode(room.price + "|" + results.currency + "|" + (room.free_cancellation_before ?? DateTime.Now).ToString("yyyy-MM-dd"));
                        roomsType.Add(roomType);
                    }
                    objHotelRoom.RoomTypes = roomsType.ToArray();
                    // The whole hotel, with one room type per supplier offer, is returned as
                    // serialized HotelRoomRS XML.
                    roomRS = Common.Serialize<HotelRoomRS>(objHotelRoom);
                }
            }
            catch (Exception ex)
            {
                // The caller receives the serialized error instead of room XML, and the failure is
                // logged under PriceRQ.
                roomRS = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, EventType.PriceRQ.ToString(), ex.Message, ex.ToString(), "HotelsPro", false, "", "", 0, 0);
            }
            // Empty when the hotel code was not in the search answer.
            return roomRS;
        }
    }
}
