/*
 * Connects the booking engine to a hotel supplier's JSON API for search, room pricing, booking and
 * cancellation. Each public entry point first loads credentials into instance fields through
 * getCredentials. It then builds a JSON request with StringBuilder, sends it through
 * GetSupplierRS, maps the reply into engine types, and saves requests and replies with Audit under
 * the current trace id. Search and Price store the incoming request and trace id in fields that
 * GetSearchRQ, GetSearchRS and GetRoomRS read, so those helpers depend on one of them running
 * first on the same instance. Price packs the supplier's book hash into each room code, Book sends
 * that hash to reserve the order, and the reference Book returns is what CancelBookingRQRS splits
 * to cancel.
 */
using Core;
using HotelBookingEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Threading.Tasks;
using System.Net;
namespace HotelSources
{
    /// <summary>
    /// Keeps per-call state in instance fields: credentials, the current search request and the
    /// trace id. Every public call overwrites them. Helpers read the fields rather than taking
    /// parameters, so the fields must be set before any helper runs. Concurrent public calls on one
    /// instance would read each other's values.
    /// </summary>
    public class RateHawk : IHotel
    {
        /// <summary>
        /// Filled by getCredentials at the start of every public call and turned into the Basic
        /// authorization header in GetSupplierRS. Each stays empty until a credential lookup
        /// succeeds.
        /// </summary>
        public string _userName = string.Empty, _password = string.Empty;
        /// <summary>
        /// GetSupplierRS replaces this value at the start of every request, choosing the v2 or v3
        /// path from the RateHawkUrl app setting. The value assigned here is never the one a
        /// request actually uses.
        /// </summary>
        public string HotelActionURL = @"https://api.worldota.net/api/b2b/v2/";
        #region variables
        /// <summary>
        /// Set by Search and Price and read by GetSearchRQ, GetSearchRS, GetRoomRS and
        /// GetHotelIdByDestCodeRQ. GetSearchRS and GetRoomRS also store the loaded static hotel
        /// DataSet on it as dsHotelData, so the cached data travels with the request object.
        /// </summary>
        private HotelSearchRQ _searchRequest;
        /// <summary>
        /// Key for every Audit file and log entry of the current call. Search_Filter depends on it
        /// to find the response file that an earlier Search saved under the same trace id.
        /// </summary>
        private string traceid = string.Empty;
        private DataSet TempHotelList = new DataSet();
        #endregion
        /// <summary>
        /// Adds supplier hotel stays to the caller's response and changes nothing else on it, apart
        /// from the filter's meal list. With no meal type in the request it calls the supplier.
        /// With a meal type it re-parses the response saved by an earlier unfiltered search. Every
        /// exception is caught and audited, so a failure shows up only as stays that were not
        /// added.
        /// </summary>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {
                // The credential lookup must succeed before any request is built, because
                // GetSupplierRS authenticates with the fields it fills.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    string requestTxt1 = string.Empty, searchRS = string.Empty;
                    int SupplierCount = 0, ParseCount = 0;
                    // These fields are assigned before any request is built, because GetSearchRQ,
                    // GetHotelIdByDestCodeRQ and GetSearchRS read the request and trace id from
                    // the instance rather than from parameters.
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    // An empty MealType means a fresh supplier search. Any value means the meal
                    // filter is re-applied to the stored response without a new supplier call.
                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType))  // Meal Type filter = False
                    {
                        try
                        {
                            StringBuilder sbResponse = new StringBuilder();
                            StringBuilder sbRequest = new StringBuilder();
                            // Parallel batches write into this separate result, which is appended
                            // to response once all batches finish. Because it shares
                            // response.Filter by reference, meal names found in any batch still
                            // reach the caller's filter.
                            HotelSearchRS response_multi = new HotelSearchRS();
                            response_multi.HotelStays = new List<HotelStay>();
                            response_multi.Filter = response.Filter;

                            // A comma in RateHawkCode means several region ids. Each region is
                            // resolved to its hotel ids and searched in batches. A single region
                            // id is searched with one request by region_id.
                            if (pSearchRequest.Request.HotelCity.RateHawkCode.Contains(","))
                            {
                                // The nested Parallel.ForEach calls keep each batch's response
                                // in their own variable; the shared StringBuilders, response_multi
                                // and the counters passed by ref are written under a lock.
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.RateHawkCode.Split(','), CityCode =>
                                {
                                    // Returns the region's hotel ids with '^' between batches of
                                    // up to 300 comma-separated ids. Each batch becomes one rates
                                    // request in the inner loop.
                                    string hotelIdBatches = GetHotelIdByDestCodeRQ(CityCode);
                                    Parallel.ForEach(hotelIdBatches.Split('^'), HotelCode =>
                                    {
                                        // Passing the batch as Code makes GetSearchRQ put an "ids"
                                        // array in the body instead of a region_id. CityCode is
                                        // passed along for the region branch.
                                        string requestTxt = GetSearchRQ(HotelCode, CityCode), batchRS = string.Empty;
                                        if (GetSupplierRS(requestTxt, "hotel/rates?data=", ref batchRS))
                                        {
                                            lock (sbResponse)
                                            {
                                                sbRequest.Append(requestTxt + ",");
                                                sbResponse.Append((batchRS + ","));
                                                // MealType is empty on this path, so GetSearchRS
                                                // wraps batchRS in a HotelResults array itself.
                                                // SupplierCount and ParseCount add up across batches
                                                // because they are passed by ref under the lock.
                                                GetSearchRS(batchRS, ref response_multi, ref SupplierCount, ref ParseCount);
                                            }
                                        }
                                        else
                                        {
                                            // A failed batch's files are named after the first
                                            // hotel id in the batch, so each failed batch gets its
                                            // own pair. For example, the batch "111,222" for trace
                                            // T is saved as RQ_111_T and RS_111_T.
                                            Audit.SaveXml("RateHawk/Search/RQ_" + HotelCode.Split(',')[0] + "_" + traceid, requestTxt, "json");
                                            Audit.SaveXml("RateHawk/Search/RS_" + HotelCode.Split(',')[0] + "_" + traceid, batchRS, "json");

                                            Audit.Add(traceid, EventType.SearchAndPricing.ToString(), "supplier interation failed", string.Empty, "RateHawk", false, requestTxt, batchRS, 0, 0);
                                        }
                                    });
                                });
                                // The combined request and response files are saved only when at
                                // least one stay was parsed. Search_Filter later reads that RS
                                // file by trace id.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    // Concat keeps the stays already in response from other
                                    // sources and appends this supplier's stays after them.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();

                                    Audit.SaveXml("RateHawk/Search/RQ_" + traceid, "{\"HotelRequests\":[" + sbRequest.ToString() + "]}", "json");
                                    Audit.SaveXml("RateHawk/Search/RS_" + traceid, "{\"HotelResults\":[" + sbResponse.ToString() + "]}", "json");
                                    Audit.Add(traceid, EventType.SearchAndPricing.ToString(), "successfull supplier interation", string.Empty, "RateHawk", true, requestTxt1, "---", SupplierCount, ParseCount);
                                }
                            }
                            else
                            {
                                // Single-region path. With no arguments, GetSearchRQ searches the
                                // preset RateHawkHC hotel ids when there are any, and otherwise
                                // searches by region_id.
                                requestTxt1 = GetSearchRQ();
                                Audit.SaveXml("RateHawk/Search/RQ_" + traceid, requestTxt1, "json");
                                if (!pSearchRequest.Request.HotelCity.RateHawkCode.Contains(",") && GetSupplierRS(requestTxt1, "hotel/rates?data=", ref searchRS))
                                {
                                    try
                                    {
                                        // The saved copy is wrapped in the same HotelResults shape
                                        // as the multi-region file. Search_Filter passes it to
                                        // GetSearchRS with a meal type set, and in that case
                                        // GetSearchRS does not wrap it again.
                                        Audit.SaveXml("RateHawk/Search/RS_" + traceid, "{\"HotelResults\":[" + searchRS.ToString() + "]}", "json");
                                        // MealType is empty here, so GetSearchRS wraps the raw
                                        // searchRS before deserializing it.
                                        GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                                        Audit.Add(traceid, EventType.SearchAndPricing.ToString(), "successfull supplier interation", string.Empty, "RateHawk", true, requestTxt1, "---", SupplierCount, ParseCount);
                                    }
                                    catch (Exception ex)
                                    {
                                        Audit.Add(traceid, EventType.SearchAndPricing.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "RateHawk", false, requestTxt1, "", 0, 0);
                                    }
                                }
                                else
                                {
                                    // On failure searchRS holds either the supplier body that
                                    // failed the error check or an error serialized by
                                    // GetSupplierRS. It is saved unwrapped.
                                    Audit.SaveXml("RateHawk/Search/RS_" + traceid, searchRS, "json");

                                    Audit.Add(traceid, EventType.SearchAndPricing.ToString(), "supplier interation failed", string.Empty, "RateHawk", false, requestTxt1, searchRS, 0, 0);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.SearchAndPricing.ToString(), "error while generating search request: Exception - " + ex.Message, ex.ToString(), "RateHawk", false, "", "", 0, 0);
                        }
                    }
                    else // Meal Type filter = True
                        Search_Filter(ref response);
                }
                else
                    Audit.Add(traceid, EventType.SearchAndPricing.ToString(), "Credentials Not Found", "", "RateHawk", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.SearchAndPricing.ToString(), ex.Message, ex.ToString(), "RateHawk", false, "", "", 0, 0);
            }
        }
        /// <summary>
        /// Re-parses the response saved by the earlier unfiltered Search under the same trace id,
        /// without calling the supplier. Search sets _searchRequest and traceid before calling it,
        /// so the meal type read in GetSearchRS comes from the current request.
        /// </summary>
        public void Search_Filter(ref HotelSearchRS response)
        {
            try
            {
                string searchRS = string.Empty;
                try
                {
                    int SupplierCount = 0;
                    int ParseCount = 0;
                    // The file name matches the RS file that Search saves on both its single and
                    // multi-region paths, so this finds whichever one the earlier call wrote.
                    searchRS = Audit.FetchHotelXml(@"RateHawk/Search/RS_" + traceid, "json");
                    // MealType is set on this path, so GetSearchRS neither wraps the text nor
                    // keeps rates whose mapped meal is missing from the requested list. The
                    // counters are local and never audited.
                    GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);

                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.SearchAndPricing.ToString(), "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), "RateHawk", false, Common.Serialize<HotelSearchRQ>(_searchRequest), "", 0, 0);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.SearchAndPricing.ToString(), ex.Message, ex.ToString(), "RateHawk", false, "", "", 0, 0);
            }
        }
        /// <summary>
        /// Get Hotel Id By Destination code
        /// </summary>
        /// <returns></returns>
        private string GetHotelIdByDestCodeRQ(string CityCode = "")
        {
            // Fetches a region's hotel ids with a GET request and joins at most the first 1000 of
            // them into '^'-separated batches. If the reply has no result object, the raw reply
            // text is returned. If the call fails or throws, a fixed message is returned instead
            // of ids.
            string hotelid = string.Empty;
            try
            {
                // The region id goes into the URL's data query and the body is empty, which makes
                // GetSupplierRS send a GET. In the multi-region case CityCode is the single region
                // being resolved; otherwise the whole RateHawkCode is used.
                if (GetSupplierRS(string.Empty, "region/hotel/list?data={\"region_id\":" + (_searchRequest.Request.HotelCity.RateHawkCode.Contains(',') ? CityCode : _searchRequest.Request.HotelCity.RateHawkCode) + ",\"format\":\"json\"}", ref hotelid))
                {
                    var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                    HotelLists HotelIDCode = serializer.Deserialize<HotelLists>(hotelid);
                    // A null result leaves hotelid holding the raw response text, which is then
                    // returned unchanged.
                    if (HotelIDCode.result != null)
                    {
                        hotelid = string.Empty;

                        int cnt = 0;
                        for (int i = 0; i < HotelIDCode.result.ids.Count; i++)
                        {
                            // Only the first 1000 ids are used, whatever the region holds.
                            if (i == 1000)
                                break;
                            // cnt counts ids since the last '^'. The id that arrives when cnt is
                            // 299 is written after a '^' and resets cnt to 0. With 1000 ids, i = 0
                            // to 298 form the first batch of 299 ids, a '^' comes before ids 299,
                            // 599 and 899, and the batches hold 299, 300, 300 and 101 ids.
                            if (cnt < 299)
                            {
                                hotelid = hotelid + (string.IsNullOrEmpty(hotelid) ? "" : ",") + HotelIDCode.result.ids[i];
                                cnt++;
                            }
                            else
                            {
                                hotelid = hotelid + "^" + HotelIDCode.result.ids[i];
                                cnt = 0;
                            }
                        }
                    }
                    return hotelid;
                }
                else
                {
                    // Reached when GetSupplierRS returns false, including when the reply has an
                    // errors token or reports zero total_hotels.
                    return "No HotelId Found!";
                }
            }
            catch
            {
                return "No HotelId Found!";
            }
        }
        /// <summary>
        /// Returns the serialized room list for one hotel, or an empty string when credentials are
        /// missing, the call fails or nothing matches. HotelId has the form "internal id|supplier
        /// id", and GetRoomRS splits it on '|' to find the matching hotel in the reply.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            string roomRS = string.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                string requestTxt = string.Empty, pPriceRS = string.Empty;
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;
                try
                {
                    // When the request's EchoToken is PRICE, GetSearchRQ starts the text with the
                    // supplier hotel id taken from HotelRef.HotelId after the '|' and then
                    // "?data=". The result is a URL tail followed by JSON, not a JSON body.
                    requestTxt = GetSearchRQ(string.Empty, string.Empty, HotelId);
                    Audit.SaveXml("RateHawk/Rooms/RQ_" + traceid, requestTxt, "json");
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.Room.ToString(), "error while generating search request: Exception - " + ex.Message, ex.ToString(), "RateHawk", false, "", "", 0, 0);
                }
                // Because the method contains "hotelpage", GetSupplierRS appends the request text
                // to the URL and sends a GET. The final URL is the base, then "hotelpage/", then
                // the hotel id, then "?data=" and the JSON.
                if (GetSupplierRS(requestTxt, "hotelpage/", ref pPriceRS))
                {
                    try
                    {
                        // The single reply is wrapped in a HotelResults array because GetRoomRS
                        // reads that property and loops over its items.
                        pPriceRS = "{\"HotelResults\":[" + pPriceRS + "]}";
                        Audit.SaveXml("RateHawk/Rooms/RS_" + traceid, pPriceRS, "json");
                        roomRS = GetRoomRS(pPriceRS, HotelId);
                        // The parsed room list is saved under the Rooms folder with the source
                        // enum name added to the key, separately from the raw RQ and RS files.
                        Audit.SaveXml(@"Rooms/ParseRS_" + traceid + "_" + HotelBookingEngine.HotelSource.RateHawk, roomRS, "");
                        Audit.Add(traceid, EventType.Room.ToString(), "successfull supplier interation", string.Empty, "RateHawk", true, requestTxt, pPriceRS, 0, 0);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.Room.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString(), "RateHawk", false, requestTxt, "", 0, 0);
                    }
                }
                else
                    Audit.Add(traceid, EventType.Room.ToString(), "exception while supplier interation", string.Empty, "RateHawk", false, requestTxt, pPriceRS, 0, 0);
            }
            else
                Audit.Add(traceid, EventType.Room.ToString(), "Credentials Not Found", string.Empty, "RateHawk", false, "", "", 0, 0);
            // Stays empty unless GetRoomRS produced output. After a parsing exception it holds
            // nothing, because that exception is logged here and roomRS is never assigned.
            return roomRS;
        }
        /// <summary>
        /// Builds the rates or hotelpage JSON. Code is a comma-separated batch of hotel ids, and
        /// CityCode is the region for the multi-region path. HotelId is never read in this method;
        /// the PRICE branch takes the hotel from HotelRef instead. The PRICE check depends on
        /// EchoToken, which must not be null.
        /// </summary>
        private string GetSearchRQ(string Code = "", string CityCode = "", string HotelId = "")
        {
            Request objSearchRQ = _searchRequest.Request;
            StringBuilder sb = new StringBuilder();
            string HotelIds = string.Empty;
            // PRICE requests put the supplier hotel id, the part after '|' in HotelRef.HotelId, in
            // front of the JSON. A HotelId without a '|' makes Split(...)[1] throw.
            if ((_searchRequest.Request.HotelRef != null && !string.IsNullOrEmpty(_searchRequest.Request.HotelRef.HotelId) && _searchRequest.EchoToken.ToUpper() == "PRICE"))
                sb.Append(objSearchRQ.HotelRef.HotelId.Split('|')[1] + "?data=");

            else
            {
                // Preset RateHawkHC ids take priority over the Code batch. Empty entries are
                // dropped, so "a,,b" becomes "a,b".
                if (string.IsNullOrEmpty(objSearchRQ.HotelCity.RateHawkHC))
                    HotelIds = Code;
                else
                {
                    for (int i = 0; i < objSearchRQ.HotelCity.RateHawkHC.Split(',').Length; i++)
                    {
                        if (!string.IsNullOrEmpty(objSearchRQ.HotelCity.RateHawkHC.Split(',')[i]))
                            HotelIds = HotelIds + (string.IsNullOrEmpty(HotelIds) ? "" : ",") + objSearchRQ.HotelCity.RateHawkHC.Split(',')[i];
                    }
                }
            }
            sb.Append("{");

            // When RateHawkHC is set, or a batch of a multi-region search gives Code, the request
            // searches by those hotel ids; otherwise it searches by region_id. A PRICE request
            // sends neither, because the hotel is already in the URL.
            if (!string.IsNullOrEmpty(objSearchRQ.HotelCity.RateHawkHC) || !string.IsNullOrEmpty(Code))
            {
                if(_searchRequest.EchoToken.ToUpper() != "PRICE")
                {
                    sb.Append("\"ids\":[");
                    for (int i = 0; i < HotelIds.Split(',').Length; i++)
                    {
                        // Each id is quoted and separated by commas. For example, HotelIds "h1,h2"
                        // gives "ids":["h1","h2"],.
                        sb.Append(i == 0 ? "\"" + HotelIds.Split(',')[i] + "\"" : ",\"" + HotelIds.Split(',')[i] + "\"");
                    }
                    sb.Append("],");
                }
            }
            else
            {
                if(_searchRequest.EchoToken.ToUpper() != "PRICE")
                    sb.Append("\"region_id\":\"" + (objSearchRQ.HotelCity.RateHawkCode.Contains(',') ? CityCode : objSearchRQ.HotelCity.RateHawkCode) + "\",");
            }
            sb.Append("\"checkin\": \"" + objSearchRQ.StayDateRange.Start.ToString("yyyy-MM-dd") + "\",");
            sb.Append("\"checkout\": \"" + objSearchRQ.StayDateRange.End.ToString("yyyy-MM-dd") + "\",");

            // One guest object is written per requested room, in the order of the Rooms array.
            sb.Append("\"guests\": [");
            int l = 1;
            foreach (RoomStayCandidatesType room in objSearchRQ.Rooms)
            {
                sb.Append("{");
                // PaxCode "10" marks the adult count. First throws when a room has no such entry,
                // and the caller's try block catches that.
                sb.Append("\"adults\": " + room.GuestCounts.Where(a => a.PaxCode == "10").First().Count.ToString() + "");
                // PaxCode "8" marks children. Age is written as is inside the brackets, so it must
                // already be a comma-separated list of numbers; "5,9", for example, gives
                // "children": [5,9].
                GuestCountType Children = room.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                if (Children != null)
                {
                    sb.Append(",\"children\": [");
                    sb.Append(Children.Age);
                    sb.Append("]");
                }
                // A comma follows every room object except the last. With two rooms, the first
                // ends with "}," and the second with "}".
                sb.Append(l < objSearchRQ.Rooms.Count() ? "}," : "}");
                l = l + 1;
            }
            sb.Append("],");

            #region country code for residency
            sb.Append("\"lang\": \"en\",");
            sb.Append("\"format\": \"json\",");
            // Every rates request asks for at most 20 hotels, independent of batch size.
            sb.Append("\"hotels_limit\": 20,");
            sb.Append("\"currency\":\"" + _searchRequest.GeneralInfo.RequestedCurrency + "\",");
            // Nationality is lower-cased before sending. A null ClientNationality throws here,
            // before the request is sent.
            sb.Append("\"residency\":\"" + _searchRequest.GeneralInfo.ClientNationality.ToLower() + "\"");
            #endregion
            sb.Append("}");

            return sb.ToString();
        }
        /// <summary>
        /// Turns one or more supplier rate replies into HotelStay entries, one per hotel that has a
        /// name and at least one priced rate matching the meal filter. Each stay carries the
        /// cheapest such rate. The method also extends response.Filter.Meals, counts the hotels
        /// received and parsed, and saves the codes of hotels it could not name.
        /// </summary>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {
            try
            {
                StringBuilder sbHotelCode = new StringBuilder();
                sbHotelCode.Append("{");
                sbHotelCode.Append("\"Hotels\": [");
                DataSet ds = new DataSet();
                // Only unfiltered callers pass a bare supplier reply. Search_Filter passes the
                // stored file, which is already wrapped.
                if (string.IsNullOrEmpty(_searchRequest.Request.MealType))
                    searchRS = "{\"HotelResults\":[" + searchRS + "]}";
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                serializer.MaxJsonLength = int.MaxValue;
                // Root holds a HotelResults list, and each item's result.hotels holds the hotels
                // of one supplier reply.
                Root Results = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(searchRS.ToString());
                List<string> HotelPicture = new List<string>();
                // Static hotel data for the request's country is loaded once and cached on
                // _searchRequest. On the multi-region path every batch parses under the same lock,
                // so the first batch loads it and later batches reuse it.
                if (_searchRequest.dsHotelData == null)
                {
                    HotelStaticData objHotelStaticData = new HotelStaticData();
                    objHotelStaticData.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                    _searchRequest.dsHotelData = objHotelStaticData.GetHotelDetail();
                }
                foreach (var HotelResult in Results.HotelResults)
                {
                    foreach (var Hotel in HotelResult.result.hotels)
                    {
                        // Counts every hotel received, including ones later dropped for lacking a
                        // name or a matching rate.
                        SupplierCount = SupplierCount + 1;

                        HotelStay hotelDetails_HotelWise = new HotelStay();
                        hotelDetails_HotelWise.SourceId = (int)HotelBookingEngine.HotelSource.RateHawk;
                        hotelDetails_HotelWise.BasicPropertyInfo = new BasicPropertyInfoType();
                        hotelDetails_HotelWise.BasicPropertyInfo.HotelCode = Hotel.id;
                        // Fills name, rating and other details from the cached static data,
                        // matched by the HotelCode set just above.
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, HotelSource.RateHawk.ToString(), ref response, ref hotelDetails_HotelWise);
                        if (string.IsNullOrEmpty(hotelDetails_HotelWise.BasicPropertyInfo.HotelName))
                        {
                            // The fallback list is loaded the first time a hotel lacks a name in
                            // this call and is reused for later hotels in the same call.
                            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                            {
                                HotelStaticData objHotelStaticData = new HotelStaticData();
                                objHotelStaticData.HotelSource = HotelSource.RateHawk;
                                objHotelStaticData.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                                ds = objHotelStaticData.GetTempHotelList();
                            }
                            try
                            {
                                // Single quotes in the id are doubled so the DataTable.Select
                                // filter expression stays valid.
                                DataRow dr = ds.Tables[0].Select("HotelCode='" + Hotel.id.Replace("'", "''") + "'").FirstOrDefault();
                                if (dr != null)
                                {
                                    hotelDetails_HotelWise.BasicPropertyInfo.HotelName = Convert.ToString(dr["HotelName"]);
                                    if (dr["StarRating"] != DBNull.Value)
                                    {
                                        hotelDetails_HotelWise.BasicPropertyInfo.StarRating = Convert.ToString(dr["StarRating"]);
                                    }
                                    if (dr["Address"] != DBNull.Value)
                                    {
                                        hotelDetails_HotelWise.BasicPropertyInfo.Address = new AddressType();
                                        hotelDetails_HotelWise.BasicPropertyInfo.Address.AddressLines = new string[1];
                                        hotelDetails_HotelWise.BasicPropertyInfo.Address.AddressLines[0] = Convert.ToString(dr["Address"]);
                                    }
                                    if (dr["Description"] != DBNull.Value)
                                    {
                                        hotelDetails_HotelWise.BasicPropertyInfo.HotelDescription = Convert.ToString(dr["Description"]);
                                    }
                                    if (dr["PropertyType"] != DBNull.Value)
                                    {
                                        hotelDetails_HotelWise.BasicPropertyInfo.PropertyType = Convert.ToString(dr["PropertyType"]);
                                    }
                                    if (dr["Latitude"] != DBNull.Value)
                                    {
                                        hotelDetails_HotelWise.BasicPropertyInfo.Latitude = Convert.ToString(dr["Latitude"]);
                                    }
                                    if (dr["Longitude"] != DBNull.Value)
                                    {
                                        hotelDetails_HotelWise.BasicPropertyInfo.Longitude = Convert.ToString(dr["Longitude"]);
                                    }
                                    if (dr["HotelPicture"] != DBNull.Value)
                                    {
                                        hotelDetails_HotelWise.BasicPropertyInfo.HotelPictures = Convert.ToString(dr["HotelPicture"]);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(_searchRequest.TraceId, "GetSearchRS", ex.Message, ex.ToString(), "RateHawk", false, "", "", 0, 0);
                            }
                            // The "0|" prefix marks hotels named from the fallback list. Price
                            // later receives this code, and GetRoomRS sees "0" in its first part
                            // and skips the lookup by internal id.
                            hotelDetails_HotelWise.BasicPropertyInfo.HotelCode = "0|" + Hotel.id;
                            // A hotel still without a name is recorded in the HotelCode audit list
                            // and skipped, so it adds to SupplierCount but not to ParseCount.
                            if (string.IsNullOrEmpty(hotelDetails_HotelWise.BasicPropertyInfo.HotelName))
                            {
                                sbHotelCode.Append("{");
                                sbHotelCode.Append("\"HotelCode\": \"" + Hotel.id + "\"");
                                sbHotelCode.Append("},");
                                continue;
                            }
                        }
                        string Rates = string.Empty;
                        string Meals = string.Empty;
                        decimal TotalFare = 0;
                        DateTime[] StartDate = new DateTime[1];

                        foreach (var rate in Hotel.rates)
                        {
                            // "nomeal" is renamed before the board basis is mapped, so mapping
                            // sees "Room Only".
                            string Meal = MapHotelBoardBasis.GetMappedBoardBasis(rate.meal.Replace("nomeal", "Room Only").ToString());
                            // The requested meal types are upper-cased and compared exactly. A
                            // rate passes only when its mapped meal text equals one of those
                            // upper-case entries.
                            if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(Meal))
                            {
                                // Only master board bases reach the shared filter list. Contains
                                // is a substring test on the joined string, so a meal already
                                // present inside a longer entry is not added again.
                                if ((response.Filter.Meals == null || !response.Filter.Meals.Contains(Meal)) && MapHotelBoardBasis.IsMasterBoardBasis(Meal))
                                    response.Filter.Meals = response.Filter.Meals + (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + Meal;

                                if (hotelDetails_HotelWise.BasicPropertyInfo.Meals == null || !hotelDetails_HotelWise.BasicPropertyInfo.Meals.Contains(Meal))
                                    hotelDetails_HotelWise.BasicPropertyInfo.Meals = hotelDetails_HotelWise.BasicPropertyInfo.Meals + (!string.IsNullOrEmpty(hotelDetails_HotelWise.BasicPropertyInfo.Meals) ? "," : "") + Meal;

                                Rates = rate.rate_price.ToString();
                                // Keeps the cheapest matching rate, using a TotalFare of 0 to mean
                                // no rate yet. For rates 120.50, 99.99 and 150.00, TotalFare ends
                                // at 99.99, and Meals and the deadline come from that rate.
                                if (TotalFare == 0 || TotalFare > Convert.ToDecimal(Rates))
                                {
                                    Meals = MapHotelBoardBasis.GetMappedBoardBasis(Meal.ToString());
                                    // Without a free-cancellation deadline the current time is
                                    // used. getCnxPolicy then receives a deadline that has already
                                    // passed.
                                    StartDate[0] = (rate.cancellation_info.free_cancellation_before.HasValue) ? Convert.ToDateTime(rate.cancellation_info.free_cancellation_before) : DateTime.Now;
                                    TotalFare = Math.Round(Convert.ToDecimal(Rates), 2);
                                }
                            }
                        }
                        // Hotels whose matching rates are all zero, or that have no matching rate,
                        // are not added.
                        if (TotalFare > 0)
                        {
                            // A rate covers every requested room, so StartDate holds its one
                            // deadline.
                            hotelDetails_HotelWise.BasicPropertyInfo.CnxPolicy = CancelPolicy.getCnxPolicy(StartDate.Min(d => d), _searchRequest.Agent.PrePaymentDeadline);
                            // BedType receives the meal text of the cheapest rate, appended with a
                            // comma when it is not already contained.
                            if (hotelDetails_HotelWise.BasicPropertyInfo.BedType == null || !hotelDetails_HotelWise.BasicPropertyInfo.BedType.Contains(Meals))
                                hotelDetails_HotelWise.BasicPropertyInfo.BedType = hotelDetails_HotelWise.BasicPropertyInfo.BedType + (!string.IsNullOrEmpty(hotelDetails_HotelWise.BasicPropertyInfo.BedType) ? "," : "") + Meals;

                            hotelDetails_HotelWise.TotalAmount = TotalFare;
                            // ParseCount counts only the stays actually added to the response.
                            ParseCount = ParseCount + 1;
                            response.HotelStays.Add(hotelDetails_HotelWise);
                        }
                        else
                            continue;

                    }
                }

                // The trailing comma from the last entry is removed before the array is closed.
                // Entries {"a"},{"b"}, become {"a"},{"b"} inside "Hotels": [ ].
                sbHotelCode = new StringBuilder(sbHotelCode.ToString().TrimEnd(",".ToCharArray()));
                sbHotelCode.Append("]");
                sbHotelCode.Append("}");
                Audit.SaveXml(@"RateHawk/Search/HotelCode_" + traceid, sbHotelCode.ToString(), "json");
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.SearchAndPricing.ToString(), ex.Message, ex.ToString(), "RateHawk", false, "", "", 0, 0);
            }
        }
        /// <summary>
        /// Builds the room list for the hotel whose supplier id matches the part of hotelId after
        /// '|'. A second call to hotel info supplies images and amenities. Static data supplies the
        /// name and address. Each supplier rate becomes one RoomsType with its tax notes,
        /// cancellation windows and encoded room code. The method returns the serialized
        /// HotelRoomRS, the input unchanged when it has no HotelResults, or a serialized error.
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            string PriceRS = string.Empty;
            try
            {
                Newtonsoft.Json.Linq.JObject PriceRVS = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(pPriceRS);
                var hotelResults = PriceRVS["HotelResults"];
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                // HotelCode[0] is the internal id, or "0" for hotels named from the fallback list.
                // HotelCode[1] is the supplier id compared below. A hotelId without '|' makes that
                // comparison throw.
                string[] HotelCode = hotelId.Split('|');
                HotelRoomRS objHotelRoom = new HotelRoomRS();
                List<RoomsType> roomsType = new List<RoomsType>();
                BasicAmenity objAmeneties = new BasicAmenity();
                string OtherAmenties = string.Empty;
                objHotelRoom.EchoToken = _searchRequest.EchoToken;
                objHotelRoom.TransactionIdentifier = traceid;
                objHotelRoom.TimeStamp = DateTime.Now;
                objHotelRoom.SourceId = (int)HotelSource.RateHawk;

                if (hotelResults != null)
                {

                    foreach (var HotelResult in hotelResults)
                    {
                        serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        serializer.MaxJsonLength = int.MaxValue;
                        // Each result is converted back to text and deserialized separately, with
                        // the length limit raised so large replies are accepted.
                        HotelResults _HotelResults = serializer.Deserialize<HotelResults>(HotelResult.ToString());
                        foreach (var hotel in _HotelResults.result.hotels)
                        {
                            // Only the requested hotel is parsed. PriceRS is assigned once per
                            // match, so if the supplier listed the id twice the last match wins.
                            // With no match PriceRS stays empty.
                            if (hotel.id.ToString() == HotelCode[1])
                            {
                                string request = string.Empty;
                                string response = string.Empty;
                                // The trimmed id is placed directly into the info request JSON.
                                request = "{\"id\": \"" + hotel.id.Trim() + "\",\"language\": \"en\"}";
                                Root _myDeserializedClass = new Root();
                                // The hotel info call feeds the images and amenities. If it fails,
                                // _myDeserializedClass.data is never filled and the loops below
                                // find no images or amenity groups.
                                if (GetSupplierRS(request, "hotel/info/?data=", ref response))
                                {
                                    _myDeserializedClass = Newtonsoft.Json.JsonConvert.DeserializeObject<Root>(response);
                                }

                                objHotelRoom.HotelCode = hotel.id.ToString();
                                HotelStaticData objStaticData = new HotelStaticData();
                                // A real internal id reloads static data by that id and replaces
                                // dsHotelData on the shared request. With the "0" marker the data
                                // cached during search is used as it is.
                                if (HotelCode[0] != "0")
                                {
                                    objStaticData.GTHotelId = HotelCode[0];
                                    _searchRequest.dsHotelData = objStaticData.GetHotelDetailByGTHotelId();
                                }
                                if (_searchRequest.dsHotelData != null)
                                    HotelProperty.GetHotelData(ref objHotelRoom, _searchRequest.dsHotelData, ref objAmeneties, ref OtherAmenties);
                                // With no name from the main static data, the hotel is looked up
                                // in the supplier's own temporary list by its supplier id.
                                if (string.IsNullOrEmpty(objHotelRoom.HotelName))
                                {
                                    DataSet ds = new DataSet();
                                    if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
                                    {
                                        objStaticData = new HotelStaticData();
                                        objStaticData.HotelSource = HotelSource.RateHawk;
                                        objStaticData.Id = hotel.id.ToString();
                                        ds = objStaticData.GetTempHotelList_HotelWise();
                                    }
                                    try
                                    {
                                        // Indexing [0] throws when no row matches. The catch below
                                        // logs this, the name stays empty, and the hotel is
                                        // skipped.
                                        DataRow dr = ds.Tables[0].Select("HotelCode='" + objHotelRoom.HotelCode.Replace("'", "''") + "'")[0];
                                        if (dr != null)
                                        {
                                            // Re-adds the "0|" marker so the returned code has the
                                            // same form the search produced for fallback hotels.
                                            objHotelRoom.HotelCode = "0|" + hotel.id.ToString();
                                            objHotelRoom.HotelName = Convert.ToString(dr["HotelName"]);
                                            if (dr["StarRating"] != DBNull.Value)
                                                objHotelRoom.StarRating = Convert.ToString(dr["StarRating"]);
                                            if (dr["HotelPicture"] != DBNull.Value)
                                            {
                                                objHotelRoom.Images = new Image[1];
                                                objHotelRoom.Images[0] = new Image();
                                                objHotelRoom.Images[0].Url = Convert.ToString(dr["HotelPicture"]);
                                            }
                                            // A non-null OtherImages column replaces the single
                                            // HotelPicture image with one Image per
                                            // comma-separated URL, read from the table's first
                                            // row.
                                            if (ds.Tables[0].Rows[0]["OtherImages"] != DBNull.Value)
                                            {
                                                objHotelRoom.Images = new Image[Convert.ToString(ds.Tables[0].Rows[0]["OtherImages"]).Split(',').Length];
                                                for (int i = 0; i <= Convert.ToString(ds.Tables[0].Rows[0]["OtherImages"]).Split(',').Length - 1; i++)
                                                {
                                                    objHotelRoom.Images[i] = new Image();
                                                    objHotelRoom.Images[i].Url = Convert.ToString(ds.Tables[0].Rows[0]["OtherImages"]).Split(',')[i];
                                                }
                                            }
                                            if (ds.Tables[0].Rows[0]["Description"] != DBNull.Value && Convert.ToString(ds.Tables[0].Rows[0]["Description"]) != "")
                                                objHotelRoom.HotelDescription = Convert.ToString(ds.Tables[0].Rows[0]["Description"]);
                                            if (ds.Tables[0].Rows[0]["Address"] != DBNull.Value && Convert.ToString(ds.Tables[0].Rows[0]["Address"]) != "")
                                                objHotelRoom.Address = Convert.ToString(ds.Tables[0].Rows[0]["Address"]);
                                            if (ds.Tables[0].Rows[0]["Latitude"] != DBNull.Value && Convert.ToString(ds.Tables[0].Rows[0]["Latitude"]) != "")
                                                objHotelRoom.Latitude = Convert.ToString(ds.Tables[0].Rows[0]["Latitude"]);
                                            if (ds.Tables[0].Rows[0]["Longitude"] != DBNull.Value && Convert.ToString(ds.Tables[0].Rows[0]["Longitude"]) != "")
                                                objHotelRoom.Longitude = Convert.ToString(ds.Tables[0].Rows[0]["Longitude"]);
                                            // The second table holds facilities. Room facilities
                                            // without a Value are joined with '|' and filtered
                                            // into amenities. Every other row becomes a
                                            // HotelFacilities entry, and a "distances" section
                                            // gets its Unit appended to the value.
                                            if (ds.Tables.Count > 1)
                                            {
                                                string otherFacilities = string.Empty;
                                                objHotelRoom.Facilities = new List<HotelFacilities>();
                                                foreach (DataRow dr1 in ds.Tables[1].Rows)
                                                {
                                                    if (Convert.ToString(dr1["SectionName"]).ToLower().Contains("room facilities") && string.IsNullOrEmpty(Convert.ToString(dr1["Value"])))
                                                        otherFacilities += (!string.IsNullOrEmpty(otherFacilities)) ? "|" + Convert.ToString(dr1["FacilityName"]) : Convert.ToString(dr1["FacilityName"]);
                                                    else
                                                    {
                                                        objHotelRoom.Facilities.Add(new HotelFacilities()
                                                        {
                                                            Type = Convert.ToString(dr1["SectionName"]),
                                                            Description = Convert.ToString(dr1["FacilityName"]),
                                                            Value = Convert.ToString(dr1["Value"]) + ((Convert.ToString(dr1["SectionName"]).ToLower() == "distances") ? " " + Convert.ToString(dr1["Unit"]) : ""),
                                                        });
                                                    }
                                                }
                                                // The amenities from the main static data are
                                                // discarded and rebuilt only from the '|'-joined
                                                // room facilities.
                                                objAmeneties = new BasicAmenity();
                                                if (otherFacilities != "")
                                                {
                                                    FilterHotelAmenity.FilterRoomAmenities(otherFacilities, ref objAmeneties);
                                                    OtherAmenties = otherFacilities;
                                                }

                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Audit.Add(_searchRequest.TraceId, "GetSearchRS", ex.Message, ex.ToString(), "RateHawk", false, "", "", 0, 0);
                                    }
                                    // A hotel that remains unnamed after both lookups is skipped,
                                    // and no room list is produced for it.
                                    if (string.IsNullOrEmpty(objHotelRoom.HotelName))
                                    {
                                        continue;
                                    }
                                }

                                // Images from hotel info replace any set from static data. The
                                // array is sized on the first image, and the "{size}" placeholder
                                // in each URL is replaced with a fixed 1024x768.
                                int imageIndex = 0;
                                foreach (string img in _myDeserializedClass.data?.images ?? new List<string>())
                                {
                                    if (imageIndex == 0)
                                    {
                                        objHotelRoom.Images = new Image[_myDeserializedClass.data.images.Count];
                                        objHotelRoom.Images[0] = new Image();
                                        objHotelRoom.Images[0].Url = img.ToString().Replace("{size}", "1024x768");
                                        imageIndex = imageIndex + 1;
                                    }
                                    else
                                    {
                                        objHotelRoom.Images[imageIndex] = new Image();
                                        objHotelRoom.Images[imageIndex].Url = img.ToString().Replace("{size}", "1024x768");
                                        imageIndex = imageIndex + 1;
                                    }
                                }
                                #region RoomAmenities
                                string taxNotes = string.Empty;
                                string ameniti = string.Empty;
                                // Facilities is replaced here. Whenever this line runs, the
                                // facility list built from the second static table above is
                                // dropped, and only hotel info groups remain.
                                objHotelRoom.Facilities = new List<HotelFacilities>();
                                foreach (AmenityGroup group in _myDeserializedClass.data?.amenity_groups ?? new List<AmenityGroup>())
                                {
                                    // Groups named "Room Amenities", "Rooms" or "Room" feed the
                                    // '|'-joined room amenity string. Every amenity in any other
                                    // group becomes a facility entry whose description and value
                                    // are the same text.
                                    if (group.group_name == "Room Amenities" || group.group_name == "Rooms" || group.group_name == "Room")
                                    {
                                        foreach (string amenites in group.amenities)
                                        {
                                            ameniti = (!string.IsNullOrEmpty(ameniti)) ? ameniti + "|" + amenites : amenites;
                                        }
                                    }
                                    else
                                    {
                                        foreach (string amenites in group.amenities)
                                        {
                                            objHotelRoom.Facilities.Add(new HotelFacilities()
                                            {
                                                Type = group.group_name,
                                                Description = amenites,
                                                Value = amenites,
                                            });
                                        }
                                    }
                                }
                                // objAmeneties and OtherAmenties are overwritten with the hotel
                                // info room amenities here, even when none were found. All rooms
                                // below share the same amenity object.
                                FilterHotelAmenity.FilterRoomAmenities(ameniti, ref objAmeneties);
                                OtherAmenties = ameniti;
                                #endregion

                                objHotelRoom.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                                objHotelRoom.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                                HotelProperty.GetCityInfo(ref objHotelRoom, _searchRequest.Request.HotelCity);
                                roomsType = new List<RoomsType>();
                                List<string> rooms = new List<string>();
                                List<string> mealBasiss = new List<string>();
                                RoomsType RoomAdditionalDetail = new RoomsType();

                                #region Original count of rooms create for request
                                // Each supplier rate becomes one RoomsType in the returned list,
                                // built in the loop below.
                                foreach (var rate in hotel.rates)

                                #endregion
                                {
                                    RoomAdditionalDetail = new RoomsType();
                                    rooms = new List<string>();
                                    mealBasiss = new List<string>();
                                    taxNotes = string.Empty;

                                    // The rate's room name and meal are added once per requested
                                    // room, so a two-room request gives two copies of each. The
                                    // meal label turns "nomeal" into "Room Only" and "breakfast"
                                    // into "Bed & Breakfast".
                                    for (int i = 0; i < _searchRequest.Request.Rooms.Length; i++)
                                    {
                                        if (rate.room_name != null)
                                            rooms.Add(rate.room_name);
                                        if (rate.meal != null)
                                            mealBasiss.Add(rate.meal.Replace("nomeal", "Room Only").ToString().Replace("breakfast", "Bed & Breakfast"));
                                    }
                                    // Builds tax notes from every payment type, joined by "<br/>".
                                    // A non-included tax with currency EUR, amount 2.5 and
                                    // trans_key "city_tax" gives "EUR 2.5-- city tax is not
                                    // included in the room rate & is payable to the hotel in the
                                    // local currency".
                                    foreach (var paymentType in rate.payment_options.payment_types)
                                    {
                                        if (paymentType.tax_data.taxes != null)
                                        {


                                            foreach (var tax in paymentType.tax_data.taxes)
                                            {

                                                #region building taxes information in case of Ratehawk

                                                if (tax.included_by_supplier)
                                                {

                                                    taxNotes += string.IsNullOrEmpty(taxNotes) ? "" : "<br/>";
                                                    taxNotes += tax.currency_code + " " + tax.amount + "-- " + tax.trans_key.Replace("_", " ") + " is included in the room rate.";


                                                }
                                                else
                                                {
                                                    taxNotes += string.IsNullOrEmpty(taxNotes) ? "" : "<br/>";
                                                    taxNotes += "" + tax.currency_code + " " + tax.amount + "-- " + tax.trans_key.Replace("_", " ") + " is not included in the room rate & is payable to the hotel in the local currency";
                                                }

                                                #endregion

                                            }
                                        }
                                    }
                                    // taxNotes is never null at this point, so the notes, possibly
                                    // empty, are always appended.
                                    if (taxNotes != null)
                                        RoomAdditionalDetail.AdditionalDetails += taxNotes;
                                    // Compares the raw supplier meal, case-sensitively, with each
                                    // relabelled entry. For "nomeal" the entries read "Room Only"
                                    // and for "breakfast" they read "Bed & Breakfast", so neither
                                    // contains the raw text and FilterMealType stays unset. Other
                                    // meals match themselves.
                                    if (mealBasiss.All(x => x.Contains(rate.meal.ToString())))
                                    {
                                        RoomAdditionalDetail.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(rate.meal.ToString()).ToUpper();
                                    }
                                    RoomAdditionalDetail.RoomType = HotelRoomsInfo.GetHotelRoomInfo(rooms);
                                    RoomAdditionalDetail.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(mealBasiss);

                                    // Set only when the value's text is exactly "true".
                                    RoomAdditionalDetail.NonRefundable = (rate.non_refundable != null && rate.non_refundable.ToString() == "true") ? true : false;

                                    RoomAdditionalDetail.TotalPrice = Math.Round(Convert.ToDecimal(rate.rate_price), 2);
                                    RoomAdditionalDetail.RoomAmenities = objAmeneties;
                                    RoomAdditionalDetail.OtherFacilities = OtherAmenties;
                                    {
                                        List<CommonCancelPolicy> CommonCnxPolicies1 = new List<CommonCancelPolicy>();
                                        CancelPenaltiesType cancelPenaltiesType = new CancelPenaltiesType();
                                        AmountPercentType basis = new AmountPercentType();
                                        CancelPenaltyType cancelPenaltyType = new CancelPenaltyType();
                                        List<CancelPenaltyType> lstCancelPenaltyType = new List<CancelPenaltyType>();
                                        var policies = rate.cancellation_info.policies;
                                        var SupplierDeadline = string.Empty;
                                        if (string.IsNullOrEmpty(SupplierDeadline))
                                            SupplierDeadline = ((rate.cancellation_info.free_cancellation_before.HasValue) ? Convert.ToDateTime(rate.cancellation_info.free_cancellation_before).ToString("yyyy-MM-dd") : "");
                                        // Three cases. With a free-cancellation deadline and
                                        // supplier policies, each policy becomes a window. With a
                                        // deadline but no policies, one full-price window runs
                                        // from now to check-in. Without a deadline, a full-price
                                        // window is added, the default policy runs until
                                        // check-out, and SupplierDeadline becomes today.
                                        if (rate.cancellation_info.free_cancellation_before.HasValue)
                                        {
                                            if (policies != null && policies.Count > 0)
                                            {
                                                List<CancelPenaltyType> cancelPolicyList = new List<CancelPenaltyType>();
                                                int indexcount = 0;
                                                foreach (var policy in policies)
                                                {
                                                    CommonCancelPolicy CommonCnxPolicies = new CommonCancelPolicy();
                                                    DateTime EndDate = new DateTime();
                                                    DateTime StartDate = new DateTime();

                                                    CancelPenaltyType _cancelPolicyDetail = new CancelPenaltyType();
                                                    _cancelPolicyDetail.AmountPercent = new AmountPercentType();
                                                    _cancelPolicyDetail.AmountPercent.BasisType = AmountPercentTypeBasisType.Item3;
                                                    _cancelPolicyDetail.AmountPercent.Amount = Convert.ToDecimal(policy.penalty.amount.ToString());
                                                    // A policy with no start begins now. A policy with
                                                    // no end, but with a start, ends on the check-in
                                                    // date.
                                                    if (policy.start_at == null && policy.end_at != null)
                                                        StartDate = DateTime.Now;
                                                    else
                                                        StartDate = Convert.ToDateTime(policy.start_at);
                                                    if (policy.end_at == null && policy.start_at != null)
                                                        EndDate = _searchRequest.Request.StayDateRange.Start;
                                                    else
                                                        EndDate = Convert.ToDateTime(policy.end_at);
                                                    // When cancelPolicyList, filled by
                                                    // getCancelPolicyDeadLine, already holds entries and
                                                    // indexcount is not its last index, the start moves
                                                    // to the day after the policy's start_at.
                                                    if (cancelPolicyList.Count > 0 && indexcount != cancelPolicyList.Count - 1)
                                                        StartDate = Convert.ToDateTime(policy.start_at).AddDays(1);
                                                    CommonCnxPolicies.Amount = Convert.ToDecimal(policy.penalty.amount.ToString());
                                                    // Windows are shifted earlier by the agent's
                                                    // PrePaymentDeadline days and never start or end
                                                    // before now. With a deadline of 3, a start 10 days
                                                    // ahead becomes 7 days ahead, and a start 2 days
                                                    // ahead becomes now.
                                                    CommonCnxPolicies.Start = (policy.start_at != null) ? ((StartDate.AddDays(-_searchRequest.Agent.PrePaymentDeadline) > DateTime.Now) ? StartDate.AddDays(-_searchRequest.Agent.PrePaymentDeadline) : DateTime.Now) : DateTime.Now;
                                                    CommonCnxPolicies.End = (policy.end_at != null) ? ((EndDate.AddDays(-_searchRequest.Agent.PrePaymentDeadline) > DateTime.Now) ? EndDate.AddDays(-_searchRequest.Agent.PrePaymentDeadline) : DateTime.Now) : _searchRequest.Request.StayDateRange.Start;
                                                    // A window whose start and end fall on the same
                                                    // calendar day, and whose end is not today's
                                                    // midnight, gets one extra day so it does not have
                                                    // zero length.
                                                    if (CommonCnxPolicies.End != DateTime.Now.Date && CommonCnxPolicies.End.ToString("dd/MM/yyyy") == CommonCnxPolicies.Start.ToString("dd/MM/yyyy"))
                                                    {
                                                        CommonCnxPolicies.End = CommonCnxPolicies.End.AddDays(1);
                                                    }
                                                    CommonCnxPolicies.Room = "0";
                                                    CommonCnxPolicies1.Add(CommonCnxPolicies);
                                                    CancelPolicy.getCancelPolicyDeadLine(ref _cancelPolicyDetail, _searchRequest.Agent, StartDate, EndDate, traceid, HotelSource.RateHawk.ToString(), ref cancelPolicyList);
                                                    indexcount++;
                                                }
                                                cancelPenaltiesType.CancelPenalties = cancelPolicyList.ToArray();
                                            }
                                            else
                                            {
                                                CommonCancelPolicy CommonCnxPolicies = new CommonCancelPolicy();
                                                CancelPenaltyType _cancelPolicyDetail = new CancelPenaltyType();
                                                CommonCnxPolicies.Amount = Math.Round(RoomAdditionalDetail.TotalPrice, 2);
                                                CommonCnxPolicies.End = _searchRequest.Request.StayDateRange.Start;
                                                CommonCnxPolicies.Start = DateTime.Now;
                                                CommonCnxPolicies.Room = "0";
                                                CommonCnxPolicies1.Add(CommonCnxPolicies);
                                                SupplierDeadline = DateTime.Now.ToString("yyyy-MM-dd"); ;
                                            }
                                        }
                                        else
                                        {
                                            CommonCancelPolicy CommonCnxPolicies = new CommonCancelPolicy();
                                            CancelPenaltyType _cancelPolicyDetail = new CancelPenaltyType();
                                            CommonCnxPolicies.Amount = Math.Round(RoomAdditionalDetail.TotalPrice, 2);
                                            CommonCnxPolicies.End = _searchRequest.Request.StayDateRange.Start;
                                            CommonCnxPolicies.Start = DateTime.Now;
                                            CommonCnxPolicies.Room = "0";
                                            CommonCnxPolicies1.Add(CommonCnxPolicies);
                                            SupplierDeadline = DateTime.Now.ToString("yyyy-MM-dd");
                                            CancelPolicy.getDefaultCancelPolicy(ref cancelPenaltiesType, _searchRequest.Request.StayDateRange.End);
                                        }
                                        if (CommonCnxPolicies1 != null && CommonCnxPolicies1.Count > 0)
                                        {
                                            // Windows that have already started and carry a
                                            // penalty mean a charge applies now, which later
                                            // labels the room Non Refundable.
                                            List<CommonCancelPolicy> LstCommonCancelPolicy = CommonCnxPolicies1.Where(o => o.Start.Date <= DateTime.Now.Date && o.Amount != 0).ToList();
                                            List<string> DateList = new List<string>();
                                            for (int i = 0; i < CommonCnxPolicies1.Count(); i++)
                                            {
                                                // Each window is keyed as "start date_end date" in
                                                // the current culture's format. The keys are parsed
                                                // back with the same culture below, and Distinct
                                                // removes repeated windows.
                                                DateList.Add(CommonCnxPolicies1[i].Start.Date + "_" + CommonCnxPolicies1[i].End.Date);
                                            }
                                            DateList = DateList.Distinct().ToList();
                                            for (int i = 0; i < DateList.Count(); i++)
                                            {
                                                // For each distinct window, the amounts of all
                                                // policies that cover it are added up and capped at
                                                // the room price. For windows 1 to 5 charging 50 and
                                                // 1 to 10 charging 80 on a 100 room, the 1 to 5
                                                // window sums to 130 and is capped at 100.
                                                List<CommonCancelPolicy> LstNewCommonCancelPolicy = CommonCnxPolicies1.Where(o => o.Start.Date <= Convert.ToDateTime(DateList[i].ToString().Split('_')[0]).Date && o.End.Date >= Convert.ToDateTime(DateList[i].ToString().Split('_')[1]).Date).ToList();
                                                AmountPercentType _normalPolicy = new AmountPercentType();
                                                CancelPenaltyType _cancelPolicyDetail1 = new CancelPenaltyType();
                                                _normalPolicy.Amount = LstNewCommonCancelPolicy.Sum(o => o.Amount);
                                                if (Math.Round(RoomAdditionalDetail.TotalPrice, 2) < Math.Round(_normalPolicy.Amount, 2))
                                                {
                                                    _normalPolicy.Amount = Math.Round(RoomAdditionalDetail.TotalPrice, 2);
                                                }
                                                _normalPolicy.BasisType = AmountPercentTypeBasisType.Item3;
                                                _cancelPolicyDetail1.AmountPercent = _normalPolicy;
                                                _cancelPolicyDetail1.Start = Convert.ToDateTime(DateList[i].ToString().Split('_')[0]).Date;
                                                _cancelPolicyDetail1.End = Convert.ToDateTime(DateList[i].ToString().Split('_')[1]).Date;
                                                lstCancelPenaltyType.Add(_cancelPolicyDetail1);
                                            }
                                            List<CancelPenaltyType> filteredCancelPenolities = new List<CancelPenaltyType>();
                                            for (int i = 0; i < lstCancelPenaltyType.Count; i++)
                                            {
                                                if (i == 0)
                                                {
                                                    filteredCancelPenolities.Add(lstCancelPenaltyType[i]);
                                                }
                                                else
                                                {
                                                    // Adjacent windows with the same amount are merged
                                                    // by extending the end date of the last window kept.
                                                    if (lstCancelPenaltyType[i].AmountPercent.Amount != lstCancelPenaltyType[i - 1].AmountPercent.Amount)
                                                    {
                                                        lstCancelPenaltyType[i].End = lstCancelPenaltyType[i].End;
                                                        filteredCancelPenolities.Add(lstCancelPenaltyType[i]);
                                                    }
                                                    else
                                                    {
                                                        filteredCancelPenolities[filteredCancelPenolities.Count - 1].End = lstCancelPenaltyType[i].End;
                                                    }
                                                }
                                            }
                                            lstCancelPenaltyType.Clear();
                                            lstCancelPenaltyType = filteredCancelPenolities;

                                            CancelPenaltiesType cancelPenaltiesType1 = new CancelPenaltiesType();
                                            if (lstCancelPenaltyType != null && lstCancelPenaltyType.Count > 0)
                                            {
                                                // Zero-amount windows are dropped from the published
                                                // penalties after merging, so free periods appear
                                                // only as gaps.
                                                lstCancelPenaltyType = lstCancelPenaltyType.Where(o => o.AmountPercent.Amount != 0).ToList();
                                                cancelPenaltiesType1.CancelPenalties = lstCancelPenaltyType.ToArray();
                                            }
                                            RoomAdditionalDetail.CancelPolicies = cancelPenaltiesType1;
                                            DateTime NonRefunDate = new DateTime();
                                            if (LstCommonCancelPolicy.Count() > 0)
                                            {
                                                RoomAdditionalDetail.CnxPolicy = "Non Refundable";
                                                NonRefunDate = DateTime.Now.Date;
                                            }
                                            else
                                            {
                                                // Without a current charge, the label shows the end
                                                // date of the first zero-amount window as the last
                                                // free cancellation day.
                                                List<DateTime> dtNonRefunDate = CommonCnxPolicies1.Where(o => o.Amount == 0).Select(o => o.End).Distinct().ToList();
                                                NonRefunDate = dtNonRefunDate[0];
                                                NonRefunDate = NonRefunDate.AddDays(_searchRequest.Agent.PrePaymentDeadline).Date;
                                                RoomAdditionalDetail.CnxPolicy = "Free CXL until " + dtNonRefunDate[0].ToString("dd/MM/yyyy");
                                            }
                                        }
                                        // The room code is book_hash, then the source id, then the
                                        // encoded price, currency and deadline, joined by '|'.
                                        // GetBookingRQ reads part [0] as the book hash.
                                        RoomAdditionalDetail.RoomTypeCode = rate.book_hash + "|" + objHotelRoom.SourceId + "|" + GetInfo(rate.rate_price, rate.rate_currency.ToString(), SupplierDeadline);
                                    }
                                    roomsType.Add(RoomAdditionalDetail);
                                }
                                objHotelRoom.RoomTypes = roomsType.ToArray();


                                // Serialized only for the matched hotel; this string is what Price
                                // saves and returns.
                                PriceRS = Common.Serialize<HotelRoomRS>(objHotelRoom);
                            }
                        }
                    }
                }
                else
                {
                    // A reply without HotelResults is returned unchanged rather than as a room
                    // list.
                    PriceRS = pPriceRS;
                }
            }
            catch (Exception ex)
            {
                PriceRS = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, EventType.Room.ToString(), ex.Message, ex.ToString(), "RateHawk", false, "", "", 0, 0);
            }
            return PriceRS;
        }

        /// <summary>
        /// Reserves the room by its book hash. It then polls the order status and returns the
        /// serialized HotelBookRS, or an empty string when credentials are missing, the request
        /// could not be built, booking is not live, or the reserve call fails.
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {
            string response = string.Empty;
            string BookingRS = string.Empty;
            traceid = BookRequest.TraceId;
            bool status = false;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string request = string.Empty;
                try
                {
                    request = GetBookingRQ(BookRequest);
                    Audit.SaveXml("RateHawk/Booking/RQ_" + traceid, request, "json");
                }
                catch (Exception ex)
                {
                    Audit.HotelBookingLog(traceid, EventType.HotelBooking.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "RateHawk", false);
                }
                // The reserve call is made only when the request was built and the IsBookingLive
                // app setting is exactly "1". Otherwise the else branch logs a failed interaction
                // and response stays empty.
                if (request != string.Empty && Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["IsBookingLive"]) == "1" && GetSupplierRS(request, "order/reserve", ref BookingRS))
                {
                    try
                    {
                        response = GetBookingRS(BookingRS, BookRequest, ref status);
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "RateHawk", BookRequest.Agent.UserName, status.ToString(), request, BookingRS, Common.Serialize<HotelBookRQ>(BookRequest), response, "RateHawk");
                    }
                    catch (Exception ex)
                    {
                        Audit.HotelBookingLog(traceid, EventType.HotelBooking.ToString(), "exception while parsing booking response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + request, "RateHawk", false);

                    }
                }
                else
                {
                    Audit.HotelBookingLog(traceid, EventType.HotelBooking.ToString(), "exception while supplier booking interation", "Request:-" + request + " Response:-" + BookingRS, "RateHawk", false);
                }
                // The reserve reply is saved in every case where credentials were found. It is
                // empty when the call was never made.
                Audit.SaveXml("RateHawk/Booking/RS_" + traceid, BookingRS, "json");
            }
            else
                Audit.HotelBookingLog(traceid, EventType.HotelBooking.ToString(), "Credentials Not Found", string.Empty, "RateHawk", false);
            return response;
        }
        /// <summary>
        /// Polls order status until the order leaves PROCESSING, the status call fails, or parsing
        /// throws. Only a status of OK sets status to true and adds a SupplierRef. The loop has no
        /// attempt limit.
        /// </summary>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            string response = string.Empty;

            try
            {
                dynamic Results = Newtonsoft.Json.JsonConvert.DeserializeObject(BookingRS);
                string StatusResponse = string.Empty;
                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                HotelBookRS objHotelBookRS = new HotelBookRS();
                objHotelBookRS.FileBookingId = BookingRQ.FileBookingId;
                objHotelBookRS.Status = "Fail";
                while (true)
                {
                    // The sleep comes before the first poll, so every call waits at least 10
                    // seconds, and each PROCESSING reply adds another 10.
                    System.Threading.Thread.Sleep(10000);
                    // Results starts as the reserve reply and is replaced by each status reply.
                    // Polling stops when no partner_order_id is present under result.
                    if (!(Results != null && Results["result"]["partner_order_id"] != null))
                        break;
                    try
                    {
                        // A GET with the order id in the data query. GetSupplierRS receives an
                        // empty body for it.
                        string StatusRequest = "order/status?data={\"partner_order_id\": \"" + Results["result"]["partner_order_id"] + "\"}";
                        Audit.SaveXml("RateHawk/Booking/StatusRQ_" + traceid, StatusRequest, "json");
                        if (GetSupplierRS("", StatusRequest, ref StatusResponse))
                        {
                            Results = Newtonsoft.Json.JsonConvert.DeserializeObject(StatusResponse);
                            serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                            serializer.MaxJsonLength = int.MaxValue;
                            BookResponse bookResponse = serializer.Deserialize<BookResponse>(StatusResponse);
                            if (bookResponse.Result.status.ToUpper() == "OK")
                            {
                                // The reference is the upper-cased partner order id, a '-' and the
                                // supplier order id. The partner id contains no '-', because its
                                // GUID part uses the "N" format, so CancelBookingRQRS can split at
                                // the first '-'.
                                objHotelBookRS.SupplierRef = bookResponse.Result.partner_order_id.ToUpper() + "-" + bookResponse.Result.order_id;
                                status = true;
                                objHotelBookRS.Status = "Success";
                            }
                            else if (Results["result"]["status"].ToString().ToUpper() == "PROCESSING")
                                continue;
                            else
                            {
                                objHotelBookRS.Status = "Fail";
                            }
                        }
                        else
                        {
                            objHotelBookRS.Status = "Fail";
                        }

                        Audit.SaveXml("RateHawk/Booking/StatusRS_" + traceid, StatusResponse, "json");
                        break;
                    }
                    catch (Exception ex)
                    {
                        StatusResponse = ex.Message;
                        Audit.SaveXml("RateHawk/Booking/StatusRS_" + traceid, StatusResponse, "json");
                        Audit.HotelBookingLog(traceid, EventType.HotelBooking.ToString(), ex.Message, ex.ToString(), "RateHawk", false);
                        break;
                    }
                }
                response = Common.Serialize<HotelBookRS>(objHotelBookRS);
            }
            catch (Exception ex)
            {
                Audit.HotelBookingLog(traceid, EventType.HotelBooking.ToString(), ex.Message, ex.ToString(), "RateHawk", false);
            }
            return response;
        }
        /// <summary>
        /// Builds the reserve body. Every free-text value goes through JsonString so quotes and
        /// backslashes are escaped. Adults and then children are listed in the same guests array
        /// for each room, and each child entry also carries a numeric age.
        /// </summary>
        private string GetBookingRQ(HotelBookRQ BookRequest)
        {
            // The partner order id is the prefix, the current time to the second and a new
            // upper-case GUID, so two bookings made within the same second get different ids.
            string tr_id = "RHK" + DateTime.Now.ToString("ddMMyyyyHHmmss") + Guid.NewGuid().ToString("N").ToUpper();
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            sb.Append("\"partner_order_id\":\"" + tr_id + "\",");
            sb.Append("\"user_comment\":" + JsonString(BookRequest.Remarks) + ",");
            // When no mobile number is given, a fixed fallback phone value is sent.
            sb.Append("\"phone\":" + JsonString((BookRequest.MobileNo != null && BookRequest.MobileNo != "") ? BookRequest.MobileNo : "0123 456 7890") + ",");
            sb.Append("\"rooms\":[");
            for (int i = 0; i < BookRequest.Rooms.Length; i++)
            {
                sb.Append((i == 0) ? "{" : ",{");
                sb.Append("\"guests\": [");
                for (int j = 0; j < BookRequest.Rooms[i].Adults.Length; j++)
                {
                    sb.Append((j == 0) ? "{" : ",{");
                    // Names are upper-cased before sending. A null first or last name throws here
                    // and is logged by Book.
                    sb.Append("\"first_name\": " + JsonString(BookRequest.Rooms[i].Adults[j].FirstName.ToUpper()) + ",");
                    sb.Append("\"last_name\": " + JsonString(BookRequest.Rooms[i].Adults[j].LastName.ToUpper()));
                    sb.Append("}");
                }
                if (BookRequest.Rooms[i].Childs != null && BookRequest.Rooms[i].Childs.Length > 0)
                {
                    for (int k = 0; k <= BookRequest.Rooms[i].Childs.Length - 1; k++)
                    {
                        sb.Append(",{");
                        sb.Append("\"first_name\": " + JsonString(BookRequest.Rooms[i].Childs[k].FirstName.ToUpper().Trim()) + ",");
                        sb.Append("\"last_name\": " + JsonString(BookRequest.Rooms[i].Childs[k].LastName.ToUpper().Trim()) + ",");
                        // Age is written unquoted, as a JSON number.
                        sb.Append("\"age\": " + BookRequest.Rooms[i].Childs[k].Age);
                        sb.Append("}");
                    }
                }
                sb.Append("]");
                sb.Append("}");
            }
            sb.Append("],");
            sb.Append("\"lang\":\"en\",");
            // The book hash is the first '|' part of the room code that GetRoomRS produced.
            sb.Append("\"book_hash\":" + JsonString(BookRequest.Accommodation.RoomTypeCode.Split('|')[0]) + ",");
            sb.Append("\"user_ip\":\"203.0.113.10\",");
            sb.Append("\"email\":" + JsonString((BookRequest.EmailId != null) ? BookRequest.EmailId.Trim().TrimEnd().TrimStart() : ""));
            sb.Append("}");
            return sb.ToString();
        }
        /// <summary>
        /// Newtonsoft's ToString returns a complete quoted JSON string literal with escaping. Null
        /// becomes "", and He said "hi" becomes "He said \"hi\"".
        /// </summary>
        private static string JsonString(string value)
        {
            return Newtonsoft.Json.JsonConvert.ToString(value ?? string.Empty);
        }
        /// <summary>
        /// Cancels an order by its partner order id through a GET call. A reply with success "true"
        /// yields a Confirmed status and the payable amount. Any other reply still returns a
        /// serialized HotelCancelRQRS, with those fields unset. An exception returns its message
        /// text.
        /// </summary>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string response = string.Empty;
            string CancelResponse = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("{");
                    // SupplierRef comes from GetBookingRS in the form "PARTNERID-orderid", so the
                    // part before the first '-' is the partner order id.
                    sb.Append("\"partner_order_id\":" + JsonString(CancelRequest.SupplierRef.Split('-')[0].Trim()));
                    sb.Append("}");
                    Audit.SaveXml("RateHawk/Cancel/RQ_" + traceid, sb.ToString(), "json");
                    // order/cancel is not a POST method in GetSupplierRS, so the call is a GET and
                    // the order id travels only inside the method string.
                    if (GetSupplierRS(sb.ToString(), "order/cancel?data=" + sb.ToString() ?? "", ref CancelResponse))
                    {
                        try
                        {
                            Audit.SaveXml("RateHawk/Cancel/RS_" + traceid, CancelResponse, "json");
                            HotelCancelRQRS cancelationResponse = new HotelCancelRQRS();
                            dynamic Results = Newtonsoft.Json.JsonConvert.DeserializeObject(CancelResponse);
                            // The success flag is compared as lower-case text, so either a boolean
                            // or the string "true" passes.
                            if (Results["result"]["success"].ToString().ToLower() == "true")
                            {
                                cancelationResponse.CancellationCharge = Results["result"]["amount_payable"];
                                cancelationResponse.CancelStatus = "Confirmed";
                            }
                            response = Common.Serialize<HotelCancelRQRS>(cancelationResponse);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.HotelCancel.ToString(), ex.Message, ex.ToString(), "RateHawk", false, "", "", 0, 0);
                        }
                    }
                }
                else
                {
                    // Saves an empty RS file so the cancel attempt still has a response entry in
                    // the audit log.
                    Audit.SaveXml("RateHawk/Cancel/RS_" + traceid, CancelResponse, "json");
                    Audit.Add(traceid, EventType.HotelCancel.ToString(), "Credentials Not Found", "", "RateHawk", false, "", "", 0, 0);
                }
            }
            catch (Exception ex)
            {
                response = ex.Message;
                Audit.Add(traceid, EventType.HotelCancel.ToString(), ex.Message, ex.ToString(), "RateHawk", false, "", "", 0, 0);
            }
            return response;
        }

        /// <summary>
        /// To Create Request and Get Response from RateHawk Supplier
        /// </summary>
        /// <param name="pRequest">Serch Request</param>
        /// <param name="method"></param>
        /// <param name="pSearchRS">Serch Response</param>
        /// <returns></returns>
        private bool GetSupplierRS(string pRequest, string method, ref string pSearchRS)
        {
            // Sends one supplier call. It returns true only when the call succeeds and the body
            // parses as a JSON object with no errors token and no "\"total_hotels\":0" text.
            // pSearchRS receives the body, or the error body or message wrapped by
            // Audit.SerializeError.
            try
            {
                // HotelActionURL is rewritten on every call, so the v3 host applies only to the
                // hotel info method and every other method resets it to v2.
                if (method == "hotel/info/?data=")
                    HotelActionURL = (System.Configuration.ConfigurationManager.AppSettings["RateHawkUrl"] ?? @"https://api.worldota.net") + "/api/b2b/v3/";
                else
                    HotelActionURL = (System.Configuration.ConfigurationManager.AppSettings["RateHawkUrl"] ?? @"https://api.worldota.net") + "/api/b2b/v2/";
                // Only hotelpage calls append pRequest to the URL. Every other method string
                // already carries its query, and pRequest becomes the body only for the POST
                // methods below.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(method.Contains("hotelpage") ? (HotelActionURL + method + pRequest) : (HotelActionURL + method)));
                // Basic authentication of user:password, encoded with the system default encoding
                // before Base64.
                request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(_userName + ":" + _password)));
                request.Headers.Add("Accept-Encoding", "gzip, deflate");
                // Requests use HTTP/1.0.
                request.ProtocolVersion = HttpVersion.Version10;
                // Only reserve, rates and hotel info are sent as POST with a UTF-8 JSON body.
                // Everything else, including hotelpage, status, region list and cancel, is a GET.
                if (method.Contains("order/reserve") || method.Contains("hotel/rates?data=") || method.Contains("hotel/info/?data="))
                {
                    request.Method = "POST";
                    request.ContentType = @"application/json";
                    request.Accept = "application/json";
                    byte[] bytes = Encoding.UTF8.GetBytes(pRequest);
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Close();
                    }
                }
                else
                    request.Method = "GET";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // Gzip is decoded by hand based on the Content-Encoding header, because the
                    // request does not enable automatic decompression.
                    if (response.Headers.Get("Content-Encoding") != null && response.Headers.Get("Content-Encoding").ToLower() == "gzip")
                    {
                        StreamReader reader = new StreamReader(new System.IO.Compression.GZipStream(response.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress));
                        pSearchRS = reader.ReadToEnd();

                    }
                    else
                    {
                        StreamReader reader = new StreamReader(response.GetResponseStream());
                        pSearchRS = reader.ReadToEnd();
                    }
                    // A body that is not a JSON object makes Parse throw. The general catch then
                    // returns false with a serialized error.
                    Newtonsoft.Json.Linq.JObject PriceRVS = Newtonsoft.Json.Linq.JObject.Parse(pSearchRS);
                    // On this failure pSearchRS keeps the raw body. The zero-hotels test is a
                    // plain text match, so "\"total_hotels\": 0" with a space does not count as
                    // zero.
                    if (PriceRVS.SelectToken("errors") != null || pSearchRS.Contains("\"total_hotels\":0"))
                    {
                        return false;
                    }

                }
            }
            catch (WebException ex)
            {
                WebResponse WebResponse = ex.Response;
                // This branch matches the exception message text exactly and decompresses a 404
                // body declared gzip; any other status or body falls through to reading the body as
                // plain text. Closing the reader closes the response's stream.
                if(ex.Message == "The remote server returned an error: (404) Not Found." && Convert.ToString(WebResponse.Headers.Get("Content-Encoding")).ToLower() == "gzip")
                {
                    using (StreamReader reader = new StreamReader(new System.IO.Compression.GZipStream(WebResponse.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress)))
                        pSearchRS = reader.ReadToEnd();
                    pSearchRS = Audit.SerializeError(pSearchRS, traceid);
                    return false;
                }
                // Other error bodies are read as plain text and wrapped by SerializeError, and the
                // method returns false after this block.
                try
                {
                    Stream stream = WebResponse.GetResponseStream();
                    using (StreamReader reader = new StreamReader(stream))
                        pSearchRS = reader.ReadToEnd();
                    pSearchRS = Audit.SerializeError(pSearchRS, traceid);

                }
                catch (Exception ex1)
                {
                    pSearchRS = Audit.SerializeError(ex1.Message, traceid);
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                pSearchRS = Audit.SerializeError(ex.Message, traceid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// To Check Credential Availability
        /// </summary>
        /// <returns>true/false</returns>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            // memberCode receives a value that this method discards. Only the user name and
            // password are kept.
            string memberCode = string.Empty;
            // The user name and password are written to this instance's fields; the coordinator
            // creates an instance per call.
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref memberCode, traceid, "RHK", true);
        }

        #region Cryptography
        /// <summary>
        /// Encodes "total|currency|deadline" for the room code. An empty deadline is replaced by
        /// today's date, so the plain text always has three parts, such as "99.99|EUR|yyyy-MM-dd".
        /// </summary>
        private string GetInfo(string total, string currency, string supplierdeadline)
        {
            return EncryptDecryptData.Encode(total + "|" + currency + "|" + ((supplierdeadline != string.Empty) ? supplierdeadline : DateTime.Now.ToString("yyyy-MM-dd")));
        }
        #endregion
    }
}
