/*
 * Adapts a hotel supplier's query-string XML API to the engine's IHotel contract. Entry points
 * build GET request strings, send them through GetSupplierRS and parse the XML replies into engine
 * response types. The booking steps share data only through Audit entries keyed by traceid, so
 * they must run in order under one trace id. Search saves the raw search response, which
 * Search_Filter and Price read back. Price saves the parsed room list, which CheckRates reads and
 * rewrites, and Book reads the saved prebooking response for its pre-book code.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Text;
using System.Data;
using System.Linq;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Core;
using HotelBookingEngine;


namespace HotelSources
{
    /// <summary>
    /// Each public entry point starts by loading credentials into the instance fields. When
    /// getCredentials returns false, the call only logs and returns its default: an empty string,
    /// or the response left unchanged.
    /// </summary>
    public class WebbedsSunHotels : IHotel
    {
        /// <summary>
        /// Search and Price set this from the incoming request. GetSearchRQ, GetSearchRS, GetRoomRS
        /// and GetInfo read it, so they must only run after one of those entry points has assigned
        /// it. GetSearchRS and GetRoomRS also cache static hotel data on it through dsHotelData.
        /// </summary>
        private HotelSearchRQ _searchRequest;
        /// <summary>
        /// Trace id of the current call and part of every Audit key. Entries written by one step
        /// are found by a later step only when that step runs with the same id.
        /// </summary>
        private string traceid = string.Empty;
        /// <summary>
        /// Filled by getCredentials through a ref argument and inserted as is into every request
        /// string.
        /// </summary>
        public string _userName = string.Empty;
        /// <summary>
        /// Filled by getCredentials. HidePassword masks this exact value in request strings before
        /// they are logged.
        /// </summary>
        public string _password = string.Empty;
        /// <summary>
        /// Base address for search and room-type calls. Relative strings such as "Search?..." are
        /// appended to it, so the configured value must end with a slash. A built-in search
        /// endpoint is used when the app setting is absent.
        /// </summary>
        public static string HotelActionURL = ConfigurationManager.AppSettings["WebbedsSunHotelsUrl"] ?? "http://search.fitruums.com/1/PostGet/NonStaticXMLAPI.asmx/";

        /// <summary>
        /// Empty; all working state is assigned by the entry points.
        /// </summary>
        public WebbedsSunHotels()
        {

        }
        #region Methods
        /// <summary>
        /// To search from Sun Hotels service
        /// </summary>
        /// <param name="pSearchRequest"></param>
        /// <param name="response"></param>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            // Any exception not handled by the inner try blocks is logged here and leaves response
            // as it was. This includes a null member on the request.
            try
            {
                // Without credentials nothing is sent; the else branch only logs.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    string searchRQ = string.Empty;
                    string searchRS = string.Empty;
                    int SupplierCount = 0, ParseCount = 0;
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    // An empty MealType means a fresh supplier search. A non-empty one goes to
                    // Search_Filter, which re-parses the response saved by an earlier unfiltered
                    // search under the same trace id.
                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType))
                    {
                        try
                        {
                            // A comma in the supplier city code means several destinations. Each
                            // one is searched separately, because one request carries a single
                            // destinationID.
                            if (pSearchRequest.Request.HotelCity.WebbedsSunHotelsCode.Contains(","))
                            {

                                #region Multi-Hotels Search
                                string ResponseXml = string.Empty, RequestXml = string.Empty;
                                // Results from all cities are collected here and merged into
                                // response only after every city has finished.
                                HotelSearchRS response_multi = new HotelSearchRS();
                                response_multi.HotelStays = new List<HotelStay>();
                                // Shares the caller's Filter object, so meal names added by
                                // GetSearchRS during the parallel parse go straight into
                                // response.Filter.
                                response_multi.Filter = response.Filter;
                                // Guards RequestXml, ResponseXml, response_multi and the two
                                // counters, which every parallel iteration updates.
                                object syncRoot = new object();
                                // Cities are queried concurrently. Their hotels are therefore
                                // appended in completion order, not in the order of the code list.
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.WebbedsSunHotelsCode.Split(','), (CityCode) =>
                                {
                                    // GetSearchRQ uses CityCode as destinationID only because
                                    // WebbedsSunHotelsCode contains a comma here.
                                    string cityRQ = GetSearchRQ(CityCode);
                                    string cityRS = string.Empty;
                                    if (GetSupplierRS(cityRQ, HotelActionURL, ref cityRS))
                                    {
                                        lock (syncRoot)
                                        {
                                            // Raw requests and responses are concatenated so that
                                            // one combined audit entry can be written after the
                                            // loop.
                                            RequestXml += cityRQ;
                                            ResponseXml += cityRS;
                                            // Parsing inside the lock serialises writes to
                                            // response_multi.HotelStays and the shared Filter.
                                            // GetSearchRS catches its own errors, so a bad city
                                            // response does not stop the other cities.
                                            GetSearchRS(cityRS, ref response_multi, ref SupplierCount, ref ParseCount);
                                        }
                                    }
                                    else
                                    {
                                        // Failed cities are saved under per-city keys, with the
                                        // city code placed before the trace id. This keeps them
                                        // from overwriting the combined search keys written below.
                                        Audit.SaveXml("WebbedsSunHotels/Search/RQ_" + CityCode + traceid, HidePassword(cityRQ), "");
                                        Audit.SaveXml("WebbedsSunHotels/Search/RS_" + CityCode + traceid, cityRS, "");
                                        Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "WebbedsSunHotels", false, HidePassword(cityRQ), cityRS, 0, 0);
                                    }
                                });
                                // When no city produced a hotel, nothing is saved under the
                                // combined keys and response keeps its existing stays.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    // Wrapping in HotelRequests and HotelResults gives the
                                    // concatenated documents a single root. The RS key written
                                    // next is the one Search_Filter and Price read later.
                                    Audit.SaveXml("WebbedsSunHotels/Search/RQ_" + traceid, HidePassword("<HotelRequests>" + RequestXml + "</HotelRequests>"), "");
                                    Audit.SaveXml("WebbedsSunHotels/Search/RS_" + traceid, "<HotelResults>" + ResponseXml + "</HotelResults>", "");
                                    // Appends rather than replaces, so stays already in response
                                    // are kept. response.HotelStays must be non-null.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();
                                    Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "WebbedsSunHotels", true, HidePassword("<HotelRequests>" + RequestXml + "</HotelRequests>"), "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, ParseCount);
                                }
                                #endregion
                            }
                            else
                            {
                                // Single destination: the request is built here but sent below,
                                // outside this try block.
                                searchRQ = GetSearchRQ();
                                Audit.SaveXml("WebbedsSunHotels/Search/RQ_" + traceid, HidePassword(searchRQ), "");
                            }

                        }
                        catch (Exception ex)
                        {
                            // A build failure is only logged. For a single city, searchRQ then
                            // stays empty and is still passed to the send below.
                            Audit.Add(traceid, EventType.Search.ToString(), "error while generating search request:-" + ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                        }
                        // The comma test is repeated so the multi-city path skips this send and
                        // its failure log. That path has already sent its own requests.
                        if (!pSearchRequest.Request.HotelCity.WebbedsSunHotelsCode.Contains(",") && GetSupplierRS(searchRQ, HotelActionURL ?? "", ref searchRS))
                        {
                            try
                            {
                                // Saved wrapped in HotelResults, as in the multi-city case.
                                // Readers of this key therefore get one root element holding one
                                // or more searchresult elements.
                                Audit.SaveXml("WebbedsSunHotels/Search/RS_" + traceid, "<HotelResults>" + searchRS + "</HotelResults>", "");
                                // The raw, unwrapped text is parsed here. GetSearchRS finds hotels
                                // through a //searchresult path, so either form works.
                                GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                                Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "WebbedsSunHotels", true, HidePassword(searchRQ), searchRS, SupplierCount, ParseCount);
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, EventType.Search.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "WebbedsSunHotels", false, HidePassword(searchRQ), "", 0, 0);
                            }
                        }
                        else
                        {
                            // Only a failed single-city send reaches this branch; the multi-city
                            // path logged its failures per city.
                            if (!pSearchRequest.Request.HotelCity.WebbedsSunHotelsCode.Contains(","))
                            {
                                // searchRS holds either the supplier body that carried the
                                // exception marker or the serialized WebException message set by
                                // GetSupplierRS.
                                Audit.SaveXml("WebbedsSunHotels/Search/RS_" + traceid, searchRS, "");
                                Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "WebbedsSunHotels", false, HidePassword(searchRQ), searchRS, 0, 0);
                            }
                        }
                    }
                    else
                        Search_Filter(ref response);
                }
                else
                    Audit.Add(traceid, EventType.Search.ToString(), "Credentials Not Found", "", "WebbedsSunHotels", false, "", "", 0, 0);

            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
        }
        /// <summary>
        /// Re-applies a meal filter without calling the supplier. It loads the search response
        /// saved by Search under the current traceid and runs it through GetSearchRS, which drops
        /// meals not listed in Request.MealType. It relies on Search having set _searchRequest and
        /// traceid on this instance just before the call.
        /// </summary>
        public void Search_Filter(ref HotelSearchRS response)
        {
            try
            {
                string searchRS = string.Empty;
                try
                {
                    int supplliercount = 0, parsecount = 0;
                    // Reads the key Search writes after a successful send, which holds the
                    // HotelResults-wrapped text.
                    searchRS = Audit.FetchHotelXml("WebbedsSunHotels/Search/RS_" + traceid, "");
                    // The counts are local and discarded; this path writes no success audit entry.
                    GetSearchRS(searchRS, ref response, ref supplliercount, ref parsecount);
                }
                catch (Exception ex)
                {
                    // The whole search request is serialised into the log, so the filter that
                    // failed can be seen.
                    Audit.Add(traceid, EventType.Search.ToString(), "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), "WebbedsSunHotels", false, Common.Serialize<HotelSearchRQ>(_searchRequest), "", 0, 0);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// To get price of room from Sun Hotels service
        /// </summary>
        /// <param name="pSearchRequest"></param>
        /// <param name="HotelId"></param>
        /// <returns></returns>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            // Returns the serialized HotelRoomRS for one hotel, or an empty string on any failure.
            // It reuses the search response saved under the trace id and queries the supplier
            // again only when that saved text is empty.
            string response = string.Empty;
            try
            {
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    string priceRQ = string.Empty;
                    string priceRS = string.Empty;
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    try
                    {
                        // A saved search response is reused when present; that text is already
                        // wrapped in HotelResults.
                        priceRS = Audit.FetchHotelXml("WebbedsSunHotels/Search/RS_" + traceid, "");
                        // Only an empty saved response leads to a new search request. When
                        // EchoToken is "PRICE", GetSearchRQ narrows that request to the hotel id
                        // after the '|' in HotelRef.HotelId.
                        if (priceRS == string.Empty)
                        {
                            priceRQ = GetSearchRQ();
                            // Saved under a Rooms key, not the Search key, so it does not replace
                            // the logged search request.
                            Audit.SaveXml("WebbedsSunHotels/Rooms/RQ_" + traceid, HidePassword(priceRQ), "");
                        }
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.RoomInfo.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                    }
                    // Short-circuit: a saved response skips the supplier call; otherwise priceRS
                    // receives the fresh body.
                    if (priceRS != string.Empty || GetSupplierRS(priceRQ, HotelActionURL, ref priceRS))
                    {
                        try
                        {
                            // A non-empty priceRQ marks a fresh response. It is wrapped and saved
                            // under the search key, so later calls with this trace id reuse it
                            // instead of calling the supplier.
                            if (!string.IsNullOrEmpty(priceRQ))
                            {
                                priceRS = "<HotelResults>" + priceRS + "</HotelResults>";
                                Audit.SaveXml("WebbedsSunHotels/Search/RS_" + traceid, priceRS, "");
                            }
                            // HotelId is expected as two '|'-separated parts. GetRoomRS uses the
                            // second part to find the hotel in priceRS.
                            response = GetRoomRS(priceRS, HotelId);
                            // CheckRatesRS later reads this key back, updates the room list and
                            // saves it again under the same key.
                            Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.WebbedsSunHotels, response, "");
                            Audit.Add(traceid, EventType.RoomInfo.ToString(), "successfull supplier interation", string.Empty, "WebbedsSunHotels", true, HidePassword(priceRQ), priceRS, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.RoomInfo.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "WebbedsSunHotels", false, HidePassword(priceRQ), "", 0, 0);
                        }
                    }
                    else
                        Audit.Add(traceid, EventType.RoomInfo.ToString(), "exception while supplier interation", string.Empty, "WebbedsSunHotels", false, HidePassword(priceRQ), priceRS, 0, 0);
                }
                else
                    Audit.Add(traceid, EventType.RoomInfo.ToString(), "Credentials Not Found", "", "WebbedsSunHotels", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.RoomInfo.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
            return response;
        }

        /// <summary>
        /// Get Search Request string based on staticdata supplier's city code and other search specified parameters
        /// </summary>
        /// <returns></returns>
        private string GetSearchRQ(string CityCode = "")
        {
            // Builds the relative Search query string from _searchRequest. CityCode is used only
            // when WebbedsSunHotelsCode holds several comma-separated codes.
            Request request = _searchRequest.Request;
            string SearchRQ = string.Empty;
            int AdultCount = 0;
            int ChildCount = 0;
            string childagestr = string.Empty;
            // Guests are totalled over all rooms, because the query carries one adult count and
            // one child count for the whole stay. Example: PaxCode "10" counts of 2 and 1 in two
            // rooms give numberOfAdults=3.
            foreach (RoomStayCandidatesType roomCandate in request.Rooms)
            {
                // First() throws when a room has no guest count with PaxCode "10", so every room
                // needs one.
                AdultCount = AdultCount + Convert.ToInt32((roomCandate.GuestCounts.Where(a => a.PaxCode == "10").First().Count));
                // Only the first PaxCode "8" entry of a room is read, and its single Age value is
                // appended to the comma list. Example: two rooms with ages 4 and 7 give
                // childrenAges=4,7.
                GuestCountType Child = roomCandate.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                if (Child != null)
                {
                    ChildCount = ChildCount + Convert.ToInt32(Child.Count);
                    childagestr = childagestr + (string.IsNullOrEmpty(childagestr) ? "" : ",") + Child.Age;
                }
            }
            // Credentials travel in the query string, so callers pass the result through
            // HidePassword before logging it.
            SearchRQ += "Search?userName=" + _userName +
                       "&password=" + _password +
                       "&language=en" +
                       "&currencies=" + _searchRequest.GeneralInfo.RequestedCurrency +
                       "&checkInDate=" + request.StayDateRange.Start.ToString("yyyy-MM-dd") +
                       "&checkOutDate=" + request.StayDateRange.End.ToString("yyyy-MM-dd") + "&";
            // destination is always sent blank; the location comes from destinationID or hotelIDs
            // below.
            SearchRQ = SearchRQ + "numberOfRooms=" + request.Rooms.Count() + "&destination=&";
            // A "PRICE" lookup, or a request naming a hotel, searches by hotelIDs and leaves
            // destinationID empty; otherwise the search uses destinationID and leaves hotelIDs
            // empty. For "PRICE" the id after the '|' is used. Otherwise WebbedsSunHotelsHC is
            // used, trimmed of spaces and outer commas: ",12,34," becomes "12,34". EchoToken must
            // be non-null, because ToUpper is called on it.
            if (_searchRequest.EchoToken.ToUpper() == "PRICE" || (_searchRequest.Request.HotelRef != null && !string.IsNullOrEmpty(_searchRequest.Request.HotelRef.HotelId)))
                SearchRQ += "hotelIDs=" + (_searchRequest.EchoToken.ToUpper() == "PRICE" ? request.HotelRef.HotelId.Split('|')[1] : (!string.IsNullOrEmpty(_searchRequest.Request.HotelCity.WebbedsSunHotelsHC) ? _searchRequest.Request.HotelCity.WebbedsSunHotelsHC.Trim().TrimStart(',').TrimEnd(',') : "")) + "&destinationID=";
            else
                SearchRQ += "destinationID=" + (_searchRequest.Request.HotelCity.WebbedsSunHotelsCode.Contains(",") ? CityCode : _searchRequest.Request.HotelCity.WebbedsSunHotelsCode) + "&hotelIDs=";
            // The resort and accommodation type filters are always sent empty.
            SearchRQ += "&resortIDs=&accommodationTypes=";
            SearchRQ += "&numberOfAdults=" + AdultCount + "&numberOfChildren=" + ChildCount + "&";
            // childrenAges is always present and is empty when no children were counted.
            if (ChildCount > 0)
                SearchRQ += "childrenAges=" + childagestr + "&";
            else
                SearchRQ += "childrenAges=&";
            // Every remaining parameter is sent empty except infant=0, b2c=0 and CustomerCountry,
            // which takes the client nationality.
            SearchRQ += "infant=0&sortBy=&sortOrder=&exactDestinationMatch=&blockSuperdeal=&showTransfer=&mealIds=&showCoordinates=&showReviews=&referencePointLatitude=&referencePointLongitude=&maxDistanceFromReferencePoint=&minStarRating=&maxStarRating=&featureIds=&minPrice=&maxPrice=&themeIds=&excludeSharedRooms=&excludeSharedFacilities=&prioritizedHotelIds=&totalRoomsInBatch=&paymentMethodId=&CustomerCountry=" + _searchRequest.GeneralInfo.ClientNationality + "&b2c=0";
            return SearchRQ;
        }

        /// <summary>
        /// Parse the Search Response Stream 
        /// </summary>
        /// <param name="searchRS"></param>
        /// <param name="response"></param>
        /// <param name="ParseCount"></param>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {
            // Turns one search response into HotelStay entries appended to response.HotelStays.
            // For each hotel it fills in static details, then keeps as TotalAmount the cheapest
            // meal price that passes the MealType filter. Hotels with no name or no price are
            // dropped. SupplierCount grows with every hotel node seen and ParseCount with every
            // stay added; both are cumulative across calls.
            try
            {
                // Fallback static list. It is fetched on the first hotel that lacks a name and
                // reused while it holds rows.
                DataSet dsHotelInfo = new DataSet();
                // Namespace declarations are removed so the unprefixed XPath expressions below
                // match.
                searchRS = searchRS.Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", string.Empty)
                                   .Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", string.Empty)
                                   .Replace("xmlns=\"http://search.fitruums.com/1/\"", string.Empty);
                XmlDocument doc = new XmlDocument();
                // Empty or non-XML input throws here. The catch at the end logs it and leaves
                // response untouched.
                doc.LoadXml(searchRS);
                if (!string.IsNullOrEmpty(searchRS))
                {
                    // Static hotel data for the country is loaded once and cached on the request,
                    // so later parses of the same request reuse it.
                    if (_searchRequest.dsHotelData == null)
                    {
                        HotelStaticData hsd = new HotelStaticData();
                        hsd.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                        _searchRequest.dsHotelData = hsd.GetHotelDetail();
                    }
                    decimal roomAmount = default(decimal);
                    string roomPrice = string.Empty, mealBasis = string.Empty, bedType = string.Empty;
                    // The // path finds hotels both in a bare searchresult and in several
                    // searchresult elements wrapped inside HotelResults.
                    XmlNodeList hotelNodeList = doc.DocumentElement.SelectNodes("//searchresult/hotels/hotel");
                    // Counted before any filtering, so SupplierCount includes hotels that are
                    // skipped later.
                    SupplierCount = SupplierCount + hotelNodeList.Count;
                    foreach (XmlNode hotelNode in hotelNodeList)
                    {
                        HotelStay hotelStay = new HotelStay();
                        hotelStay.SourceId = (byte)HotelSource.WebbedsSunHotels;
                        hotelStay.BasicPropertyInfo = new BasicPropertyInfoType();
                        // The supplier hotel id is set before GetCommonHotelInfo receives the
                        // stay.
                        hotelStay.BasicPropertyInfo.HotelCode = hotelNode.SelectSingleNode("hotel.id").InnerText;
                        #region Fetch Static Hotel Details And Amenities
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, "SunHotels", ref response, ref hotelStay);
                        // When GetCommonHotelInfo leaves the name empty, the temporary hotel list
                        // for this source is tried next.
                        if (string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.HotelName))
                        {
                            if (dsHotelInfo == null || dsHotelInfo.Tables.Count == 0 || dsHotelInfo.Tables[0].Rows.Count == 0)
                            {
                                HotelStaticData hsd = new HotelStaticData();
                                hsd.HotelSource = HotelSource.WebbedsSunHotels;
                                dsHotelInfo = hsd.GetTempHotelList();
                            }
                            try
                            {
                                if (dsHotelInfo != null && dsHotelInfo.Tables.Count > 0 && dsHotelInfo.Tables[0].Rows.Count > 0)
                                {
                                    // Matches HotelCode against the supplier hotel id and uses
                                    // only the first matching row.
                                    DataRow dr = dsHotelInfo.Tables[0].Select("HotelCode='" + hotelNode.SelectSingleNode("hotel.id").InnerText + "'").ToList().FirstOrDefault();
                                    if (dr != null)
                                    {
                                        hotelStay.BasicPropertyInfo.HotelName = Convert.ToString(dr["HotelName"]);
                                        if (dr["Address"] != DBNull.Value)
                                        {
                                            hotelStay.BasicPropertyInfo.Address = new AddressType();
                                            hotelStay.BasicPropertyInfo.Address.AddressLines = new string[1];
                                            hotelStay.BasicPropertyInfo.Address.AddressLines[0] = Convert.ToString(dr["Address"]);
                                        }
                                        if (dr["Description"] != DBNull.Value) hotelStay.BasicPropertyInfo.HotelDescription = Convert.ToString(dr["Description"]);
                                        if (dr["HotelPicture"] != DBNull.Value) hotelStay.BasicPropertyInfo.HotelPictures = Convert.ToString(dr["HotelPicture"]);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                            // Hotels resolved this way get a "0|" prefix. GetRoomRS later splits
                            // that off as the GTHotelId part of the hotel id.
                            hotelStay.BasicPropertyInfo.HotelCode = "0|" + hotelNode.SelectSingleNode("hotel.id").InnerText;
                            // Hotels that have no name from either source are skipped and never
                            // counted in ParseCount.
                            if (string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.HotelName))
                                continue;
                        }
                        if (string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.HotelName)) continue;
                        #endregion
                        #region Loading room rate details
                        // Reset for each hotel, so prices and bed types from one hotel never carry
                        // into the next.
                        roomAmount = 0; roomPrice = string.Empty; mealBasis = string.Empty; bedType = string.Empty;
                        // Stays at its default when no meal passes the filter; such a hotel is
                        // dropped anyway, because roomAmount stays 0.
                        DateTime refundDeadLine = default(DateTime);
                        foreach (XmlNode roomtypeNode in hotelNode.SelectNodes("roomtypes/roomtype"))
                        {
                            foreach (XmlNode roomNode in roomtypeNode.SelectNodes("rooms/room"))
                            {
                                foreach (XmlNode mealNode in roomNode.SelectNodes("meals/meal"))
                                {
                                    // Meal id goes through MealInfo to a name and then to a mapped
                                    // board basis. An id that MealInfo does not know gives an
                                    // empty name before mapping.
                                    mealBasis = MapHotelBoardBasis.GetMappedBoardBasis(MealInfo(mealNode.SelectSingleNode("id").InnerText.ToUpper()).ToUpper());
                                    // The filter is upper-cased and split on commas, so a mapped
                                    // board basis matches only in upper case. An empty MealType
                                    // admits every meal.
                                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(mealBasis))
                                    {
                                        // Builds the response-wide meal list used for filtering.
                                        // Each name is appended once, checked by substring;
                                        // response.Filter.Meals must already be non-null for
                                        // Contains.
                                        if (!response.Filter.Meals.Contains(mealBasis))
                                            response.Filter.Meals += (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + mealBasis;
                                        // Same list kept per hotel. Because Contains checks
                                        // substrings, a name contained in one already listed is
                                        // not added again.
                                        if (hotelStay.BasicPropertyInfo.Meals == null || !hotelStay.BasicPropertyInfo.Meals.Contains(mealBasis))
                                            hotelStay.BasicPropertyInfo.Meals += (!string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.Meals) ? "," : "") + mealBasis;
                                        roomPrice = mealNode.SelectSingleNode("prices/price").InnerText;
                                        // Zero means no price yet, so the first admitted meal
                                        // always sets it; later meals replace it only when
                                        // cheaper. Example: admitted prices 150, 120 and 130 leave
                                        // roomAmount at 120.
                                        if (roomAmount == decimal.Zero || roomAmount > Convert.ToDecimal(roomPrice))
                                        {
                                            // The first policy's deadline is a count of hours
                                            // before check-in; 72 places the refund deadline three
                                            // days before StayDateRange.Start. Without a deadline,
                                            // the current time is used.
                                            if (roomNode.SelectSingleNode("cancellation_policies/cancellation_policy/deadline") != null && roomNode.SelectSingleNode("cancellation_policies/cancellation_policy/deadline").InnerText != "")
                                                refundDeadLine = Convert.ToDateTime(_searchRequest.Request.StayDateRange.Start).AddHours(-int.Parse(roomNode.SelectNodes("cancellation_policies/cancellation_policy")[0].SelectSingleNode("deadline").InnerText)); //To get Cancellation Date
                                            else
                                                refundDeadLine = Convert.ToDateTime(DateTime.Now);
                                            // bedType is the board basis mapped a second time. It
                                            // is collected per hotel in the same way as Meals.
                                            bedType = MapHotelBoardBasis.GetMappedBoardBasis(mealBasis);
                                            if (hotelStay.BasicPropertyInfo.BedType == null || !hotelStay.BasicPropertyInfo.BedType.Contains(bedType))
                                                hotelStay.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.BedType) ? "," : "") + bedType;
                                            // Rounded to two places, so comparisons with later
                                            // meals use the rounded value; 99.999 becomes 100.00.
                                            roomAmount = Math.Round(Convert.ToDecimal(roomPrice), 2);
                                        }
                                    }
                                }
                            }
                        }
                        #endregion
                        // Only hotels with a price are kept.
                        if (roomAmount > 0)
                        {
                            // bedType holds the value set by the cheapest admitted meal; the
                            // Contains check keeps it from being appended twice.
                            if (hotelStay.BasicPropertyInfo.BedType == null || !hotelStay.BasicPropertyInfo.BedType.Contains(bedType)) hotelStay.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(hotelStay.BasicPropertyInfo.BedType) ? "," : "") + bedType;
                            // getCnxPolicy receives the cheapest admitted meal's refund deadline
                            // and the agent's PrePaymentDeadline.
                            hotelStay.BasicPropertyInfo.CnxPolicy = CancelPolicy.getCnxPolicy(refundDeadLine, _searchRequest.Agent.PrePaymentDeadline); //To get cancellationpolicy
                            ParseCount = ParseCount + 1;
                            hotelStay.TotalAmount = Math.Round(roomAmount, 2);
                            response.HotelStays.Add(hotelStay);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any error abandons the rest of this response. Stays already added before the
                // error remain in response.
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Builds the serialized HotelRoomRS for one hotel from a search response. hotelId is
        /// "static id|supplier id", and the supplier id selects the hotel node. Each room-and-meal
        /// pair of a known room type becomes one RoomsType. Returns an empty string when the hotel
        /// is absent, when no name can be found for it, or on any error.
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            string roomInfoRS = string.Empty;
            try
            {
                XmlDocument roomTypes = new XmlDocument();
                List<string> RoomBasis = new List<string>(); List<string> roomsName = new List<string>();
                List<RoomsType> lstAllRoomType = new List<RoomsType>();
                // Fetches the supplier's room type list on every call. The declaration and
                // namespaces are stripped and the xsi attributes renamed to namespace, so the XML
                // parses without the xsi prefix declared.
                string roomtypeList = GetRoomType().Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://search.fitruums.com/1/\"", "").Replace("xsi:nil", "namespace").Replace("xsi:type", "namespace");
                roomTypes.LoadXml(roomtypeList);
                // hotelId must contain a '|', because index 1 is read below.
                string[] hotelIDs = hotelId.Split('|');
                HotelRoomRS roomInfoRSList = new HotelRoomRS();
                XmlDocument hotelDetail = new XmlDocument();
                // Strips a declaration and a default namespace if present, so the plain XPath
                // paths below match.
                hotelDetail.LoadXml(pPriceRS.Replace("<?xml version='1.0' encoding='utf-8'?>", "").Replace("xmlns=\"http://parsec.es/hotelapi/OTA2014Compact\"", ""));
                roomInfoRSList.EchoToken = _searchRequest.EchoToken;
                roomInfoRSList.TransactionIdentifier = traceid;
                roomInfoRSList.TimeStamp = DateTime.Now;
                roomInfoRSList.SourceId = (byte)HotelSource.WebbedsSunHotels;
                BasicAmenity amenities = new BasicAmenity();
                string OtherAmenities = string.Empty;
                // A response without any hotel yields an empty result string.
                XmlNode varhotel = hotelDetail.SelectSingleNode("//searchresult/hotels/hotel");
                if (varhotel != null)
                {
                    XmlNodeList hotelDetailNode = hotelDetail.SelectNodes("//searchresult/hotels/hotel");
                    foreach (XmlNode hotelNode in hotelDetailNode)
                    {
                        // Compares each node with the supplier id part of hotelId.
                        if (hotelNode.SelectSingleNode("hotel.id").InnerText == hotelIDs[1])
                        {
                            roomInfoRSList.HotelCode = hotelNode.SelectSingleNode("hotel.id").InnerText;
                            HotelStaticData hsd = new HotelStaticData();
                            hsd.GTHotelId = hotelIDs[0];
                            // Replaces any cached dsHotelData on the shared search request with
                            // the detail of this one static hotel.
                            _searchRequest.dsHotelData = hsd.GetHotelDetailByGTHotelId();
                            // GetHotelData fills the hotel fields and the amenities that are later
                            // copied to every room option.
                            if (_searchRequest.dsHotelData != null) HotelProperty.GetHotelData(ref roomInfoRSList, _searchRequest.dsHotelData, ref amenities, ref OtherAmenities);
                            // Without a static name, the temporary supplier list is used, as in
                            // GetSearchRS.
                            if (string.IsNullOrEmpty(roomInfoRSList.HotelName))
                            {
                                DataSet dsHotelInfo = new DataSet();
                                if (dsHotelInfo != null && dsHotelInfo.Tables.Count == 0 || dsHotelInfo.Tables[0].Rows.Count == 0)
                                {
                                    hsd = new HotelStaticData();
                                    hsd.HotelSource = HotelSource.WebbedsSunHotels;
                                    dsHotelInfo = hsd.GetTempHotelList();
                                }
                                try
                                {
                                    // Looks up the row by supplier hotel id. Errors are logged,
                                    // and the hotel is then skipped if it is still unnamed.
                                    DataRow dr = dsHotelInfo.Tables[0].Select("HotelCode='" + hotelIDs[1] + "'").ToList().FirstOrDefault();
                                    if (dr != null)
                                    {
                                        roomInfoRSList.HotelName = Convert.ToString(dr["HotelName"]);
                                        if (dr["Address"] != DBNull.Value) roomInfoRSList.Address = Convert.ToString(dr["Address"]);
                                        if (dr["Description"] != DBNull.Value) roomInfoRSList.HotelDescription = Convert.ToString(dr["Description"]);
                                        if (dr["CheckInTime"] != DBNull.Value) roomInfoRSList.CheckInTime = Convert.ToString(dr["CheckInTime"]);
                                        if (dr["CheckOutTime"] != DBNull.Value) roomInfoRSList.CheckOutTime = Convert.ToString(dr["CheckOutTime"]);
                                        if (dr["HotelPicture"] != DBNull.Value)
                                        {
                                            roomInfoRSList.Images = new Image[1];
                                            roomInfoRSList.Images[0] = new Image();
                                            roomInfoRSList.Images[0].Url = Convert.ToString(dr["HotelPicture"]);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Audit.Add(_searchRequest.TraceId, "GetSearchRS", ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                                }
                                // continue moves on to the next hotel node. This hotel adds
                                // nothing, and the result stays empty unless another node matches.
                                if (string.IsNullOrEmpty(roomInfoRSList.HotelName))
                                    continue;
                            }
                            foreach (XmlNode room in hotelNode.SelectNodes("roomtypes/roomtype"))
                            {
                                // Finds the room type by roomtype.ID in the supplier list. Unknown
                                // room types are skipped together with all their rooms.
                                XmlNode roomtype = roomTypes.SelectNodes("//roomTypes/roomType").Cast<XmlNode>().Where(n => n.SelectSingleNode("id").InnerText == room.SelectSingleNode("roomtype.ID").InnerText).FirstOrDefault();
                                if (roomtype != null)
                                {
                                    foreach (XmlNode roomNode in room.SelectNodes("rooms/room"))
                                    {
                                        foreach (XmlNode meal in roomNode.SelectNodes("meals/meal"))
                                        {
                                            // One RoomsType is built per room-and-meal pair, so a
                                            // room offered with two meals appears twice.
                                            RoomsType roomInfoType = new RoomsType();
                                            RoomBasis = new List<string>(); roomsName = new List<string>();
                                            roomInfoType.Status = "CheckRates"; roomInfoType.CheckCNX = true; roomInfoType.CheckRatesMandatory = false;
                                            // The meal price is used as the total of the option as
                                            // given; it is not multiplied by the room count.
                                            roomInfoType.TotalPrice = Convert.ToDecimal(meal.SelectSingleNode("prices/price").InnerText);
                                            // The same room name and meal name are repeated once
                                            // per requested room, so GetHotelRoomInfo receives one
                                            // entry per room.
                                            for (int i = 0; i < _searchRequest.Request.Rooms.Length; i++)
                                            {
                                                roomsName.Add(roomtype.SelectSingleNode("name").InnerText);
                                                RoomBasis.Add(MealInfo(meal.SelectSingleNode("id").InnerText));
                                            }
                                            XmlNode notesNode = roomNode.SelectSingleNode("notes");
                                            if (notesNode != null && notesNode.InnerText != "")
                                                roomInfoType.AdditionalDetails = notesNode.InnerText;
                                            roomInfoType.RoomType = HotelRoomsInfo.GetHotelRoomInfo(roomsName);
                                            // Every entry in RoomBasis comes from this same meal,
                                            // so FilterMealType gets this meal's mapped board
                                            // basis in upper case.
                                            if (RoomBasis.All(x => x.Contains(MealInfo(meal.SelectSingleNode("id").InnerText))))
                                                roomInfoType.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(MealInfo(meal.SelectSingleNode("id").InnerText)).ToUpper();
                                            roomInfoType.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(RoomBasis);
                                            // RoomTypeCode packs room id, meal id, price, source
                                            // id and the encoded GetInfo text, separated by '|'.
                                            // CheckRatesRQ reads parts 0 to 2, GetBookingRQ reads
                                            // parts 0 and 1, and CheckRatesRS decodes the last
                                            // part. Example: room 10, meal 3 and price 250.00 give
                                            // "10|3|250.00|source id|encoded text".
                                            roomInfoType.RoomTypeCode = roomNode.SelectSingleNode("id").InnerText + "|" + meal.SelectSingleNode("id").InnerText + "|" + meal.SelectSingleNode("prices/price").InnerText + "|" + roomInfoRSList.SourceId + "|" + GetInfo(meal.SelectSingleNode("prices/price").InnerText, meal.SelectSingleNode("prices/price/@currency").InnerText, roomNode.SelectNodes("cancellation_policies/cancellation_policy"));
                                            CancelPenaltiesType cancelPenaltiesType = new CancelPenaltiesType();
                                            List<CancelPenaltyType> lstCancelPenalty = new List<CancelPenaltyType>();
                                            XmlNodeList cancellationPolicyNode = roomNode.SelectNodes("cancellation_policies/cancellation_policy");
                                            // Each policy becomes one penalty, given as a percent
                                            // of the full stay.
                                            if (cancellationPolicyNode != null && cancellationPolicyNode.Count > 0)
                                            {
                                                int index = 0;
                                                foreach (XmlNode cancelPolicyNode in cancellationPolicyNode)
                                                {
                                                    // A policy whose deadline element is present but
                                                    // empty is skipped and adds no penalty.
                                                    if (cancelPolicyNode.SelectSingleNode("deadline") != null && cancelPolicyNode.SelectSingleNode("deadline").InnerText == "")
                                                        continue;
                                                    CancelPenaltyType cancelPenaType = new CancelPenaltyType();
                                                    cancelPenaType.AmountPercent = new AmountPercentType();
                                                    cancelPenaType.AmountPercent.BasisType = AmountPercentTypeBasisType.FullStay;
                                                    // percentage must be an integer string, otherwise
                                                    // Convert throws and the whole result is abandoned.
                                                    cancelPenaType.AmountPercent.Percent = Convert.ToInt32(cancelPolicyNode["percentage"].InnerText);
                                                    DateTime fromDate = _searchRequest.Request.StayDateRange.Start;
                                                    DateTime toDate = _searchRequest.Request.StayDateRange.Start;
                                                    // Deadlines are hours before check-in; 48 gives
                                                    // check-in minus two days.
                                                    DateTime cancellationDate = toDate.AddHours(-Convert.ToInt32(cancelPolicyNode["deadline"].InnerText));
                                                    // For every policy except the last, the window ends
                                                    // at the next policy's deadline and fromDate is one
                                                    // day before that. Example with deadlines 72 then
                                                    // 24: the first policy gets fromDate = start − 48h,
                                                    // and the last keeps fromDate = start.
                                                    if (cancellationPolicyNode.Count > 0 && index != cancellationPolicyNode.Count - 1)
                                                    {
                                                        toDate = _searchRequest.Request.StayDateRange.Start;
                                                        toDate = Convert.ToDateTime(toDate.AddHours(-Convert.ToInt32(cancellationPolicyNode[index + 1]["deadline"].InnerText)));
                                                        fromDate = toDate.AddDays(-1);
                                                    }
                                                    // A deadline of 0 makes cancellationDate equal
                                                    // check-in, and DateTime.Now is then passed instead
                                                    // of the computed date.
                                                    CancelPolicy.getCancelPolicyDeadLine(ref cancelPenaType, _searchRequest.Agent, ((cancellationDate != _searchRequest.Request.StayDateRange.Start) ? _searchRequest.Request.StayDateRange.Start.AddHours(-Convert.ToInt32(cancelPolicyNode["deadline"].InnerText)) : DateTime.Now), fromDate, traceid, "WebbedsSunHotels", ref lstCancelPenalty);
                                                    index++;
                                                }
                                            }
                                            // When no penalty was produced, a default policy
                                            // anchored to the check-out date is used.
                                            if (lstCancelPenalty != null && lstCancelPenalty.Count > 0) cancelPenaltiesType.CancelPenalties = lstCancelPenalty.ToArray();
                                            else CancelPolicy.getDefaultCancelPolicy(ref cancelPenaltiesType, _searchRequest.Request.StayDateRange.End);
                                            roomInfoType.CancelPolicies = cancelPenaltiesType;
                                            // getCnxPolicy summarises the penalties just built.
                                            roomInfoType.CnxPolicy = CancelPolicy.getCnxPolicy(roomInfoType.CancelPolicies.CancelPenalties);
                                            // Hotel-level amenities are shared by every option.
                                            roomInfoType.RoomAmenities = amenities;
                                            roomInfoType.OtherFacilities = OtherAmenities;
                                            lstAllRoomType.Add(roomInfoType);
                                        }
                                    }
                                }
                            }
                            // Options from all matching hotel nodes build up in one list, and the
                            // serialisation made at the last match is returned.
                            roomInfoRSList.RoomTypes = lstAllRoomType.ToArray();
                            roomInfoRS = Common.Serialize<HotelRoomRS>(roomInfoRSList);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.RoomInfo.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
            return roomInfoRS;
        }

        #region GetBooking
        /// <summary>
        /// Sends a PreBook request for the room chosen from Price's list and returns the serialized
        /// CheckRatesRS. It returns an empty string when credentials are missing or the call fails.
        /// The raw prebooking response is saved under CheckRates_RS_ plus the trace id, where
        /// GetBookingRQ reads its PreBookCode, so Book must follow with the same trace id.
        /// </summary>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            string bookingRS = string.Empty, prebookingRS = string.Empty;
            // Set before credentials are checked, so even a credential failure is logged under
            // this trace id.
            traceid = CheckRatesRequest.TraceId;
            try
            {
                if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
                {
                    string preBookingRQ = string.Empty;
                    try
                    {
                        // After a build error, preBookingRQ stays empty and is still passed to
                        // GetSupplierRS below.
                        preBookingRQ = CheckRatesRQ(CheckRatesRequest);
                        Audit.SaveXml("WebbedsSunHotels/Booking/CheckRates_RQ_" + traceid, HidePassword(preBookingRQ), "");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.CheckRates.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                    }
                    // Prebooking, booking and cancelling use the booking endpoint from
                    // configuration, with a built-in default, rather than the search URL.
                    string actionUrl = ConfigurationManager.AppSettings["WebbedsSunHotelsBookUrl"] ?? "http://book.fitruums.com/1/PostGet/Booking.asmx/";
                    if (GetSupplierRS(preBookingRQ, actionUrl, ref prebookingRS))
                    {
                        try
                        {
                            // GetBookingRQ reads this key for the pre-book code.
                            Audit.SaveXml("WebbedsSunHotels/Booking/CheckRates_RS_" + traceid, prebookingRS, "");
                            bookingRS = CheckRatesRS(prebookingRS, CheckRatesRequest);
                            Audit.Add(traceid, EventType.CheckRates.ToString(), "successfully done supplier prebooking", string.Empty, "WebbedsSunHotels", true, HidePassword(preBookingRQ), prebookingRS, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.CheckRates.ToString(), "exception while parsing prebooking response: Exception - " + ex.Message, ex.ToString(), "WebbedsSunHotels", false, HidePassword(preBookingRQ), "", 0, 0);
                        }
                    }
                    else
                    {
                        Audit.SaveXml("WebbedsSunHotels/Booking/CheckRates_RS_" + traceid, prebookingRS, "");
                        Audit.Add(traceid, EventType.CheckRates.ToString(), "exception while supplier booking interation", string.Empty, "WebbedsSunHotels", false, HidePassword(preBookingRQ), prebookingRS, 0, 0);
                    }
                }
                else
                    Audit.Add(traceid, EventType.CheckRates.ToString(), "Credentials Not Found", "", "WebbedsSunHotels", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                // Even after an unexpected error, the received text is parsed so that a result
                // string is returned. An empty text yields the LoadXml error message.
                bookingRS = CheckRatesRS(prebookingRS, CheckRatesRequest);
                Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
            return bookingRS;
        }

        /// <summary>
        /// Builds the relative PreBook query string from the chosen RoomTypeCode and the room
        /// occupancy.
        /// </summary>
        private string CheckRatesRQ(CheckRatesRQ CheckRequest)
        {
            string preBookRQ = string.Empty;
            int AdultCount = 0;
            int ChildCount = 0;
            string childage = string.Empty;
            // Adults and children are summed over all rooms. Example: room one with 2 adults and a
            // child aged 5, and room two with 1 adult and 2 children without details, give
            // adults=3, children=3, childrenAges=5,3,3.
            for (int i = 0; i < CheckRequest.Rooms.Length; i++)
            {
                AdultCount = AdultCount + CheckRequest.Rooms[i].TotalAdult;
                if (CheckRequest.Rooms[i].TotalChild > 0)
                {
                    ChildCount = ChildCount + CheckRequest.Rooms[i].TotalChild;
                    if (CheckRequest.Rooms[i].Childs != null && CheckRequest.Rooms[i].Childs.Length > 0)
                    {
                        for (int k = 0; k <= CheckRequest.Rooms[i].Childs.Length - 1; k++)
                        {
                            childage = childage + (string.IsNullOrEmpty(childage) ? "" : ",") + CheckRequest.Rooms[i].Childs[k].Age;
                        }
                    }
                    else
                    {
                        // Without child details, age "3" is sent once per counted child, so the
                        // ages list length matches the children count.
                        for (int k = 0; k <= (CheckRequest.Rooms[i].TotalChild) - 1; k++)
                        {
                            childage = childage + (string.IsNullOrEmpty(childage) ? "" : ",") + "3";
                        }
                    }
                }
            }

            preBookRQ += "PreBook?userName=" + _userName +
                                    "&password=" + _password +
                                    "&currency=" + CheckRequest.GeneralInfo.RequestedCurrency +
                                    "&language=en&";
            preBookRQ += "checkInDate=" + CheckRequest.StayDateRange.Start.ToString("yyyy-MM-dd") + "&checkOutDate=" + CheckRequest.StayDateRange.End.ToString("yyyy-MM-dd") + "&";
            // RoomTypeCode parts come from GetRoomRS: part 0 is the room id, part 1 the meal id
            // and part 2 the searched price.
            preBookRQ += "roomId=" + CheckRequest.Accommodation.RoomTypeCode.Split('|')[0] + "&";
            preBookRQ += "rooms=" + CheckRequest.Rooms.Count() + "&";
            // When ChildCount is 0, childrenAges is sent empty.
            preBookRQ += "adults=" + AdultCount +
                        "&children=" + (ChildCount == 0 ? ChildCount + "&childrenAges=" : (ChildCount + "&childrenAges=" + childage)) +
                        "&infant=0&";
            // searchPrice carries the price seen at search time, taken from part 2 of
            // RoomTypeCode.
            preBookRQ += "mealId=" + CheckRequest.Accommodation.RoomTypeCode.Split('|')[1] + "&CustomerCountry=" + CheckRequest.GeneralInfo.ClientNationality + "&b2c=0&searchPrice=" + CheckRequest.Accommodation.RoomTypeCode.Split('|')[2];

            return preBookRQ;
        }

        /// <summary>
        /// Parses the prebooking response into a serialized CheckRatesRS. Status becomes "Success"
        /// only when a pre-book code was returned and everything after it parsed; otherwise it
        /// stays "Fail" or holds an exception message. It also updates the room list saved by Price
        /// with the confirmed penalties and price.
        /// </summary>
        private string CheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            string BookinginfoRS = string.Empty;

            try
            {
                XmlDocument docXML = new XmlDocument();
                // Loaded only to check that the text is XML. A non-XML body throws, and the outer
                // catch returns the message as the result.
                docXML.LoadXml(PreBookingRS);
                CheckRatesRS checkRatesRS = new CheckRatesRS();
                checkRatesRS.TraceId = traceid;
                checkRatesRS.Status = "Fail";
                SerializeDeserialize<PreBookResult> serliazeDeserialize = new SerializeDeserialize<PreBookResult>();
                // Declaration, namespaces and nil markers are removed before deserialising into
                // PreBookResult. The declaration is removed only when CRLF follows it.
                PreBookResult prebookresult = serliazeDeserialize.DeserializeData(PreBookingRS.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n", "").Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://book.fitruums.com/1/\"", "").Replace(" xsi:nil=\"true\"", ""));
                // Without a pre-book code, the result is serialized with Status still "Fail".
                if (prebookresult.PreBookCode != null)
                {
                    try
                    {
                        decimal totalAmount = default(decimal);
                        // totalAmount stays 0 when the response has no price.
                        if (prebookresult.Price != null) totalAmount = Convert.ToDecimal(prebookresult.Price.Text);
                        if (prebookresult.Notes != null && prebookresult.Notes.Note.Text != null)
                        {
                            // Each note is appended with a trailing <br/>.
                            foreach (string notes in prebookresult.Notes.Note.Text)
                            {
                                checkRatesRS.ImportantInfo += notes + "<br/>";
                            }
                        }
                        string supplierdeadline = string.Empty;
                        CancelPenaltiesType cancelPenaltiesType = new CancelPenaltiesType();
                        List<CancelPenaltyType> lstCancelPenalty = new List<CancelPenaltyType>();
                        List<CancellationPolicy> cnlPolicies = new List<CancellationPolicy>();
                        // CancellationPolicies must be non-null here. If it is null this line
                        // throws, and Status is set to the exception message.
                        cnlPolicies = prebookresult.CancellationPolicies.CancellationPolicy;
                        if (cnlPolicies != null && cnlPolicies.Count > 0)
                        {
                            int index = 0;
                            foreach (CancellationPolicy cancelPolicyNode in cnlPolicies)
                            {
                                // Each distinct policy text is appended once to ImportantInfo; a
                                // text already contained in it is not repeated.
                                if (cancelPolicyNode.Text != null && cancelPolicyNode.Text != null)
                                {
                                    if (checkRatesRS.ImportantInfo == null)
                                        checkRatesRS.ImportantInfo += cancelPolicyNode.Text;
                                    else if (!checkRatesRS.ImportantInfo.Contains(cancelPolicyNode.Text))
                                        checkRatesRS.ImportantInfo += (checkRatesRS.ImportantInfo == null ? string.Empty : "<br/>") + cancelPolicyNode.Text;
                                }
                                // A policy without a deadline adds its text only, not a penalty.
                                if (string.IsNullOrEmpty(cancelPolicyNode.Deadline.ToString()))
                                    continue;
                                CancelPenaltyType cancelPenaType = new CancelPenaltyType();
                                cancelPenaType.AmountPercent = new AmountPercentType();
                                cancelPenaType.AmountPercent.BasisType = AmountPercentTypeBasisType.FullStay;
                                cancelPenaType.AmountPercent.Percent = Convert.ToInt32(cancelPolicyNode.Percentage);
                                // supplierdeadline records the first policy deadline that has a
                                // value, as check-in minus its hours in the default date format.
                                if (string.IsNullOrEmpty(supplierdeadline))
                                    supplierdeadline = CheckRatesRequest.StayDateRange.Start.AddHours(-Convert.ToInt32(cancelPolicyNode.Deadline)).ToString();
                                DateTime fromDate = CheckRatesRequest.StayDateRange.Start;
                                // Same windows as in GetRoomRS. A non-last policy's fromDate is
                                // one day before the next policy's deadline.
                                DateTime toDate = CheckRatesRequest.StayDateRange.Start.AddHours(-Convert.ToInt32(cancelPolicyNode.Deadline));
                                DateTime cancellationDate = Convert.ToDateTime(toDate.ToString());
                                if (cnlPolicies.Count > 0 && index != cnlPolicies.Count - 1)
                                {
                                    toDate = CheckRatesRequest.StayDateRange.Start;
                                    toDate = Convert.ToDateTime(toDate.AddHours(-Convert.ToInt32(cnlPolicies[index + 1].Deadline)));
                                    fromDate = toDate.AddDays(-1);
                                }
                                // A zero-hour deadline equals check-in, so DateTime.Now is passed
                                // in its place.
                                CancelPolicy.getCancelPolicyDeadLine(ref cancelPenaType, CheckRatesRequest.Agent, ((cancellationDate != CheckRatesRequest.StayDateRange.Start) ? CheckRatesRequest.StayDateRange.Start.AddHours(-Convert.ToInt32(cancelPolicyNode.Deadline)) : DateTime.Now), fromDate, traceid, "WebbedsSunHotels", ref lstCancelPenalty);
                                index++;
                            }
                        }
                        if (lstCancelPenalty != null && lstCancelPenalty.Count > 0) cancelPenaltiesType.CancelPenalties = lstCancelPenalty.ToArray();
                        else CancelPolicy.getDefaultCancelPolicy(ref cancelPenaltiesType, CheckRatesRequest.StayDateRange.End);
                        try
                        {
                            // Reads the room list Price saved. A failure in this block is logged
                            // but does not change Status.
                            string prebookData = Audit.FetchHotelXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.WebbedsSunHotels, "");
                            HotelRoomRS _hotelRoomRS = Common.Deserialize<HotelRoomRS>(prebookData);
                            for (int i = 0; i <= _hotelRoomRS.RoomTypes.Count() - 1; i++)
                            {
                                // Only the room whose code equals the requested RoomTypeCode
                                // exactly is updated.
                                if (CheckRatesRequest.Accommodation.RoomTypeCode == _hotelRoomRS.RoomTypes[i].RoomTypeCode)
                                {
                                    _hotelRoomRS.RoomTypes[i].CancelPolicies = cancelPenaltiesType;
                                    // The last RoomTypeCode part decodes to "total|currency|date".
                                    // When that total differs from the prebooking price,
                                    // TotalPrice takes the prebooking price rounded to two places;
                                    // searched 250.00 and prebook 262.40 give 262.40.
                                    if (totalAmount != Convert.ToDecimal(EncryptDecryptData.Decode(CheckRatesRequest.Accommodation.RoomTypeCode.Split('|')[CheckRatesRequest.Accommodation.RoomTypeCode.Split('|').Length - 1]).Split('|')[0]))
                                    {
                                        _hotelRoomRS.RoomTypes[i].TotalPrice = Math.Round(totalAmount, 2);
                                    }
                                    break;
                                }
                            }
                            // For the requested room, the last code part is decoded and any text
                            // "supplierdeadline" in it is replaced with the first policy deadline,
                            // or today's date when none was found. The part is then encoded again;
                            // other rooms keep their codes.
                            _hotelRoomRS.RoomTypes = _hotelRoomRS.RoomTypes.Select(c => { c.RoomTypeCode = CheckRatesRequest.Accommodation.RoomTypeCode == c.RoomTypeCode ? c.RoomTypeCode.Replace(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1], EncryptDecryptData.Encode(EncryptDecryptData.Decode(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1]).Replace("supplierdeadline", string.IsNullOrEmpty(supplierdeadline) ? DateTime.Now.ToString("yyyy-MM-dd") : supplierdeadline))) : c.RoomTypeCode; return c; }).ToArray();
                            // Saved back under the same key, so later reads of the room list see
                            // the updated policies and price. The utf-16 declaration is removed
                            // from the serialized text.
                            Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.WebbedsSunHotels, Common.Serialize<HotelRoomRS>(_hotelRoomRS).Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", ""), "");
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                        }
                        checkRatesRS.CancelPolicies = cancelPenaltiesType;
                        // The prebooking price rounded to two places, or zero when the response
                        // had none.
                        checkRatesRS.TotalAmount = Math.Round(totalAmount, 2).ToString();
                        checkRatesRS.Status = "Success";
                    }
                    catch (Exception ex)
                    {
                        checkRatesRS.Status = ex.Message;
                        Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                    }
                }
                BookinginfoRS = Common.Serialize<CheckRatesRS>(checkRatesRS);
            }
            catch (Exception ex)
            {
                BookinginfoRS = ex.Message;
                Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
            }
            return BookinginfoRS;
        }

        /// <summary>
        /// Sends the Book request and returns the serialized HotelBookRS. It returns a serialized
        /// error when the request could not be built, live booking is off, or the supplier call
        /// failed. Nothing is sent unless the IsBookingLive app setting is exactly "1".
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {
            string BookingRS = string.Empty;
            bool Status = false;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string bookRQ = string.Empty;
                string bookRS = string.Empty;
                traceid = BookRequest.TraceId;
                try
                {
                    // Needs the prebooking response that CheckRates saved under the same trace id.
                    // Without it, building throws and bookRQ stays empty.
                    bookRQ = GetBookingRQ(BookRequest);
                    Audit.SaveXml("WebbedsSunHotels/Booking/RQ_" + traceid, HidePassword(bookRQ), "");
                }
                catch (Exception ex)
                {
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "WebbedsSunHotels Book:- error while generating book request: Exception- " + ex.Message, "", "", false);
                }
                string actionUrl = ConfigurationManager.AppSettings["WebbedsSunHotelsBookUrl"] ?? "http://book.fitruums.com/1/PostGet/Booking.asmx/";
                // The empty-request and live-switch tests short-circuit, so the supplier is called
                // only when both pass.
                if (bookRQ != string.Empty && Convert.ToString(ConfigurationManager.AppSettings["IsBookingLive"]) == "1" && GetSupplierRS(bookRQ, actionUrl, ref bookRS))
                {
                    try
                    {
                        // Status becomes true only when GetBookingRS has read a booking node
                        // completely.
                        BookingRS = GetBookingRS(bookRS, BookRequest, ref Status);
                        // The booking record receives the masked request, the raw response, the
                        // serialized incoming request and the parsed result.
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "WebbedsSunHotels", BookRequest.Agent.UserName, Status.ToString(), HidePassword(bookRQ), bookRS, Common.Serialize(BookRequest), BookingRS, "WebbedsSunHotels");
                    }
                    catch (Exception ex)
                    {
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "exception while parsing booking response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + HidePassword(bookRQ), "WebbedsSunHotels", false);
                    }
                }
                else
                {
                    // bookRS is empty when no call was made, so the serialized error then carries
                    // no supplier text.
                    BookingRS = Audit.SerializeError(bookRS, traceid);
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "exception while supplier booking interation", "Request:-" + HidePassword(bookRQ) + " Response:-" + bookRS, "WebbedsSunHotels", false);
                }
                // The raw response is saved whenever credentials were found, even when it is
                // empty.
                Audit.SaveXml("WebbedsSunHotels/Booking/RS_" + traceid, bookRS, "");
            }
            else
                Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "Credentials Not Found", "", "WebbedsSunHotels", false);
            return BookingRS;
        }

        /// <summary>
        /// To get Book Request of Sun Hotels service
        /// </summary>
        /// <param name="BookRequest"></param>
        /// <returns></returns>
        private string GetBookingRQ(HotelBookRQ BookRequest)
        {
            // Builds the relative Book query string. The pre-book code comes from the CheckRates
            // response saved under the current trace id.
            int AdultCount = 0; int ChildCount = 0;
            XmlDocument doc = new XmlDocument();
            // Loaded first, so a missing prebooking response stops the build before anything else
            // is done.
            doc.LoadXml(Audit.FetchHotelXml("WebbedsSunHotels/Booking/CheckRates_RS_" + traceid, ""));
            // The counts come from TotalAdult and TotalChild, while the named guest fields below
            // come from the Adults and Childs arrays. The padding loops assume the two agree.
            for (int i = 0; i < BookRequest.Rooms.Length; i++)
            {
                AdultCount = AdultCount + BookRequest.Rooms[i].TotalAdult;
                if (BookRequest.Rooms[i].TotalChild > 0)
                {
                    ChildCount = ChildCount + BookRequest.Rooms[i].TotalChild;
                }
            }
            string bookRQ = string.Empty;
            // Email and remarks go through EncodeQueryValue; ids, dates and counts are inserted as
            // they are.
            bookRQ += "Book?userName=" + _userName +
                                    "&password=" + _password +
                                    "&currency=" + BookRequest.GeneralInfo.RequestedCurrency +
                                    "&language=en&email=" + EncodeQueryValue(BookRequest.EmailId) + "&";
            bookRQ += "checkInDate=" + BookRequest.StayDateRange.Start.ToString("yyyy-MM-dd") + "&checkOutDate=" + BookRequest.StayDateRange.End.ToString("yyyy-MM-dd") + "&";
            bookRQ += "roomId=" + BookRequest.Accommodation.RoomTypeCode.Split('|')[0] + "&rooms=" + BookRequest.Rooms.Length + "&";
            // yourRef carries FileBookingId. Children's ages are sent per child below rather than
            // as a list.
            bookRQ += "adults=" + AdultCount + "&children=" + (ChildCount) + "&infant=0&yourRef=" + BookRequest.FileBookingId + "&specialrequest=" + EncodeQueryValue(BookRequest.Remarks) + "&";
            bookRQ += "mealId=" + BookRequest.Accommodation.RoomTypeCode.Split('|')[1];
            /*Adults*/
            int adultGuestNo = 1; int childGuestNo = 1;
            // Guests are numbered across all rooms, not per room. Example: room one with 2 adults
            // and room two with 1 adult give adultGuest1 to adultGuest3.
            for (int i = 0; i < BookRequest.Rooms.Length; i++)
            {
                // Adults must be non-null. Names are upper-cased before being encoded.
                for (int j = 0; j < BookRequest.Rooms[i].Adults.Length; j++)
                {
                    bookRQ = bookRQ + "&adultGuest" + adultGuestNo + "FirstName=" + EncodeQueryValue(BookRequest.Rooms[i].Adults[j].FirstName.ToUpper()) +
                                "&adultGuest" + adultGuestNo + "LastName=" + EncodeQueryValue(BookRequest.Rooms[i].Adults[j].LastName.ToUpper());
                    adultGuestNo++;
                }
                // Childs may be null, in which case the room adds no child fields.
                if (BookRequest.Rooms[i].Childs != null)
                {
                    for (int j = 0; j < BookRequest.Rooms[i].Childs.Length; j++)
                    {
                        bookRQ = bookRQ + "&childrenGuest" + childGuestNo + "FirstName=" + EncodeQueryValue(BookRequest.Rooms[i].Childs[j].FirstName.ToUpper()) +
                                   "&childrenGuest" + childGuestNo + "LastName=" + EncodeQueryValue(BookRequest.Rooms[i].Childs[j].LastName.ToUpper()) +
                                   "&childrenGuestAge" + childGuestNo + "=" + BookRequest.Rooms[i].Childs[j].Age;
                        childGuestNo++;
                    }
                }
            }
            // Unused slots up to 9 are sent with empty values. Example: 3 adults add empty
            // adultGuest4 to adultGuest9, while 9 or more add no padding.
            for (int i = 1; i <= 9; i++)
            {
                if (i > AdultCount)
                    bookRQ = bookRQ + "&adultGuest" + i + "FirstName=&adultGuest" + i + "LastName=";
            }
            // The same padding is applied to child slots, including an empty age field for each.
            for (int i = 1; i <= 9; i++)
            {
                if (i > ChildCount)
                    bookRQ = bookRQ + "&childrenGuest" + i + "FirstName=&childrenGuest" + i + "LastName=&childrenGuestAge" + i + "=";
            }
            // Payment method 1 is sent with all card fields empty.
            bookRQ += "&paymentMethodId=1&creditCardType=&creditCardNumber=&creditCardHolder=&creditCardCVV2=&creditCardExpYear=&creditCardExpMonth=";
            bookRQ = bookRQ + "&customerEmail=" + EncodeQueryValue(BookRequest.EmailId) + "&invoiceRef=&commissionAmountInHotelCurrency=";

            // Nationality is lower-cased only in this request. preBookResult/PreBookCode must
            // exist at the root of the saved response; otherwise InnerText on null throws and Book
            // logs a build error.
            bookRQ += "&CustomerCountry=" + BookRequest.GeneralInfo.ClientNationality.ToLower() + "&b2c=0&preBookCode=" + doc.SelectSingleNode("preBookResult/PreBookCode").InnerText;


            return bookRQ;
        }
        /// <summary>
        /// To parse the Booking Response of Sun Hotels service
        /// </summary>
        /// <param name="BookingRS"></param>
        /// <param name="BookingRQ"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            // Parses the Book response. status and Status are set to success only after the
            // booking node and its policies were read without error.
            string bookingresponse = string.Empty;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // An empty response leaves xmlDoc without a root, so the booking node is not found
                // and the result stays "Fail".
                if (!string.IsNullOrEmpty(BookingRS)) xmlDoc.LoadXml(BookingRS.Replace("<?xml version='1.0' encoding='utf-8'?>", "").Replace("xmlns=\"http://parsec.es/hotelapi/OTA2014Compact\"", ""));
                HotelBookRS bookingResponse = new HotelBookRS();
                XmlNode status_node = xmlDoc.SelectSingleNode("bookResult/booking");
                bookingResponse.Status = "Fail";
                // FileBookingId is echoed from the request whatever the outcome.
                bookingResponse.FileBookingId = BookingRQ.FileBookingId;
                if (status_node != null)
                {
                    try
                    {
                        // SupplierRef is the value CancelBookingRQRS later sends as bookingID.
                        if (status_node.SelectSingleNode("bookingnumber") != null) bookingResponse.SupplierRef = status_node.SelectSingleNode("bookingnumber").InnerText;

                        // Hotel notes, then room notes, are appended in that order, each ending
                        // with <br/>.
                        foreach (XmlNode hotelNoteNode in status_node.SelectNodes("hotelNotes/hotelNote"))
                        {
                            bookingResponse.ImportantInfo = bookingResponse.ImportantInfo + hotelNoteNode.SelectSingleNode("text").InnerText + "<br/>";
                        }
                        foreach (XmlNode roomNoteNode in status_node.SelectNodes("roomNotes/roomNote"))
                        {
                            bookingResponse.ImportantInfo = bookingResponse.ImportantInfo + roomNoteNode.SelectSingleNode("text").InnerText + "<br/>";
                        }
                        bookingResponse.HotelAddress = new AddressType();
                        if (status_node.SelectSingleNode("hotel.address") != null)
                        {
                            bookingResponse.HotelAddress.AddressLines = new string[1];
                            bookingResponse.HotelAddress.AddressLines[0] = status_node.SelectSingleNode("hotel.address").InnerText;
                        }
                        if (status_node.SelectSingleNode("hotel.phone") != null) bookingResponse.PhoneNo = status_node.SelectSingleNode("hotel.phone").InnerText;
                        CancelPenaltiesType cancelPenaltiesType = new CancelPenaltiesType();
                        List<CancelPenaltyType> lstCancelPenalty = new List<CancelPenaltyType>();
                        XmlNodeList cancellationPolicyNode = status_node.SelectNodes("cancellationpolicies/cancellationpolicy");
                        if (cancellationPolicyNode != null && cancellationPolicyNode.Count > 0)
                        {
                            int index = 0;
                            foreach (XmlNode cancelPolicyNode in cancellationPolicyNode)
                            {
                                // Each policy text is added once, but here without a <br/>
                                // separator.
                                if (cancelPolicyNode.SelectSingleNode("text") != null && cancelPolicyNode.SelectSingleNode("text").InnerText != null)
                                {
                                    if (bookingResponse.ImportantInfo == null)
                                        bookingResponse.ImportantInfo += cancelPolicyNode.SelectSingleNode("text").InnerText;
                                    else if (!bookingResponse.ImportantInfo.Contains(cancelPolicyNode.SelectSingleNode("text").InnerText))
                                        bookingResponse.ImportantInfo += cancelPolicyNode.SelectSingleNode("text").InnerText;
                                }
                                // A policy with an empty deadline adds no penalty.
                                if (cancelPolicyNode.SelectSingleNode("deadline") != null && cancelPolicyNode.SelectSingleNode("deadline").InnerText == "")
                                    continue;
                                CancelPenaltyType cancelPenaType = new CancelPenaltyType();
                                cancelPenaType.AmountPercent = new AmountPercentType();
                                cancelPenaType.AmountPercent.BasisType = AmountPercentTypeBasisType.FullStay;
                                cancelPenaType.AmountPercent.Percent = Convert.ToInt32(cancelPolicyNode["percentage"].InnerText);

                                DateTime fromDate = BookingRQ.StayDateRange.Start;
                                DateTime toDate = BookingRQ.StayDateRange.Start;
                                DateTime cancellationDate = toDate.AddHours(-Convert.ToInt32(cancelPolicyNode["deadline"].InnerText));
                                // Same penalty windows as in GetRoomRS. A non-last policy's
                                // fromDate is one day before the next policy's deadline.
                                if (cancellationPolicyNode.Count > 0 && index != cancellationPolicyNode.Count - 1)
                                {
                                    toDate = BookingRQ.StayDateRange.Start;
                                    toDate = Convert.ToDateTime(toDate.AddHours(-Convert.ToInt32(cancellationPolicyNode[index + 1]["deadline"].InnerText)));
                                    fromDate = toDate.AddDays(-1);
                                }
                                CancelPolicy.getCancelPolicyDeadLine(ref cancelPenaType, BookingRQ.Agent, ((cancellationDate != BookingRQ.StayDateRange.Start) ? BookingRQ.StayDateRange.Start.AddHours(-Convert.ToInt32(cancelPolicyNode["deadline"].InnerText)) : DateTime.Now), fromDate, traceid, "WebbedsSunHotels", ref lstCancelPenalty);
                                index++;
                            }
                        }
                        if (lstCancelPenalty != null && lstCancelPenalty.Count > 0) cancelPenaltiesType.CancelPenalties = lstCancelPenalty.ToArray();
                        else CancelPolicy.getDefaultCancelPolicy(ref cancelPenaltiesType, BookingRQ.StayDateRange.End);
                        bookingResponse.CancelPolicies = cancelPenaltiesType;

                        // Reached only when every step above succeeded; an exception leaves status
                        // false and Status "Fail".
                        status = true;
                        bookingResponse.Status = "Success";
                    }
                    catch (Exception ex)
                    {
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false);
                    }
                }
                bookingresponse = Common.Serialize(bookingResponse);
            }
            catch (Exception ex)
            {
                Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false);
            }
            return bookingresponse;
        }
        /// <summary>
        /// Cancels a booking using the supplier reference returned by Book and returns the
        /// serialized HotelCancelRQRS. It returns "No Reference Found!" when the supplier call
        /// fails and an empty string when the response cannot be parsed.
        /// </summary>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string CancelResponse = string.Empty;
            if (getCredentials(CancelRequest.AgentSupplierMapping))
            {
                string response = string.Empty;
                traceid = CancelRequest.TraceId;
                try
                {
                    // Relative CancelBooking query string; the value ends with a space after
                    // language=en.
                    string cancelRQ = "CancelBooking?userName=" + _userName +
                                      "&password=" + _password +
                                      "&bookingID=" + CancelRequest.SupplierRef + "&language=en ";
                    Audit.SaveXml("WebbedsSunHotels/Cancel/RQ_" + traceid, HidePassword(cancelRQ), "");
                    string action_Url = ConfigurationManager.AppSettings["WebbedsSunHotelsBookUrl"] ?? "http://book.fitruums.com/1/PostGet/Booking.asmx/";
                    if (GetSupplierRS(cancelRQ, action_Url, ref response))
                    {
                        try
                        {
                            Audit.SaveXml("WebbedsSunHotels/Cancel/RS_" + traceid, response, "");
                            XmlDocument cancelInfoRS = new XmlDocument();
                            // The declaration and both namespace forms are removed so that
                            // "result" matches at the root.
                            cancelInfoRS.LoadXml(response.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "")
                                                                  .Replace("xmlns=\"http://parsec.es/hotelapi/OTA2014Compact\"", "")
                                                                  .Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "")
                                                                  .Replace("xmlns=\"http://book.fitruums.com/1/\"", ""));

                            HotelCancelRQRS cancelRS = new HotelCancelRQRS();
                            cancelRS.CancelStatus = "Fail";
                            XmlNode status_node = cancelInfoRS.SelectSingleNode("result");
                            if (status_node != null)
                            {
                                // cancellationfee must be present and numeric; it is rounded to
                                // two places, so 12.3456 gives "12.35".
                                cancelRS.CancellationCharge = Math.Round(Convert.ToDecimal(status_node.SelectSingleNode("CancellationPaymentMethod/cancellationfee").InnerText), 2).ToString();
                                // CancelId holds the result code itself.
                                cancelRS.CancelId = status_node.SelectSingleNode("Code").InnerText;
                                string status = string.Empty;
                                // Code "1" maps to "Confirmed" and "-1" or "-2" to "Fail". Any
                                // other code leaves CancelStatus empty.
                                switch (status_node.SelectSingleNode("Code").InnerText)
                                {
                                    case "1":
                                        status = "Confirmed"; break;
                                    case "-1":
                                        status = "Fail"; break;
                                    case "-2":
                                        status = "Fail"; break;
                                }
                                cancelRS.CancelStatus = status;
                            }
                            CancelResponse = Common.Serialize<HotelCancelRQRS>(cancelRS);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                        }
                    }
                    else
                    {
                        return "No Reference Found!";
                    }
                }
                catch (Exception ex)
                {
                    CancelResponse = ex.Message;
                    Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels", false, "", "", 0, 0);
                }
            }
            else
                Audit.Add(traceid, EventType.Cancel.ToString(), "Credentials Not Found", string.Empty, "WebbedsSunHotels", false, "", "", 0, 0);
            return CancelResponse;
        }
        #endregion

        #region Common
        /// <summary>
        /// To get response of Sun Hotels service request
        /// </summary>
        /// <param name="pRequest"></param>
        /// <param name="HotelActionURL"></param>
        /// <returns></returns>
        private bool GetSupplierRS(string pRequest, string HotelActionURL, ref string pSearchRS)
        {
            // Sends one GET request and places the body in pSearchRS. Returns true for a normal
            // body, and false when the body carries the exception marker or a WebException
            // occurred. Other exceptions propagate to the caller.
            try
            {
                // Requests containing GetStaticHotelsAndRooms are used as complete URLs, and all
                // others are appended to the given base. GetRoomType passes a complete URL with an
                // empty base, which gives the same result.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(pRequest.Contains("GetStaticHotelsAndRooms") ? pRequest : HotelActionURL + pRequest));
                // Sets TLS 1.2 for the whole process through ServicePointManager, before the
                // response is requested.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                webRequest.ContentType = "text/XML";
                webRequest.Method = "GET";
                // Compression is requested, but only gzip is decoded below; any other encoding is
                // read as it arrives.
                webRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                using (HttpWebResponse resp = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (resp.Headers.Get("Content-Encoding") != null && resp.Headers.Get("Content-Encoding").ToLower() == "gzip")
                    {
                        var rdr = new StreamReader(new GZipStream(resp.GetResponseStream(), CompressionMode.Decompress));
                        // Strips the declaration and the namespace attributes of both the search
                        // and the booking replies. It also renames xsi:nil and xsi:type to
                        // namespace, so the text loads as XML once the xsi declaration is gone.
                        pSearchRS = rdr.ReadToEnd().Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "").Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://search.fitruums.com/1/\"", "").Replace("xsi:nil", "namespace").Replace("xsi:type", "namespace").Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns=\"http://book.fitruums.com/1/\"", "");
                    }
                    else
                    {
                        var rdr = new StreamReader(resp.GetResponseStream());
                        // Uncompressed bodies lose only an ISO-8859-1 declaration and keep their
                        // namespaces, which the parsing methods strip themselves.
                        pSearchRS = rdr.ReadToEnd().Replace("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>", "");
                    }
                    // A body containing this exception type name counts as a failure even with an
                    // HTTP success status.
                    if (pSearchRS.Contains("Fitruums.Framework.Exceptions")) return false;
                }
            }
            catch (WebException webEx)
            {
                if (webEx.Response != null)
                {
                    using (Stream errorResponse = webEx.Response.GetResponseStream())
                    {
                        using (StreamReader reader = new StreamReader(errorResponse))
                        {
                            string jsonResponse = reader.ReadToEnd();
                        }
                    }
                }
                // pSearchRS receives the serialized WebException message, which callers save or
                // return as the error.
                pSearchRS = Audit.SerializeError(webEx.Message, traceid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// To fetch mealtype based on its code
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string MealInfo(string id)
        {
            // Maps a meal id to a board name. Ids other than 1, 3, 4, 5 and 6 give an empty
            // string.
            switch (id)
            {
                case "1":
                    return "Room Only";
                case "3":
                    return "Bed And Breakfast";
                case "4":
                    return "Half Board";
                case "5":
                    return "Full Board";
                case "6":
                    return "All Inclusive";
                default:
                    return "";

            }
        }

        /// <summary>
        /// To get Room Types of Sun Hotels
        /// </summary>
        /// <returns></returns>
        private string GetRoomType()
        {
            string response = string.Empty;
            // Built as a full URL, because GetSupplierRS is given an empty base below.
            string roomTypesUrl = HotelActionURL + "GetRoomTypes?userName=" + _userName +
                        "&password=" + _password +
                        "&language=en ";
            // Either way the text in response is returned; after a failure it is the error text
            // from GetSupplierRS.
            if (GetSupplierRS(roomTypesUrl, string.Empty, ref response))
            {
                return response;
            }
            return response;
        }

        /// <summary>
        /// To get the authentication credentials of the user
        /// </summary>
        /// <param name="AgentSupplierMapping"></param>
        /// <returns></returns>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            // Loads _userName and _password through ref arguments, using supplier code "WBS". The
            // miscellaneous field is discarded.
            string miscellaneousField = string.Empty;
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref miscellaneousField, traceid, "WBS", true);
        }

        /// <summary>
        /// To encode a value placed in the query string of a supplier request
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EncodeQueryValue(string value)
        {
            // Null or empty gives an empty string; other values are percent-encoded, so "x&y"
            // becomes "x%26y" and cannot split the query.
            return string.IsNullOrEmpty(value) ? string.Empty : Uri.EscapeDataString(value);
        }

        /// <summary>
        /// To hide the password of a supplier request before it is logged
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private string HidePassword(string request)
        {
            // Returns the input unchanged when there is nothing to mask.
            if (string.IsNullOrEmpty(request) || string.IsNullOrEmpty(_password))
                return request;
            // Masks only the exact "&password=" sequence followed by the current password. Every
            // request string here places the password after userName, so the preceding ampersand
            // is present.
            return request.Replace("&password=" + _password, "&password=****");
        }

        /// <summary>
        /// To get roomInfo
        /// </summary>
        /// <param name="total"></param>
        /// <param name="currency"></param>
        /// <param name="cancellation"></param>
        /// <returns></returns>
        private string GetInfo(string total, string currency, XmlNodeList cancellation)
        {
            // Encodes "total|currency|date" for the last RoomTypeCode part. The date is the first
            // policy's deadline when that is still in the future, otherwise today. Example: total
            // 250.00, currency EUR, deadline 48 and check-in five days away give
            // 250.00|EUR|check-in minus two days.
            string roomInfo = string.Empty;
            bool deadlineAhead = false;
            if (cancellation.Count > 0)
            {
                if (cancellation[0]["deadline"].InnerText != "")
                {
                    // Prefixing "-" makes the hour count negative, so AddHours moves back from
                    // check-in. An empty deadline keeps deadlineAhead false.
                    deadlineAhead = ((_searchRequest.Request.StayDateRange.Start.AddHours(Convert.ToDouble("-" + cancellation[0]["deadline"].InnerText)) > DateTime.Now) ? true : false);
                }
            }
            if (deadlineAhead)
            {
                roomInfo = total + "|" + currency + "|" + _searchRequest.Request.StayDateRange.Start.AddHours(Convert.ToDouble("-" + cancellation[0]["deadline"].InnerText)).ToString("yyyy-MM-dd");
            }
            else
            {
                roomInfo = total + "|" + currency + "|" + DateTime.Now.ToString("yyyy-MM-dd");
            }
            // CheckRatesRS decodes this with EncryptDecryptData.Decode and reads the first field
            // as the searched total.
            return EncryptDecryptData.Encode(roomInfo);
        }

        #endregion

        #endregion
    }
}
