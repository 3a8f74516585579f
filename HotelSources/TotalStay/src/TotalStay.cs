/*
 * Connects the booking engine's hotel flows (search, room pricing, rate check, booking, retrieval
 * and cancellation) to one supplier's XML API, sent as HTTP form posts. Each public entry point
 * loads credentials into instance fields, builds an XML request, posts it through GetSupplierRS as
 * a "Data=" form field and parses the reply into the engine's response types. State passes between
 * calls in two ways: instance fields (_searchRequest, traceid, the credentials and
 * ConversionRate), and audit stores keyed by traceid. Search stores results that Price reads,
 * Price stores a room list that CheckRates updates, and CheckRates stores the prebook reply that
 * Book needs. Room type codes built during pricing carry the ids that the rate-check and booking
 * requests later split back out.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.IO;
using System.Text.RegularExpressions;
using HotelBookingEngine;
using Core;
using System.Threading.Tasks;
using System.Linq;
using System.Configuration;

namespace HotelSources
{
    /// <summary>
    /// Implements IHotel for one supplier. Every public entry point overwrites the per-request
    /// fields below before using them, so helpers always read the values set by the call that
    /// invoked them.
    /// </summary>
    public class TotalStay : IHotel
    {
        /// <summary>
        /// Set by Search and Price; GetSearchRQ, GetSearchRS and GetRoomRS read dates, rooms,
        /// currency, meal filter and the cached static hotel data from it.
        /// </summary>
        private HotelSearchRQ _searchRequest;
        /// <summary>
        /// Key for every audit file and log entry; the stored XML that links Search, Price,
        /// CheckRates and Book is found only when all of them run with the same trace id.
        /// </summary>
        private string traceid = string.Empty;
        /// <summary>
        /// Filled by getCredentials through a ref argument and written into the LoginDetails block
        /// of every outgoing request, together with _password.
        /// </summary>
        public string _userName = string.Empty;
        public string _password = string.Empty;
        /// <summary>
        /// Endpoint for every supplier call, read from application settings with a built-in
        /// fallback. Being static, it is resolved once for the type and shared by all instances.
        /// </summary>
        public static string HotelActionURL = ConfigurationManager.AppSettings["TotalStayUrl"] ?? "http://clientapi.jactravel.com/xml/book.aspx?";
        /// <summary>
        /// Multiplier applied to supplier amounts. It stays 1 when the requested currency has a
        /// supplier currency id, because the supplier then quotes in that currency. Otherwise
        /// requests send CurrencyID 1, and the parsers set this to the GBP conversion factor.
        /// Example: requested "INR" gives an empty id, so a 100 quote with factor 105.5 becomes
        /// 10550.00.
        /// </summary>
        decimal ConversionRate = decimal.One;

        #region HotelMethods
        /// <summary>
        /// Does no work; credentials and request state are loaded later by each entry point.
        /// </summary>
        public TotalStay() { }

        #region Search Methods

        /// <summary>
        ///  TotalStay HotelSearch Call Method
        /// </summary>
        /// <param name="pSearchRequest">Serach Request</param>
        /// <param name="pSearchRS">return response</param>
        /// <param name="pSearchRS">return response</param>
        /// <returns>Hotel Search Response</returns>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            // Runs the live search when no meal filter is set. One region code gives a single
            // request. A comma-separated list of region codes gives one request per region, sent
            // in parallel and merged. When a meal filter is set, the stored response is re-parsed
            // instead. Any failure is written to the audit log and never thrown, so the caller's
            // response keeps whatever was added before the failure.
            try
            {
                // Without credentials nothing is sent; only a "Credentials Not Found" audit entry
                // is written.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    int SupplierCount = 0;
                    int ParseCount = 0;
                    // An empty MealType means a fresh supplier search. A non-empty one means the
                    // user is filtering results already fetched under this trace id, so
                    // Search_Filter re-parses the stored XML with no new supplier call.
                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType))
                    {
                        string searchRQ = string.Empty;
                        string searchRS = string.Empty;

                        try
                        {
                            // A comma in the region code field marks a multi-region search.
                            // Example: "12,34" sends two SearchRequests, one with RegionID 12 and
                            // one with RegionID 34.
                            if (pSearchRequest.Request.HotelCity.TotalStayCode.Contains(","))
                            {
                                string ResponseXml = string.Empty;
                                string RequestXml = string.Empty;
                                // Results from all regions gather in this separate response and
                                // are appended to the caller's response only after every region
                                // has finished.
                                HotelSearchRS response_multi = new HotelSearchRS();
                                response_multi.HotelStays = new List<HotelStay>();
                                response_multi.Filter = response.Filter;
                                // Guards the concatenated request and response logs,
                                // response_multi and the two counters. GetSearchRS mutates all of
                                // them, and Parallel.ForEach runs regions on several threads.
                                object syncRoot = new object();

                                // Each region builds its own request from the shared
                                // _searchRequest, which is only read here. The network call runs
                                // outside the lock, so regions wait on the supplier concurrently.
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.TotalStayCode.Split(','), (CityCode) =>
                                {
                                    string cityRQ = GetSearchRQ(CityCode);
                                    string cityRS = string.Empty;
                                    // GetSupplierRS returns false both on transport errors and
                                    // when the reply lacks a success flag; either way this region
                                    // is logged on its own and the rest go on.
                                    if (GetSupplierRS("Data=" + cityRQ, ref cityRS))
                                    {
                                        lock (syncRoot)
                                        {
                                            // Removes the version and encoding text that
                                            // GetSearchRQ writes into its declaration, so the
                                            // per-region requests can be joined under one
                                            // HotelRequests element for the audit file.
                                            RequestXml += cityRQ.Replace("version=\"1.0\" encoding=\"utf-8\"", "");
                                            ResponseXml += cityRS;
                                            // Parsing runs inside the lock because GetSearchRS
                                            // appends to response_multi.HotelStays, extends the
                                            // filter strings and may set
                                            // _searchRequest.dsHotelData and ConversionRate.
                                            GetSearchRS(cityRS, ref response_multi, ref SupplierCount, ref ParseCount);
                                        }
                                    }
                                    else
                                    {
                                        // Failed regions are saved under keys that include the
                                        // region code, so they do not overwrite the combined
                                        // RQ_/RS_ files written below.
                                        Audit.SaveXml("TS/Search/RQ_" + CityCode + traceid, HideCredentials(cityRQ), "");
                                        Audit.SaveXml("TS/Search/RS_" + CityCode + traceid, cityRS, "");
                                        Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "TotalStay", false, HideCredentials(cityRQ), cityRS, 0, 0);
                                    }
                                });

                                // The combined audit files and the success entry are written only
                                // when at least one hotel came back from any region.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    Audit.SaveXml("TS/Search/RQ_" + traceid, HideCredentials("<HotelRequests>" + RequestXml + "</HotelRequests>"), "");
                                    // This RS_ file, wrapped in a HotelResults root, is what
                                    // Search_Filter and Price later fetch by trace id. Its root
                                    // matches the wrapper used by the single-region path.
                                    Audit.SaveXml("TS/Search/RS_" + traceid, "<HotelResults>" + ResponseXml + "</HotelResults>", "");
                                    // Appends to any stays the caller's response already holds
                                    // rather than replacing them, so results from other sources
                                    // survive.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();
                                    Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "TotalStay", true, HideCredentials("<HotelRequests>" + RequestXml + "</HotelRequests>"), "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, ParseCount);
                                }
                            }
                            else
                            {
                                // Single-region request. It is only built and logged here; the
                                // send happens in the check below, so a build failure leaves
                                // searchRQ empty.
                                searchRQ = GetSearchRQ();
                                Audit.SaveXml("TS/Search/RQ_" + traceid, HideCredentials(searchRQ), "");
                            }
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.Search.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
                        }

                        // Repeats the comma test because the try above handles both paths; only
                        // the single-region case is sent here.
                        if (!pSearchRequest.Request.HotelCity.TotalStayCode.Contains(",") && GetSupplierRS("Data=" + searchRQ, ref searchRS))
                        {
                            try
                            {
                                // The stored copy gets the HotelResults wrapper that GetRoomRS's
                                // absolute XPath expects. GetSearchRS is given the unwrapped text,
                                // which its descendant XPath accepts either way.
                                Audit.SaveXml("TS/Search/RS_" + traceid, "<HotelResults>" + searchRS + "</HotelResults>", "");
                                GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                                Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "TotalStay", true, HideCredentials(searchRQ), searchRS, SupplierCount, ParseCount);
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, EventType.Search.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString(), "TotalStay", false, HideCredentials(searchRQ), "", 0, 0);
                            }
                        }
                        else
                        {
                            // Multi-region failures were already logged per region inside the
                            // loop, so only the single-region failure is recorded here.
                            if (!pSearchRequest.Request.HotelCity.TotalStayCode.Contains(","))
                            {
                                Audit.SaveXml("TS/Search/RS_" + traceid, searchRS, "");
                                Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "TotalStay", false, HideCredentials(searchRQ), searchRS, 0, 0);
                            }
                        }
                    }
                    else Search_Filter(ref response);
                } else  Audit.Add(traceid, EventType.Search.ToString(), "Credentials Not Found", string.Empty, "TotalStay", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                // Outer guard: errors from credential lookup or the filter path end here as an
                // audit entry, and the response is left as it was.
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
            }
        }

        /// <summary>
        ///  TotalStay HotelSearch Call Method for MealType Filter
        /// </summary>
        /// <param name="pSearchRequest">return response</param>
        /// <returns>Hotel Search Response</returns>
        public void Search_Filter(ref HotelSearchRS response)
        {
            // Re-parses the search response stored by an earlier unfiltered Search under the same
            // traceid, now with the meal filter in _searchRequest. Search sets traceid and
            // _searchRequest before calling this. GetSearchRS then keeps only hotels where every
            // room has a matching meal, and appends the filter to each hotel code.
            try
            {
                string searchRS = string.Empty;
                try
                {
                    int SupplierCount = 0;
                    int ParseCount = 0;
                    // The stored document is HotelResults-wrapped; GetSearchRS finds
                    // SearchResponse through a descendant path, so the wrapper does not matter.
                    searchRS = Audit.FetchHotelXml("TS/Search/RS_" + traceid, "");
                    GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                }
                catch (Exception ex)
                {
                    // The serialized search request is logged rather than supplier XML, since this
                    // path sends nothing to the supplier.
                    Audit.Add(traceid, EventType.Search.ToString(), "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), "TotalStay", false, Common.Serialize(_searchRequest), "", 0, 0);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
            }
        }
        #endregion

        #region Price Methods

        /// <summary>
        ///  TotalStay Get Price Method
        /// </summary>
        /// <param name="pSearchRequest">Search Request</param>
        /// <param name="HotelId">Hotel Id</param>
        /// <returns>TotalStay Get Price Request Response</returns>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            // Returns the serialized HotelRoomRS for one hotel, the raw stored XML when the
            // supplier status is not success, or an empty string when credentials or the supplier
            // call fail.
            string pPriceRS = string.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                string pPriceRQ = string.Empty;
                string searchRS = string.Empty;
                // Price may run on a fresh instance, so it sets the request and trace id itself
                // before any helper reads them.
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;
                try
                {
                    // Reuses the search response stored by Search. An empty result is taken as
                    // "nothing stored", and only then is a new search request built.
                    searchRS = Audit.FetchHotelXml("TS/Search/RS_" + traceid, "");
                    if (searchRS == string.Empty)
                    {
                        pPriceRQ = GetSearchRQ();
                    }
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.Room.ToString(), "error while generating search request:-" + ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
                }

                // Short-circuit: the supplier is called only when nothing was stored, and the
                // fresh reply lands in searchRS.
                if (searchRS != string.Empty || GetSupplierRS("Data=" + pPriceRQ, ref searchRS))
                {

                    try
                    {
                        // pPriceRQ is non-empty only when a fresh search was sent. That reply gets
                        // the HotelResults wrapper GetRoomRS needs and is stored for later Price
                        // calls; a reply fetched from storage is already wrapped.
                        if (!string.IsNullOrEmpty(pPriceRQ))
                        {
                            searchRS = "<HotelResults>" + searchRS + "</HotelResults>";
                            Audit.SaveXml("TS/Search/RS_" + traceid, searchRS, "");
                        }
                       
                        // HotelId is split on '|' by GetRoomRS: the first part is a static-data
                        // hotel id, the second the supplier property id, and an optional third
                        // part a meal filter.
                        pPriceRS = GetRoomRS(searchRS, HotelId);
                        // This ParseRS file is what CheckRatesRS later loads to attach
                        // cancellation policies and fill in the supplier deadline for the chosen
                        // room.
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.TotalStay, pPriceRS, "");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.Room.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString(), "TotalStay", false, HideCredentials(pPriceRQ), "", 0, 0);
                    }
                }
                else
                    Audit.Add(traceid, EventType.Room.ToString(), "exception while supplier interation", string.Empty, "TotalStay", false, HideCredentials(pPriceRQ), searchRS, 0, 0);
            }
            else Audit.Add(traceid, EventType.Room.ToString(), "Credentials Not Found", string.Empty, "TotalStay", false, "", "", 0, 0);
            return pPriceRS;
        }
        #endregion

        #region searchGeneration
        /// <summary>
        ///  TotalStay Build GetSerach RQ Method
        /// </summary>
        /// <param name="pSearchRequest">Search Request</param>
        /// <returns>TotalStay Get Search Request</returns>
        private string GetSearchRQ(string CityCode="")
        {
            // Builds the SearchRequest XML from _searchRequest. CityCode is used only for
            // multi-region searches and supplies the RegionID of one region; single searches use
            // the whole region code field.
            StringBuilder searchRQ = new StringBuilder();
            using (XmlWriter xml = XmlWriter.Create(searchRQ))
            {
                Request _request = _searchRequest.Request;
                // The declaration text written here is the exact text that Search's multi-region
                // path strips with Replace, so the two must stay the same.
                xml.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
                #region AvailabilitySearchRQ
                xml.WriteStartElement("SearchRequest");
                xml.WriteStartElement("LoginDetails");
                xml.WriteElementString("Login", _userName);
                xml.WriteElementString("Password", _password);
                // A currency with no supplier id falls back to CurrencyID 1. The parsers then
                // apply the GBP conversion factor, so prices end up in the requested currency.
                xml.WriteElementString("CurrencyID", (string.IsNullOrEmpty(GetCurrencyId(_searchRequest.GeneralInfo.RequestedCurrency)) ? "1" : GetCurrencyId(_searchRequest.GeneralInfo.RequestedCurrency)));
                xml.WriteElementString("Locale", "EN");
                xml.WriteEndElement();
                #region Search Details
                xml.WriteStartElement("SearchDetails");
                xml.WriteElementString("ArrivalDate", _request.StayDateRange.Start.ToString("yyyy-MM-dd"));
                // Nights are the difference of the stay dates in days. Example: arrival on the 2nd
                // and departure on the 5th gives Duration 3.
                xml.WriteElementString("Duration", (_request.StayDateRange.End - _request.StayDateRange.Start).TotalDays.ToString());
                // Searches by property when a HotelRef with a HotelId is present; otherwise it
                // falls back to a region search, which is written only for the "SEARCH" echo
                // token.
                if (_searchRequest.Request.HotelRef != null && !string.IsNullOrEmpty(_searchRequest.Request.HotelRef.HotelId))
                {

                    xml.WriteStartElement("PropertyReferenceIDs");

                    // Property ids come from the comma-separated TotalStayHC list, skipping empty
                    // entries. Example: "101,,205" writes two PropertyReferenceID elements.
                    // Without that list, the second '|' part of HotelId is sent.
                    if (!string.IsNullOrEmpty(_searchRequest.Request.HotelCity.TotalStayHC))
                    {
                        for (int i = 0; i < _request.HotelCity.TotalStayHC.Split(',').Length; i++)
                        {
                            if (!string.IsNullOrEmpty(_request.HotelCity.TotalStayHC.Split(',')[i]))
                                xml.WriteElementString("PropertyReferenceID", _request.HotelCity.TotalStayHC.Split(',')[i]);
                        }
                    }
                    else
                        xml.WriteElementString("PropertyReferenceID", _request.HotelRef.HotelId.Split('|')[1]);
                    xml.WriteEndElement();
                }
                else if (_searchRequest.EchoToken.ToUpper() == "SEARCH")
                {
                    // The region goes in only when the echo token is "search" in any letter case.
                    // In a multi-region call it is the region passed in; otherwise it is the whole
                    // code field.
                    xml.WriteElementString("RegionID", (_searchRequest.Request.HotelCity.TotalStayCode.Contains(",")) ? CityCode : _searchRequest.Request.HotelCity.TotalStayCode);
                    xml.WriteElementString("MinStarRating", _request.Rating.MinRating);
                }
                xml.WriteStartElement("RoomRequests");
                // One RoomRequest per requested room, in request order. GetSearchRS and GetRoomRS
                // rely on this order when they match the response's Seq values 1, 2, 3… to room
                // positions.
                foreach (RoomStayCandidatesType roomCandidate in _request.Rooms)
                {
                    xml.WriteStartElement("RoomRequest");
                    // Adults is the count of the GuestCounts entry with PaxCode "10". First throws
                    // when no such entry exists, and that ends the whole request build.
                    xml.WriteElementString("Adults", (roomCandidate.GuestCounts.Where(a => a.PaxCode == "10").First().Count).ToString());
                    // Where never returns null, so the Count test alone decides whether the
                    // children block is written; rooms without a PaxCode "8" entry send no
                    // Children element at all.
                    if (roomCandidate.GuestCounts.Where(a => a.PaxCode == "8") != null && roomCandidate.GuestCounts.Where(a => a.PaxCode == "8").Count() > 0)
                    {
                        xml.WriteElementString("Children", (roomCandidate.GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Count).ToString());
                        // Infants is always sent as 0; children of any age go through Children and
                        // ChildAges.
                        xml.WriteElementString("Infants", "0");
                        xml.WriteStartElement("ChildAges");
                        // One ChildAge per comma-separated value in the entry's Age string.
                        // Example: "4,9" writes ages 4 and 9. The number of ages is not checked
                        // against the Children count.
                        for (int i = 0; i <= (roomCandidate.GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Age.Split(',').Length - 1); i++)
                        {
                            xml.WriteStartElement("ChildAge");
                            xml.WriteElementString("Age", (roomCandidate.GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault().Age.Split(',')[i]));
                            xml.WriteEndElement();
                        }
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                }
                // Closing order: RoomRequests, then SearchDetails, then SearchRequest;
                // LoginDetails was closed earlier.
                xml.WriteEndElement();
                #endregion
                xml.WriteEndElement();
                xml.WriteEndElement();
                #endregion
                xml.WriteEndDocument();
                xml.Flush();
            }

            return searchRQ.ToString();
        }
        #endregion

        #region searchResponse
        /// <summary>
        /// TotalStay Call Search Hotel Response Method
        /// </summary>
        /// <param name="searchRS">XmlDocument searchRS</param>
        /// <param name="pSearchRS">ref string pSearchRQ</param>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {
            // Turns one search response into HotelStay entries appended to response. It extends
            // the rating and meal filter strings, adds every returned property to SupplierCount
            // and adds one to ParseCount for each hotel priced. Exceptions are logged and
            // swallowed, so hotels parsed before a failure stay in the response.
            try
            {
                var searchRSxlm = new XmlDocument();
                searchRSxlm.LoadXml(searchRS);
                // Same rule as the request side: an unmapped currency was sent as CurrencyID 1, so
                // prices are scaled by the GBP factor. Without a GBP entry, FirstOrDefault yields
                // null and the parse ends in the catch.
                if (string.IsNullOrEmpty(GetCurrencyId(_searchRequest.GeneralInfo.RequestedCurrency)))
                    ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;

                // The descendant path finds SearchResponse both in a raw reply and in the
                // HotelResults-wrapped copy Search_Filter loads.
                XmlNode Success = searchRSxlm.SelectSingleNode("//SearchResponse/ReturnStatus/Success");
                if (Success != null && Convert.ToBoolean(Success.InnerText))
                {
#region TryGetHotelDetail
                    List<string> spphotoCodes = new List<string>();
                    // Static hotel data is loaded once per request for the request's country and
                    // kept on _searchRequest, so other regions and the later filter pass reuse it.
                    if (_searchRequest.dsHotelData == null)
                    {
                        HotelStaticData objHD = new HotelStaticData();
                        objHD.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                        _searchRequest.dsHotelData = objHD.GetHotelDetail();
                    }
#endregion

                    #region BlockRS
                    // Counts every property the supplier returned, before any hotel is dropped for
                    // missing rooms or meals.
                    SupplierCount += searchRSxlm.GetElementsByTagName("PropertyResult").Count;
                    foreach (XmlNode hotel in searchRSxlm.GetElementsByTagName("PropertyResult"))
                    {
                        HotelStay HtlStay = new HotelStay();
                        HtlStay.SourceId = (int)HotelSource.TotalStay;
                        HtlStay.BasicPropertyInfo = new BasicPropertyInfoType();
                        // The code starts as the supplier property id; GetCommonHotelInfo then
                        // fills shared static details into the stay and response.
                        HtlStay.BasicPropertyInfo.HotelCode = hotel.SelectSingleNode("PropertyReferenceID").InnerText;
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, "TotalStay", ref response, ref HtlStay);
                        // With a meal filter active, "|" plus the filter is appended. GetRoomRS
                        // later reads the third '|' part of the hotel id as that filter.
                        HtlStay.BasicPropertyInfo.HotelCode += !string.IsNullOrEmpty(_searchRequest.Request.MealType) ? "|" + _searchRequest.Request.MealType.ToString() : "";

                        #region Hotel Info
                        Success = hotel.SelectSingleNode("PropertyName");
                        // Supplier values fill the name and rating only when the static data left
                        // them empty.
                        if (Success != null && string.IsNullOrEmpty(HtlStay.BasicPropertyInfo.HotelName)) HtlStay.BasicPropertyInfo.HotelName = Success.InnerText;
                        Success = hotel.SelectSingleNode("Rating");
                        if (Success != null && string.IsNullOrEmpty(HtlStay.BasicPropertyInfo.StarRating))
                        {
                            HtlStay.BasicPropertyInfo.StarRating = StarRatingId(Success.InnerText);                            
                            // HotelRating is a comma-separated set of star values, grown only with
                            // values it does not already contain. Example: "3,4" plus a 5-star
                            // hotel becomes "3,4,5".
                            if (response.Filter.HotelRating == null || !response.Filter.HotelRating.Contains(HtlStay.BasicPropertyInfo.StarRating))
                            {
                                response.Filter.HotelRating += (!string.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + HtlStay.BasicPropertyInfo.StarRating;
                            }
                        }
                        #endregion

                        // 1-based position of the requested room, matched against each RoomType's
                        // Seq value.
                        int RoomIndex = 1;
                        string roomWithMeal = string.Empty;
                        decimal lowestHotelRate = 0;
                        decimal lowestRate = 0;
                        string boardBasis = string.Empty;
                        string boardBasisTemp = string.Empty;
                        string bedType = string.Empty;
                        string bedtypeTemp = string.Empty;
                        // One flag per requested room, set when an option for that room passes the
                        // meal filter and becomes its cheapest candidate.
                        bool[] roomWithMealExists = new bool[(_searchRequest.Request.Rooms).Count()];

                        #region Rooms
                        // For each requested room, finds the cheapest option whose Seq matches its
                        // position; the hotel's price is the sum of these cheapest options.
                        foreach (RoomStayCandidatesType Room in _searchRequest.Request.Rooms)
                        {
                            #region RoomLoop
                            lowestRate = 0;

                            // Selects the Seq nodes equal to the room position; ParentNode is the
                            // RoomType holding price and meal. Example: the second room selects
                            // Seq nodes whose text is '2'.
                            XmlNodeList NodeRooms = hotel.SelectNodes("RoomTypes/RoomType/Seq[text() = '" + RoomIndex + "']");

                            #region y resctriction not working in searching so needed
                            foreach (XmlNode NodeRoom in NodeRooms)
                            {

                                // When an option has no MealBasis, boardBasisTemp keeps the value
                                // from the previous option in the loop.
                                Success = NodeRoom.ParentNode.SelectSingleNode("MealBasis");
                                if (Success != null)
                                {
                                    boardBasisTemp = MapHotelBoardBasis.GetMappedBoardBasis(Success.InnerText);
                                }
                                // The filter is upper-cased and split on commas, and the option's
                                // mapped board basis must be one of the parts. Example: "bb,hb"
                                // accepts only mapped values "BB" or "HB".
                                if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(boardBasisTemp))
                                {
                                    // The shared filter list only collects board bases that
                                    // IsMasterBoardBasis accepts, while the hotel's own Meals list
                                    // takes every matching one.
                                    if (response.Filter.Meals == null || !response.Filter.Meals.Contains(boardBasisTemp))
                                        if (MapHotelBoardBasis.IsMasterBoardBasis(boardBasisTemp))
                                        {
                                            response.Filter.Meals += (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + boardBasisTemp;
                                        }
                                    if (HtlStay.BasicPropertyInfo.Meals == null || !HtlStay.BasicPropertyInfo.Meals.Contains(boardBasisTemp))
                                        HtlStay.BasicPropertyInfo.Meals += (!string.IsNullOrEmpty(HtlStay.BasicPropertyInfo.Meals) ? "," : "") + boardBasisTemp;
                                    // An option's price is its RSP when present and higher than
                                    // Total, otherwise Total. Example: RSP 120 and Total 100 gives
                                    // 120; RSP 90 gives 100.
                                    if (NodeRoom.ParentNode.SelectSingleNode("RSP") != null && !string.IsNullOrEmpty(NodeRoom.ParentNode.SelectSingleNode("RSP").InnerText) && Convert.ToDecimal(NodeRoom.ParentNode.SelectSingleNode("RSP").InnerText) > Convert.ToDecimal(NodeRoom.ParentNode.SelectSingleNode("Total").InnerText))
                                        roomWithMeal = NodeRoom.ParentNode.SelectSingleNode("RSP").InnerText;
                                    else
                                        roomWithMeal = NodeRoom.ParentNode.SelectSingleNode("Total").InnerText;


                                    // A lowestRate of 0 means no candidate yet. Each cheaper
                                    // option replaces the candidate along with its mapped board
                                    // basis.
                                    if (lowestRate == 0 || lowestRate > Convert.ToDecimal(roomWithMeal))
                                    {
                                        Success = NodeRoom.ParentNode.SelectSingleNode("MealBasis");
                                        if (Success != null)
                                        {
                                            boardBasis = MapHotelBoardBasis.GetMappedBoardBasis(Success.InnerText);
                                        }
                                        lowestRate = Math.Round(Convert.ToDecimal(roomWithMeal), 2);
                                        roomWithMealExists[RoomIndex - 1] = true;
                                    }
                                    #region SpcialOffersNode
                                    // Each distinct offer text is appended once. When Discount is
                                    // non-zero it is followed by the requested currency code and
                                    // the amount, and each entry ends with <br/>.
                                    Success = NodeRoom.ParentNode.SelectSingleNode("SpecialOfferApplied");
                                    if (Success != null && !string.IsNullOrEmpty(Success.InnerText))
                                        HtlStay.BasicPropertyInfo.Offer += (!string.IsNullOrEmpty(HtlStay.BasicPropertyInfo.Offer) && HtlStay.BasicPropertyInfo.Offer.Contains(Success.InnerText) ? "" : Success.InnerText + ((NodeRoom.ParentNode.SelectSingleNode("Discount") != null && NodeRoom.ParentNode.SelectSingleNode("Discount").InnerText != "0") ? " " + _searchRequest.GeneralInfo.RequestedCurrency.ToUpper() + NodeRoom.ParentNode.SelectSingleNode("Discount").InnerText : "") + "<br/>");
                                    #endregion
                                }
                            }
                            #endregion

                            #region lowest price
                            // A room with no usable option means the hotel cannot supply the full
                            // booking. Its total is reset and the loop stops, so the hotel is left
                            // out. Example: two rooms where room 2 has no option gives a total of
                            // 0.
                            if (lowestRate > 0)
                            {
                                // Sums the per-room minimums. Example: 100.00 + 80.50 gives 180.50
                                // before conversion.
                                lowestHotelRate += lowestRate;
                                // Records the cheapest option's board basis for each room; the
                                // list is de-duplicated into BedType below.
                                bedtypeTemp += (string.IsNullOrEmpty(bedtypeTemp) ? "" : ",") + boardBasis;
                            }
                            else
                            {
                                lowestHotelRate = 0;
                                break;
                            }
                            #endregion
                            #region HotelType

                            RoomIndex++;

                            #endregion
                            #endregion
                        }
                        if (lowestHotelRate > 0)
                        {
                            #region BedType
                            // Adds each non-empty board basis to BedType once. Example: "BB,BB,HB"
                            // becomes "BB,HB".
                            for (int i = 0; i < bedtypeTemp.Split(',').Length; i++)
                            {
                                boardBasis = bedtypeTemp.Split(',')[i];
                                if (boardBasis != string.Empty)
                                    if (HtlStay.BasicPropertyInfo.BedType == null || !HtlStay.BasicPropertyInfo.BedType.Contains(boardBasis))
                                        HtlStay.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(HtlStay.BasicPropertyInfo.BedType) ? "," : "") + boardBasis;
                            }
                            #endregion
                            // Conversion is applied once to the summed total, with banker's
                            // rounding. Example: 180.50 × 1.25 = 225.625, which rounds to 225.62.
                            HtlStay.TotalAmount = Math.Round(lowestHotelRate * ConversionRate, 2);
                            // Counts hotels that got a full price, including any the meal check
                            // below then leaves out.
                            ParseCount++;
                            #region add hotel into response
                            // With a meal filter, the hotel is added only when every room's flag
                            // is set, meaning each room had a matching option.
                            if (!string.IsNullOrEmpty(_searchRequest.Request.MealType))
                            {
                                List<bool> roomWithMealExistsTemp = roomWithMealExists.Where(o => o == false).ToList();
                                if (!(roomWithMealExistsTemp.Count() > 0))
                                {
                                    response.HotelStays.Add(HtlStay);
                                }
                            }
                            else
                            {
                                response.HotelStays.Add(HtlStay);
                            }

                            #endregion
                        }

                        #endregion
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
            }
        }
        #endregion

        #region priceGeneration
        /// <summary>
        ///  TotalStay Call Rooms Method
        /// </summary>
        /// <param name="pSearchRQ">string pSearchRQ</param>
        /// <returns>TotalStay Room Response</returns>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            // Builds the room list for one hotel from the stored HotelResults search document.
            // Each combination of one option per requested room becomes a priced RoomsType, and
            // the result is returned as a serialized HotelRoomRS. A non-success status returns the
            // input unchanged; an exception returns a serialized error.
            string responseXml = string.Empty;
            try
            {
                // hotelId parts: [0] static-data hotel id, [1] supplier property id to match, [2]
                // optional meal filter. Example: "G1|555|BB" looks for property 555 and keeps only
                // BB options.
                string[] hoteldata = hotelId.Split('|');
                string meal = string.Empty;
                if (hotelId.Split('|').Count() > 2)
                {
                    meal = !string.IsNullOrEmpty(hotelId.Split('|')[2]) ? hotelId.Split('|')[2] : "";
                }
                string boardBasis = string.Empty;
                string boardBasisTemp = string.Empty;
                HotelRoomRS RoomRS = new HotelRoomRS();

                #region GetRooms
                List<RoomsType> rooms = new List<RoomsType>();
                List<RoomsType> rooms1 = null;
                List<RoomsType> rooms_temp = new List<RoomsType>();
                BasicAmenity RoomAmenities = new BasicAmenity();
                string RoomOtherFacilitiesInfo = string.Empty;
                var Priceresponse = new XmlDocument();
                Priceresponse.LoadXml(pPriceRS);
                // Same currency rule as the search parse: an unmapped currency sends CurrencyID 1
                // and needs the GBP factor.
                if (string.IsNullOrEmpty(GetCurrencyId(_searchRequest.GeneralInfo.RequestedCurrency)))
                    ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                Image img = new Image();

                RoomRS.EchoToken = _searchRequest.EchoToken;
                RoomRS.TransactionIdentifier = traceid;
                RoomRS.TimeStamp = DateTime.Now;
                RoomRS.SourceId = (int)HotelSource.TotalStay;
                Request _request = _searchRequest.Request;
                // Absolute path, so the document must carry the HotelResults root that Search and
                // Price add when storing it.
                XmlNode Success = Priceresponse.SelectSingleNode("HotelResults/SearchResponse/ReturnStatus/Success");
                if (Success != null && Convert.ToBoolean(Success.InnerText))
                {
                    #region graballrows
                    var hotels = Priceresponse.SelectNodes("//PropertyResult");
                    // Every property is scanned; each one matching the id rebuilds RoomRS and
                    // responseXml, so if the id appears more than once the last match wins.
                    foreach (XmlNode selHotel in hotels)
                    {
                        if (selHotel.SelectSingleNode("PropertyReferenceID").InnerText == hoteldata[1])
                        {
                            var serializer = new SerializeDeserialize<PropertyResult>();
                            // Deserializes the matching property into typed objects so its room
                            // options can be filtered, sorted and combined with LINQ.
                            PropertyResult objCls = serializer.DeserializeData(selHotel.OuterXml);
                            #region first set hotel details
                            RoomRS.HotelCode = selHotel.SelectSingleNode("PropertyReferenceID").InnerText;
                            HotelStaticData objhotelstatic = new HotelStaticData();
                            objhotelstatic.GTHotelId = hoteldata[0];
                            // Replaces the country-wide static data loaded during search with the
                            // record for this one hotel, keyed by the first hotelId part.
                            _searchRequest.dsHotelData = objhotelstatic.GetHotelDetailByGTHotelId();
                            if (_searchRequest.dsHotelData != null)
                                HotelProperty.GetHotelData(ref RoomRS, _searchRequest.dsHotelData, ref RoomAmenities, ref RoomOtherFacilitiesInfo);
                            #region GetHotelInfo
                            Success = selHotel.SelectSingleNode("PropertyName");
                            if (Success != null && string.IsNullOrEmpty(RoomRS.HotelName)) RoomRS.HotelName = Success.InnerText;
                            Success = selHotel.SelectSingleNode("Rating");
                            if (Success != null && string.IsNullOrEmpty(RoomRS.StarRating)) RoomRS.StarRating = StarRatingId(Success.InnerText);
                            #endregion
                            #region GetCityInfo
                            RoomRS.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                            RoomRS.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                           
                            if (string.IsNullOrEmpty(RoomRS.CityName) && selHotel.SelectSingleNode("Region") != null)
                                RoomRS.CityName = selHotel.SelectSingleNode("Region").InnerText;
                            if (string.IsNullOrEmpty(RoomRS.CountryName) && selHotel.SelectSingleNode("Country") != null)
                                RoomRS.CountryName = selHotel.SelectSingleNode("Country").InnerText;
                            HotelProperty.GetCityInfo(ref RoomRS, _searchRequest.Request.HotelCity);
                            #endregion
                            #endregion
                            #region GetRoomtypes
                            List<string> typeProcess = new List<string>();
                            List<string> typeProcessTemp = new List<string>();
                            RoomsType rommtype = new RoomsType();
                            rooms = new List<RoomsType>();
                            int RoomIndex = 1;
                            List<List<RoomType>> alltypes = new List<List<RoomType>>();
                            #region 1rooms count
                            // Combinations are built only for 1 to 4 requested rooms. Any other
                            // count leaves the list empty and yields a hotel with no room types.
                            if (_searchRequest.Request.Rooms.Count()==1)
                            {
                                // Options for the room are sorted by Total, cheapest first, so the
                                // combinations below start from the cheapest choices.
                                var FirstroomSeq1 = objCls.RoomTypes.RoomType.Where(o => o.Seq == "1").OrderBy(o => Convert.ToDecimal(o.Total)).ToList();
                                if (!string.IsNullOrEmpty(meal))
                                {
                                    // The option's MealBasis is upper-cased, mapped and looked up
                                    // in the upper-cased, comma-split filter.
                                    FirstroomSeq1 = FirstroomSeq1.Where(o => meal.ToString().ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.MealBasis.ToUpper()))).ToList();
                                    
                                }
                                var AllRooms1 = FirstroomSeq1.AsEnumerable().Select(RM1 => new { RM1 }).ToList();
                                foreach (var allrom in AllRooms1)
                                {
                                    List<RoomType> alltypesTemp = new List<RoomType>();
                                    alltypesTemp.Add(allrom.RM1);
                                    alltypes.Add(alltypesTemp);
                                }
                               
                            }
                            #endregion
                            #region 2rooms count
                            if (_searchRequest.Request.Rooms.Count() == 2)
                            {
                                var FirstroomSeq1 = objCls.RoomTypes.RoomType.Where(o => o.Seq == "1").OrderBy(o => Convert.ToDecimal(o.Total)).ToList();
                                var secondRoomSeq2 = objCls.RoomTypes.RoomType.Where(o => o.Seq == "2").OrderBy(o => Convert.ToDecimal(o.Total)).ToList();
                                if (!string.IsNullOrEmpty(meal))
                                {
                                    FirstroomSeq1 = FirstroomSeq1.Where(o => meal.ToString().ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.MealBasis.ToUpper()))).ToList();
                                    secondRoomSeq2 = secondRoomSeq2.Where(o => meal.ToString().ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.MealBasis.ToUpper()))).ToList();
                                                                    
                                }
                                // Cartesian product of the two rooms' options. Example: 3 options
                                // for room 1 and 2 for room 2 give 6 combinations, ordered by room
                                // 1 and then room 2.
                                var AllRooms1 = FirstroomSeq1.AsEnumerable().SelectMany(RM1 => secondRoomSeq2.AsEnumerable(), (RM1, RM2) => new { RM1, RM2 }).ToList();
                                foreach (var allrom in AllRooms1)
                                {
                                    List<RoomType> alltypesTemp = new List<RoomType>();
                                    alltypesTemp.Add(allrom.RM1);
                                    alltypesTemp.Add(allrom.RM2);
                                    alltypes.Add(alltypesTemp);
                                }
                            }
                            #endregion
                            #region 3rooms count
                            if (_searchRequest.Request.Rooms.Count() == 3)
                            {
                                var FirstroomSeq1 = objCls.RoomTypes.RoomType.Where(o => o.Seq == "1").OrderBy(o => Convert.ToDecimal(o.Total)).ToList();
                                var secondRoomSeq2 = objCls.RoomTypes.RoomType.Where(o => o.Seq == "2").OrderBy(o => Convert.ToDecimal(o.Total)).ToList();
                                var thirdRoomSeq3 = objCls.RoomTypes.RoomType.Where(o => o.Seq == "3").OrderBy(o => Convert.ToDecimal(o.Total)).ToList();
                                if (!string.IsNullOrEmpty(meal))
                                {
                                    FirstroomSeq1 = FirstroomSeq1.Where(o => meal.ToString().ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.MealBasis.ToUpper()))).ToList();
                                    secondRoomSeq2 = secondRoomSeq2.Where(o => meal.ToString().ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.MealBasis.ToUpper()))).ToList();
                                    thirdRoomSeq3 = thirdRoomSeq3.Where(o => meal.ToString().ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.MealBasis.ToUpper()))).ToList();
                                                                    
                                }
                                // Same product extended to a third room; the count is the product
                                // of all three list sizes.
                                var AllRooms1 = FirstroomSeq1.AsEnumerable().SelectMany(RM1 => secondRoomSeq2.AsEnumerable(), (RM1, RM2) => new { RM1, RM2 }).SelectMany(a => thirdRoomSeq3.AsEnumerable(), (a, RM3) => new { a.RM1, a.RM2, RM3 }).ToList();
                                foreach (var allrom in AllRooms1)
                                {
                                    List<RoomType> alltypesTemp = new List<RoomType>();
                                    alltypesTemp.Add(allrom.RM1);
                                    alltypesTemp.Add(allrom.RM2);
                                    alltypesTemp.Add(allrom.RM3);
                                    alltypes.Add(alltypesTemp);
                                }
                            }
                            #endregion
                            #region 4rooms count
                            if (_searchRequest.Request.Rooms.Count() == 4)
                            {
                                var FirstroomSeq1 = objCls.RoomTypes.RoomType.Where(o => o.Seq == "1").OrderBy(o => Convert.ToDecimal(o.Total)).ToList();
                                var secondRoomSeq2 = objCls.RoomTypes.RoomType.Where(o => o.Seq == "2").OrderBy(o => Convert.ToDecimal(o.Total)).ToList();
                                var thirdRoomSeq3 = objCls.RoomTypes.RoomType.Where(o => o.Seq == "3").OrderBy(o => Convert.ToDecimal(o.Total)).ToList();
                                var fourthRoomSeq4 = objCls.RoomTypes.RoomType.Where(o => o.Seq == "4").OrderBy(o => Convert.ToDecimal(o.Total)).ToList();
                                if (!string.IsNullOrEmpty(meal))
                                {
                                    FirstroomSeq1 = FirstroomSeq1.Where(o => meal.ToString().ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.MealBasis.ToUpper()))).ToList();
                                    secondRoomSeq2 = secondRoomSeq2.Where(o => meal.ToString().ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.MealBasis.ToUpper()))).ToList();
                                    thirdRoomSeq3 = thirdRoomSeq3.Where(o => meal.ToString().ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.MealBasis.ToUpper()))).ToList();
                                    fourthRoomSeq4 = fourthRoomSeq4.Where(o => meal.ToString().ToUpper().Split(',').Contains(MapHotelBoardBasis.GetMappedBoardBasis(o.MealBasis.ToUpper()))).ToList();
                                                                   
                                }
                                // Four-way product; sizes multiply quickly. Example: 5 options per
                                // room gives 625 combinations before the cap below.
                                var AllRooms1 = FirstroomSeq1.AsEnumerable().SelectMany(RM1 => secondRoomSeq2.AsEnumerable(), (RM1, RM2) => new { RM1, RM2 }).SelectMany(a => thirdRoomSeq3.AsEnumerable(), (a, RM3) => new { a, RM3 }).SelectMany(a => fourthRoomSeq4.AsEnumerable(), (a, RM4) => new { a.a.RM1, a.a.RM2, a.RM3, RM4 }).ToList();
                                foreach (var allrom in AllRooms1)
                                {
                                    List<RoomType> alltypesTemp = new List<RoomType>();
                                    alltypesTemp.Add(allrom.RM1);
                                    alltypesTemp.Add(allrom.RM2);
                                    alltypesTemp.Add(allrom.RM3);
                                    alltypesTemp.Add(allrom.RM4);
                                    alltypes.Add(alltypesTemp);
                                }
                            }
                            #endregion
                            // At most 200 combinations are kept. Since each room's list is sorted
                            // by price, these are the first 200 in that nested order.
                            alltypes= alltypes.Distinct().Take(200).ToList();
                            // Each combination becomes one RoomsType. Its fields are built by
                            // appending one room at a time, with '^' separating rooms in RoomType
                            // and RoomTypeCode and ',' in BoardBasis.
                            foreach (List<RoomType> rommtypeTemp in alltypes)
                            {
                                HotelBookingEngine.RoomsType roomtype = new HotelBookingEngine.RoomsType();

                               
                                Decimal lowestHotelPrice = 0;
                                foreach(RoomType objRoomType in rommtypeTemp)
                                {
                                    #region Rooms
                                    #region GetRoomType
                                    string MealType1 = string.Empty;
                                    string cancellationInfo = string.Empty;
                                    double pricebeforetax = 0;
                                    // Every combination is marked as needing a rate check with
                                    // cancellation details before it can be booked.
                                    roomtype.Status = "CheckRates";
                                    roomtype.CheckCNX = true;
                                    roomtype.CheckRatesMandatory = true;
                                    #region room details                    
                                    if (!string.IsNullOrEmpty(objRoomType.MealBasisID)) MealType1 = objRoomType.MealBasisID;
                                    // Room names are joined with '^', with the view appended as
                                    // "-View" when present. Example: "Double^Twin-Sea".
                                    roomtype.RoomType += (string.IsNullOrEmpty(roomtype.RoomType) ? "" : "^") + objRoomType.Roomtype;
                                    if (!string.IsNullOrEmpty(objRoomType.RoomView))
                                    {
                                        roomtype.RoomType = roomtype.RoomType + "-" + objRoomType.RoomView;
                                    }

                                    #endregion

                                   
                                    #region Pricing

                                    // Same price rule as the search parse: RSP when it is present
                                    // and greater than Total, otherwise Total.
                                    if (objRoomType.RSP != null && !string.IsNullOrEmpty(objRoomType.RSP) && Convert.ToDecimal(objRoomType.RSP) > Convert.ToDecimal(objRoomType.Total))
                                        pricebeforetax = Convert.ToDouble(objRoomType.RSP);
                                    else
                                        pricebeforetax = Convert.ToDouble(objRoomType.Total);


                                    // Per-room code:
                                    // PropertyRoomTypeID|BookingToken|RoomIndex|MealBasisID|price|PropertyID.
                                    // CheckRatesRQ and GetBookingRQ read parts 0, 1, 3 and 5 of
                                    // each '^' segment. RoomIndex here is the combination counter.
                                    roomtype.RoomTypeCode += (string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "" : "^") + objRoomType.PropertyRoomTypeID + "|" + (objRoomType.BookingToken == null ? "" : objRoomType.BookingToken) + "|" + RoomIndex + "|" + MealType1 + "|" + pricebeforetax + "|" + selHotel.SelectSingleNode("PropertyID").InnerText;

                                    #endregion
                                    #region Addition Info
                                    // Each adjustment becomes "Type : Name." followed by <br/>,
                                    // skipped when the same text is already in AdditionalDetails.
                                    if (objRoomType.Adjustments != null && objRoomType.Adjustments.Adjustment != null)
                                    {

                                        foreach (Adjustment adjustmnt in objRoomType.Adjustments.Adjustment)
                                        {
                                            cancellationInfo = string.Empty;
                                            if (!string.IsNullOrEmpty(adjustmnt.AdjustmentType))
                                            {
                                                cancellationInfo += (!cancellationInfo.Contains(adjustmnt.AdjustmentType) ? (adjustmnt.AdjustmentType.ToString() + " : ") : "");
                                            }
                                            if (!string.IsNullOrEmpty(adjustmnt.AdjustmentName))
                                            {
                                                cancellationInfo += (!cancellationInfo.Contains(adjustmnt.AdjustmentName) ? (adjustmnt.AdjustmentName.ToString() + ".") : "");                                            
                                            }
                                            if (!string.IsNullOrEmpty(cancellationInfo) || string.IsNullOrEmpty(roomtype.AdditionalDetails))
                                            {
                                                roomtype.AdditionalDetails += (!string.IsNullOrEmpty(roomtype.AdditionalDetails) && roomtype.AdditionalDetails.Contains(cancellationInfo) ? "" : cancellationInfo + "<br/>");                                           
                                            }
                                        }
                                    }
                                    if (objRoomType.Errata != null)
                                    {
                                        foreach (Erratum erratam in objRoomType.Errata.Erratum)
                                        {
                                            // Each erratum is added once as a bold subject
                                            // followed by its description.
                                            roomtype.AdditionalDetails += (!string.IsNullOrEmpty(roomtype.AdditionalDetails) && roomtype.AdditionalDetails.Contains("<b>" + erratam.Subject + ":</b>" + erratam.Description) ? "" : "<b>" + erratam.Subject + ":</b>" + erratam.Description + "<br/>");
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(objRoomType.SpecialOfferApplied))
                                        roomtype.Offer += (!string.IsNullOrEmpty(roomtype.Offer) && roomtype.Offer.Contains(objRoomType.SpecialOfferApplied) ? "" : objRoomType.SpecialOfferApplied + ((!string.IsNullOrEmpty(objRoomType.Discount) && objRoomType.Discount != "0") ? " " + _searchRequest.GeneralInfo.RequestedCurrency.ToUpper() + objRoomType.Discount.ToString() : "") + "<br/>");
                                    #endregion
                                    // Raw supplier meal names, one per room, comma-separated; they
                                    // are condensed for display in the trim step below.
                                    roomtype.BoardBasis += (string.IsNullOrEmpty(roomtype.BoardBasis) ? "" : ",") + objRoomType.MealBasis;
                                    #endregion

                                    #region get totalAmount
                                    // Adds this room's price, rounded to 2 places, to the
                                    // combination's running total, still in supplier currency.
                                    decimal currentHotelPrice = 0;
                                    string localprice = Convert.ToString(pricebeforetax);
                                    if (currentHotelPrice == 0 || currentHotelPrice > Convert.ToDecimal(localprice))
                                        currentHotelPrice = Convert.ToDecimal(localprice);
                                    roomtype.TotalPrice += Math.Round(currentHotelPrice, 2);
                                    #endregion
                                    // After each room, "|SourceId|" and the encoded
                                    // "total|currency|supplierdeadline" are appended, with the
                                    // running total so far. Example: rooms at 100 and 80 end the
                                    // code with the encoding of 180. CheckRatesRS decodes the
                                    // final '|' part and fills in the deadline.
                                    roomtype.RoomTypeCode += "|" + RoomRS.SourceId + "|" + GetInfo(roomtype.TotalPrice.ToString(), _searchRequest.GeneralInfo.RequestedCurrency);                               

                                    #endregion
                                }
                               
                                #region Trim
                                if (_searchRequest.Request.Rooms.Count() >= 1)
                                {
                                   
                                   
                                    // filtermeal type Mapping
                                    typeProcess = roomtype.RoomType.Split('^').ToList();
                                    // Splits the per-room name and meal lists so they can be
                                    // condensed for display and checked for a common meal.
                                    typeProcessTemp = roomtype.BoardBasis.Split(',').ToList();
                                    // FilterMealType is set only when every room's meal contains
                                    // the first room's meal. Example: two rooms both on half board
                                    // get the mapped value of that meal.
                                    if (typeProcessTemp.All(x => x.Contains(roomtype.BoardBasis.Split(',')[0])))
                                        roomtype.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(roomtype.BoardBasis.Split(',')[0].ToUpper());
                                    // GetHotelRoomInfo turns the per-room lists into the displayed
                                    // RoomType and BoardBasis strings.
                                    roomtype.RoomType = HotelRoomsInfo.GetHotelRoomInfo(typeProcess);
                                    roomtype.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(typeProcessTemp);


                                }
                                #endregion
                                #region ShowDo
                                roomtype.RoomAmenities = RoomAmenities;
                                roomtype.OtherFacilities = RoomOtherFacilitiesInfo;
                                // Conversion is applied to the combination total after the code
                                // was built, so the encoded total in RoomTypeCode stays in
                                // supplier currency.
                                roomtype.TotalPrice = Math.Round(roomtype.TotalPrice * ConversionRate, 2);
                                rooms.Add(roomtype);
                                RoomIndex++;
                                #endregion
                            }
                            // Keeps only the first combination for each distinct converted price.
                            // Example: two combinations both at 225.00 leave just the earlier one
                            // in list order.
                            rooms = rooms.GroupBy(o => new { o.TotalPrice }).Select(p => p.FirstOrDefault()).Distinct().ToList();
                            RoomRS.RoomTypes = rooms.ToArray();
                            #endregion

                            responseXml = Common.Serialize<HotelRoomRS>(RoomRS);
                        }
                    }

                    #endregion
                }
                else
                {
                    // A non-success status returns the stored document itself, so the caller gets
                    // raw supplier XML instead of a HotelRoomRS.
                    responseXml = pPriceRS;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // The caller gets a serialized error built from the message, and the audit log
                // records it as well.
                responseXml = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, EventType.Room.ToString(), ex.Message, ex.Message, "TotalStay", false, "", "", 0, 0);
            }
            return responseXml;
        }

        /// <summary>
        ///  TotalStay Build Room Method
        /// </summary>
        /// <param name="roomtype">HotelBookingEngine roomtype</param>
        /// <param name="Room">Xml Node Room</param>
        /// <param name="HotelId">string Hotel Id</param>
        private void GetRoomType(ref HotelBookingEngine.RoomsType roomtype, XmlNode Room, string HotelId, int RoomId, string currency)
        {
            // Appends one room option, read straight from an XmlNode, to roomtype: name with view,
            // a code segment in the same six-part layout as GetRoomRS, adjustment, erratum and
            // offer notes, board basis, and the price added to TotalPrice. Unlike GetRoomRS, it
            // appends no encoded total.
            string MealType = string.Empty;
            string cancellationInfo = string.Empty;
            double pricebeforetax = 0;
            #region room details
            XmlNode ChildNode = Room.SelectSingleNode("MealBasisID");
            if (ChildNode != null && !string.IsNullOrEmpty(ChildNode.InnerText)) MealType = ChildNode.InnerText;
            roomtype.RoomType += (string.IsNullOrEmpty(roomtype.RoomType) ? "" : "^") + Room.SelectSingleNode("RoomType").InnerText;
            ChildNode = Room.SelectSingleNode("RoomView");
            if (ChildNode != null && !string.IsNullOrEmpty(ChildNode.InnerText)) roomtype.RoomType = roomtype.RoomType + "-" + ChildNode.InnerText;
            #endregion
            XmlNodeList Addtionalinfo;
            #region Pricing         
            // Same price rule as elsewhere: RSP when it is present and greater than Total,
            // otherwise Total.
            if (Room.SelectSingleNode("RSP") != null && !string.IsNullOrEmpty(Room.SelectSingleNode("RSP").InnerText) && Convert.ToDecimal(Room.SelectSingleNode("RSP").InnerText) > Convert.ToDecimal(Room.SelectSingleNode("Total").InnerText))
                pricebeforetax = Convert.ToDouble(Room.SelectSingleNode("RSP").InnerText);
            else
                pricebeforetax = Convert.ToDouble(Room.SelectSingleNode("Total").InnerText);


            // Code segment PropertyRoomTypeID|BookingToken|RoomId|MealBasisID|price|HotelId,
            // joined to earlier rooms with '^'. A missing BookingToken leaves that part empty.
            roomtype.RoomTypeCode += (string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "" : "^") + Room.SelectSingleNode("PropertyRoomTypeID").InnerText + "|" + (Room.SelectSingleNode("BookingToken") == null ? "" : Room.SelectSingleNode("BookingToken").InnerText) + "|" + RoomId + "|" + MealType + "|" + pricebeforetax + "|" + HotelId;

            Addtionalinfo = Room.SelectNodes("Adjustments/Adjustment");
            if (Addtionalinfo.Count > 0)
            {
                foreach (XmlNode child in Addtionalinfo)
                {
                    cancellationInfo = String.Empty;
                    ChildNode = child.SelectSingleNode("AdjustmentType");
                    if (ChildNode != null && !string.IsNullOrEmpty(ChildNode.InnerText)) cancellationInfo += !cancellationInfo.Contains(ChildNode.InnerText) ? ChildNode.InnerText + " : " : "";
                    ChildNode = child.SelectSingleNode("AdjustmentName");
                    if (ChildNode != null && !string.IsNullOrEmpty(ChildNode.InnerText)) cancellationInfo += !cancellationInfo.Contains(ChildNode.InnerText) ? ChildNode.InnerText + "." : "";
                    // An adjustment note is added only when its text is not already present; the
                    // inner test repeats the same check.
                    if (string.IsNullOrEmpty(roomtype.AdditionalDetails) || !roomtype.AdditionalDetails.Contains(cancellationInfo))
                        roomtype.AdditionalDetails += (!string.IsNullOrEmpty(roomtype.AdditionalDetails) && roomtype.AdditionalDetails.Contains(cancellationInfo) ? "" : cancellationInfo + "<br/>");
                }
            }
            ChildNode = Room.SelectSingleNode("Errata");
            if (ChildNode != null && ChildNode.SelectNodes("Erratum") != null)
            {
                foreach (XmlNode child in ChildNode.SelectNodes("Erratum"))
                {
                    // Errata are added as bold subject plus description. A missing Subject or
                    // Description node throws, since InnerText is read without a null check.
                    roomtype.AdditionalDetails += (!string.IsNullOrEmpty(roomtype.AdditionalDetails) && roomtype.AdditionalDetails.Contains("<b>" + child.SelectSingleNode("Subject").InnerText + ":</b>" + child.SelectSingleNode("Description").InnerText) ? "" : "<b>" + child.SelectSingleNode("Subject").InnerText + ":</b>" + child.SelectSingleNode("Description").InnerText + "<br/>");
                }
            }
            ChildNode = Room.SelectSingleNode("SpecialOfferApplied");
            if (ChildNode != null && !string.IsNullOrEmpty(ChildNode.InnerText))
                roomtype.Offer += (!string.IsNullOrEmpty(roomtype.Offer) && roomtype.Offer.Contains(ChildNode.InnerText) ? "" : ChildNode.InnerText + ((Room.SelectSingleNode("Discount") != null && Room.SelectSingleNode("Discount").InnerText != "0") ? " " + _searchRequest.GeneralInfo.RequestedCurrency.ToUpper() + Room.SelectSingleNode("Discount").InnerText : "") + "<br/>");
            // MealBasis must be present; its raw text is appended comma-separated, as in
            // GetRoomRS.
            roomtype.BoardBasis += (string.IsNullOrEmpty(roomtype.BoardBasis) ? "" : ",") + Room.SelectSingleNode("MealBasis").InnerText;
            #endregion

            #region get totalAmount
            decimal currentHotelPrice = 0;
            string localprice = Convert.ToString(pricebeforetax);
            if (currentHotelPrice == 0 || currentHotelPrice > Convert.ToDecimal(localprice))
                currentHotelPrice = Convert.ToDecimal(localprice);
            // Adds the rounded option price to the running total, unconverted.
            roomtype.TotalPrice += Math.Round(currentHotelPrice, 2);
            #endregion

        }
        #endregion

        #region checkRates
        /// <summary>
        /// TotalStay Call Pre-Booking Method
        /// </summary>
        /// <param name="CheckRatesRequest">CheckRates Request</param>
        /// <returns>Check Rates Response</returns>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            // Rate check before booking. It builds a PreBookRequest from the chosen room code,
            // posts it, stores the reply for Book and returns a serialized CheckRatesRS with price
            // and cancellation policy. Failures are logged, and the return value is then empty or
            // an error text.
            string checkRateshotelResponse = string.Empty;
            string pPrebookingRS = string.Empty;
            string extContent1 = "";
            // Set before the credential lookup so even a missing-credentials entry is logged under
            // this request's trace id.
            traceid = CheckRatesRequest.TraceId;
            try
            {
                if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
                {
                    string CrqXml = string.Empty;
                    try
                    {
                        // When building the request throws, CrqXml stays empty and the post below
                        // sends an empty Data field.
                        CrqXml = CheckRatesRQ(CheckRatesRequest);
                        Audit.SaveXml("TS/Booking/CheckRates_RQ_" + traceid, HideCredentials(CrqXml), "");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.CheckRates.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
                    }
                    if (GetSupplierRS("Data=" + CrqXml, ref pPrebookingRS))
                    {
                        try
                        {
                            // Book loads this CheckRates_RS file to get the PreBookingToken and
                            // cancellation list, so the rate check must succeed before booking.
                            Audit.SaveXml("TS/Booking/CheckRates_RS_" + traceid, pPrebookingRS, "");
                            checkRateshotelResponse = CheckRatesRS(pPrebookingRS, CheckRatesRequest);

                            Audit.Add(traceid, EventType.CheckRates.ToString(), "successfully done supplier prebooking", string.Empty, "TotalStay", true, HideCredentials(CrqXml), pPrebookingRS, 0, 0);

                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.CheckRates.ToString(), "exception while parsing prebooking response: Exception - " + ex.Message, ex.ToString(), "TotalStay", false, HideCredentials(CrqXml), "", 0, 0);
                        }
                    }
                    else
                    {
                        // The reply is stored even on failure. A later Book then finds no success
                        // status in it and builds no booking request.
                        Audit.SaveXml("TS/Booking/CheckRates_RS_" + traceid, pPrebookingRS, "");
                        Audit.Add(traceid, EventType.CheckRates.ToString(), "exception while supplier booking interation", string.Empty, "TotalStay", false, HideCredentials(CrqXml), pPrebookingRS, 0, 0);
                    }
                }
                else
                    Audit.Add(traceid, EventType.CheckRates.ToString(), "Credentials Not Found", string.Empty, "TotalStay", false, "", "", 0, 0);


            }
            catch (Exception ex)
            {
                // In the outer catch the parse is still tried on whatever prebook text was
                // received, so the caller may get a serialized "Fail" response instead of nothing.
                checkRateshotelResponse = CheckRatesRS(pPrebookingRS, CheckRatesRequest);
                Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);

            }

            return checkRateshotelResponse;
        }

        /// <summary>
        ///  TotalStay Build Pre-Book Request Method
        /// </summary>
        /// <param name="CheckRatesRequest">CheckRates Request Object</param>
        /// <returns>Pre-Book Request</returns>
        private string CheckRatesRQ(CheckRatesRQ CheckRequest)
        {
            // RoomTypeCode holds one '^' segment per room, each split on '|'. The first segment's
            // part 5 is the property id. Example: "11|tok|1|3|100|777|…" sends PropertyID 777.
            StringBuilder CheckRatesRQ = new StringBuilder();
            string[] roomtypecodes = CheckRequest.Accommodation.RoomTypeCode.Split('^');
            string[] cancode = roomtypecodes[0].Split('|');
            using (XmlWriter xml = XmlWriter.Create(CheckRatesRQ))
            {
                xml.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");

                #region preBookingRQNode
                xml.WriteStartElement("PreBookRequest");
                xml.WriteStartElement("LoginDetails");
                xml.WriteElementString("Login", _userName);
                xml.WriteElementString("Password", _password);
                xml.WriteElementString("CurrencyID", (string.IsNullOrEmpty(GetCurrencyId(CheckRequest.GeneralInfo.RequestedCurrency)) ? "1" : GetCurrencyId(CheckRequest.GeneralInfo.RequestedCurrency)));
                xml.WriteEndElement();
                #region Booking Details
                xml.WriteStartElement("BookingDetails");
                xml.WriteElementString("PropertyID", cancode[5]);
                xml.WriteElementString("ArrivalDate", CheckRequest.StayDateRange.Start.ToString("yyyy-MM-dd"));
                xml.WriteElementString("Duration", (CheckRequest.StayDateRange.End - CheckRequest.StayDateRange.Start).TotalDays.ToString());
                xml.WriteStartElement("RoomBookings");
                int index = 0;
                // Rooms are matched to code segments by position, so the code must have at least
                // as many segments as the request has rooms.
                foreach (RoomInfo room in CheckRequest.Rooms)
                {
                    cancode = roomtypecodes[index].Split('|');
                    xml.WriteStartElement("RoomBooking");
                    
                    xml.WriteElementString("PropertyRoomTypeID", cancode[0]);
                    // BookingToken is sent only when the segment has a non-empty second part;
                    // options without a token skip the element.
                    if (cancode.Length > 1 && !string.IsNullOrEmpty(cancode[1]))
                    xml.WriteElementString("BookingToken", cancode[1]);
                    // Part 3 of the segment is the supplier meal id recorded when the room list
                    // was built.
                    xml.WriteElementString("MealBasisID", cancode[3]);
                    xml.WriteElementString("Adults", room.TotalAdult.ToString());
                    xml.WriteElementString("Children", room.TotalChild.ToString());
                    xml.WriteElementString("Infants", "0");
                    // ChildAges is written only when the room has children, one ChildAge per entry
                    // in Childs.
                    if (room.TotalChild > 0)
                    {
                        xml.WriteStartElement("ChildAges");
                        foreach (Paxinfo pax in room.Childs)
                        {
                            xml.WriteStartElement("ChildAge");
                            xml.WriteElementString("Age", pax.Age.ToString());
                            xml.WriteEndElement();
                        }
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                    index++;
                }
                xml.WriteEndElement();
                xml.WriteEndElement();
                #endregion
                xml.WriteEndElement();
                #endregion
                xml.WriteEndDocument();
                xml.Flush();
            }
            return CheckRatesRQ.ToString();
        }
        /// <summary>
        ///  TotalStay Call Pre-Book Response Method
        /// </summary>
        /// <param name="CheckRatesRequest">CheckRates Request</param>
        /// <param name="PreBookingRS">Pre-Book Response</param>
        /// <returns>Pre-Book Response</returns>
        private string CheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            // Same currency rule as the search side. Without a GBP entry the lookup throws, and
            // since this runs before the try, the caller's catch receives it.
            if (string.IsNullOrEmpty(GetCurrencyId(CheckRatesRequest.GeneralInfo.RequestedCurrency)))
                ConversionRate = CheckRatesRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
            
            string checkRatesHotelRS = string.Empty;
            try
            {
                var prebookingRSxlm = new XmlDocument();
                prebookingRSxlm.LoadXml(PreBookingRS);
                CheckRatesRS checkRateshotel = new CheckRatesRS();
                checkRateshotel.TraceId = traceid;
                // Status starts as "Fail" and becomes "Success" only after price, policies and the
                // stored room update all finish without an exception.
                checkRateshotel.Status = "Fail";
                XmlNode Success = prebookingRSxlm.SelectSingleNode("PreBookResponse/ReturnStatus");
                // Success is read from ReturnStatus's inner text, which must convert to a boolean.
                if (Success != null && Convert.ToBoolean(Success.InnerText))
                {
                        #region totalamount
                        try
                        {
                        Success = prebookingRSxlm.SelectSingleNode("PreBookResponse/TotalPrice");
                        // TotalAmount is the prebook total scaled and rounded. Example: 180.00 ×
                        // 1.25 = "225.00".
                        checkRateshotel.TotalAmount = Math.Round(Convert.ToDecimal(Success.InnerText) * ConversionRate, 2).ToString();
                        #endregion
                        #region Cancellation
                        CancelPenaltiesType CP = new CancelPenaltiesType();
                        // Each Cancellation node gives a penalty window with StartDate, EndDate
                        // and Penalty amount.
                        XmlNodeList cnc = prebookingRSxlm.SelectNodes("PreBookResponse/Cancellations/Cancellation");
                        int recent = 0;
                        string supplierdeadline = string.Empty;
                        List<CancelPenaltyType> CanPenaList = new List<CancelPenaltyType>();
                        CancelPenaltyType CanpnlType = new CancelPenaltyType();
                        AmountPercentType AmntPercentType = new AmountPercentType();
                        if (cnc != null && cnc.Count > 0)
                        {
                            List<CancelPenaltyType> CPenaltyFinal = new List<CancelPenaltyType>();
                            foreach (XmlNode node in cnc)
                            {
                                CanpnlType = new CancelPenaltyType();
                                AmntPercentType = new AmountPercentType();
                                // The supplier deadline is the StartDate of the first cancellation
                                // node; it is later written into the stored room code.
                                if (string.IsNullOrEmpty(supplierdeadline))
                                    supplierdeadline = node["StartDate"].InnerText;
                               CancelPenaltyType canPenalty = new CancelPenaltyType();
                                canPenalty.AmountPercent = new AmountPercentType();
                               canPenalty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(node["Penalty"].InnerText)*ConversionRate,2);
                               canPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.Amount;
                               DateTime CanStartDate;
                                CanStartDate = Convert.ToDateTime(node["StartDate"].InnerText);
                                // For entries that are neither first nor last, the deadline
                                // calculation starts one day before the previous entry's EndDate.
                                // Example: with three entries, only the second is moved.
                                if (cnc.Count > 0 && recent > 0 && recent != cnc.Count-1)
                            {
                                   DateTime CanEndDate = Convert.ToDateTime(cnc[recent - 1]["EndDate"].InnerText);
                                    CanStartDate = CanEndDate.AddDays(-1);
                            } 
                                AmntPercentType.Amount = Math.Round(Convert.ToDecimal(node["Penalty"].InnerText) * ConversionRate, 2);
                                AmntPercentType.BasisType = AmountPercentTypeBasisType.Amount;
                                CanpnlType.AmountPercent = AmntPercentType;
                                // The shown window starts PrePaymentDeadline days before the
                                // supplier start, but never before today. Example: start on the
                                // 10th with a 3-day deadline gives the 7th; if today is the 8th,
                                // the 8th.
                                CanpnlType.Start = Convert.ToDateTime(node["StartDate"].InnerText).AddDays(-CheckRatesRequest.Agent.PrePaymentDeadline) <= DateTime.Now.Date ? DateTime.Now.Date : Convert.ToDateTime(node["StartDate"].InnerText).AddDays(-CheckRatesRequest.Agent.PrePaymentDeadline);
                                // The window end is also shifted back by the deadline, but it is
                                // capped at the arrival date.
                                CanpnlType.End = CheckRatesRequest.StayDateRange.Start <= Convert.ToDateTime(node["EndDate"].InnerText).AddDays(-CheckRatesRequest.Agent.PrePaymentDeadline) ? CheckRatesRequest.StayDateRange.Start : Convert.ToDateTime(node["EndDate"].InnerText).AddDays(-CheckRatesRequest.Agent.PrePaymentDeadline);
                                CanPenaList.Add(CanpnlType);
                                CancelPolicy.getCancelPolicyDeadLine(ref canPenalty, CheckRatesRequest.Agent, CanStartDate, CheckRatesRequest.StayDateRange.Start <= Convert.ToDateTime(node["EndDate"].InnerText) ? CheckRatesRequest.StayDateRange.Start : Convert.ToDateTime(node["EndDate"].InnerText), traceid, "TotalStay", ref CPenaltyFinal);
                                
                                recent++;
                            }
                        }
                        #region If cancellation policy is blank
                        else
                        {

                            // Without cancellation nodes, a single penalty of the full converted
                            // total applies from today until the day before arrival, and today
                            // becomes the supplier deadline.
                            CanpnlType = new CancelPenaltyType();
                            AmntPercentType = new AmountPercentType();
                            AmntPercentType.Amount = Math.Round(Convert.ToDecimal(checkRateshotel.TotalAmount),2);
                            AmntPercentType.BasisType = AmountPercentTypeBasisType.Amount;
                            CanpnlType.AmountPercent = AmntPercentType;
                            CanpnlType.Start = DateTime.Now.Date;
                            CanpnlType.End = CheckRatesRequest.StayDateRange.Start.Date.AddDays(-1);
                            CanPenaList.Add(CanpnlType);
                            supplierdeadline = DateTime.Now.ToString("yyyy-MM-dd");
                            CancelPolicy.getDefaultCancelPolicy(ref CP, CheckRatesRequest.StayDateRange.End);
                        }
                        #endregion
                        List<CancelPenaltyType> CPenaltyNew = new List<CancelPenaltyType>();
                        // Merges neighbouring penalties. An equal amount extends the previous
                        // window's End. A different amount starts a new window when its dates are
                        // not empty or it is the last entry; otherwise its Start moves to the next
                        // entry. Example: 50 (1st–5th), 50 (5th–8th), 100 (8th–10th) becomes 50
                        // (1st–8th), 100 (8th–10th).
                        for (int i = 0; i < CanPenaList.Count; i++)
                        {
                            if (i == 0)
                            {
                                CPenaltyNew.Add(CanPenaList[i]);
                            }
                            else
                            {
                                if (CanPenaList[i].AmountPercent.Amount != CPenaltyNew[CPenaltyNew.Count - 1].AmountPercent.Amount)
                                {
                                    if (CanPenaList[i].Start.Date < CanPenaList[i].End.Date || i == CanPenaList.Count - 1)
                                    {
                                        CanPenaList[i].End = CanPenaList[i].End;
                                        CPenaltyNew.Add(CanPenaList[i]);
                                    }
                                    else
                                    {
                                        // Reached only when i is not the last index, so i + 1
                                        // always exists.
                                        CanPenaList[i + 1].Start = CanPenaList[i].Start;
                                    }
                                }
                                else
                                {
                                    CPenaltyNew[CPenaltyNew.Count - 1].End = CanPenaList[i].End;
                                }

                            }
                        }
                        CanPenaList.Clear();
                        CanPenaList = CPenaltyNew;
                       
                        CancelPenaltiesType CanPenaContainer = new CancelPenaltiesType();
                        if (CanPenaList != null && CanPenaList.Count > 0)
                        {
                            // Zero-amount windows are dropped only after merging, so they still
                            // split windows of differing amounts.
                            CanPenaList = CanPenaList.Where(o => o.AmountPercent.Amount != 0).ToList();
                            CanPenaContainer.CancelPenalties = CanPenaList.ToArray();
                        }
                        checkRateshotel.CancelPolicies = CanPenaContainer;
                        if (!string.IsNullOrEmpty(supplierdeadline))
                        {
                            try
                            {
                                #region save in DB
                                // Loads the room list Price stored for this trace id, to attach
                                // the policy to the chosen room and record the deadline.
                                string pSearchRS = Audit.FetchHotelXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.TotalStay, "");
                                var RoomRS = Common.Deserialize<HotelRoomRS>(pSearchRS);
                                for (int i = 0; i < RoomRS.RoomTypes.Count(); i++)
                                {
                                    // The chosen room is found by exact RoomTypeCode match; only
                                    // the first match is updated.
                                    if (CheckRatesRequest.Accommodation.RoomTypeCode == RoomRS.RoomTypes[i].RoomTypeCode)
                                    {
                                        RoomRS.RoomTypes[i].CancelPolicies = CanPenaContainer;
                                        // The last '|' part decodes to
                                        // "total|currency|supplierdeadline". When its total text
                                        // differs from the rate-checked TotalAmount, the stored
                                        // room price is replaced.
                                        if (checkRateshotel.TotalAmount != EncryptDecryptData.Decode(CheckRatesRequest.Accommodation.RoomTypeCode.Split('|')[CheckRatesRequest.Accommodation.RoomTypeCode.Split('|').Length - 1]).Split('|')[0])
                                        {
                                            RoomRS.RoomTypes[i].TotalPrice = Math.Round(Convert.ToDecimal(checkRateshotel.TotalAmount), 2);
                                        }
                                        break;
                                    }
                                }
                                // For the chosen room only, the "supplierdeadline" placeholder in
                                // the encoded info is replaced by the deadline in yyyy-MM-dd form
                                // and re-encoded; other rooms keep their codes.
                                RoomRS.RoomTypes = RoomRS.RoomTypes.Select(c =>
                                {
                                    c.RoomTypeCode = CheckRatesRequest.Accommodation.RoomTypeCode == c.RoomTypeCode ? c.RoomTypeCode.Replace(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1], EncryptDecryptData.Encode(EncryptDecryptData.Decode(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1]).Replace("supplierdeadline", (supplierdeadline != "" ? supplierdeadline : DateTime.Now.ToString("yyyy-MM-dd"))))) : c.RoomTypeCode;
                                    return c;
                                }).ToArray();

                                // The room list is re-saved under the same key, without the UTF-16
                                // declaration that Serialize puts in front.
                                Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.TotalStay, Common.Serialize<HotelRoomRS>(RoomRS).Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", ""), "");
                                #endregion
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
                            }
                        }
                        #endregion
                        checkRateshotel.Status = "Success";
                    }
                        catch (Exception ex)
                        {
                            // An exception inside the success branch returns its message as the
                            // status, in place of "Fail".
                            checkRateshotel.Status = ex.Message;

                            Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
                        }
                }
                checkRatesHotelRS = Common.Serialize<CheckRatesRS>(checkRateshotel);
            }
            catch (Exception ex)
            {
                // When even the document fails to load, the caller gets the bare exception
                // message, not serialized XML.
                checkRatesHotelRS = ex.Message;
                Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
            }
            return checkRatesHotelRS;
        }
        #endregion

        #region Book
        /// <summary>
        /// TotalStay Call Book Method
        /// </summary>
        /// <param name="BookRequest">Book Request</param>
        /// <returns>Book Response</returns>
        public string Book(HotelBookRQ BookRequest)
        {
            // Books the rate-checked room. It builds a BookRequest from the stored prebook reply,
            // posts it only when live booking is switched on in configuration, and returns a
            // serialized HotelBookRS. isBooked goes into the booking detail record.
            string hotelBookRS = string.Empty;
            bool isBooked = false;
            string pBookingRS = string.Empty;
            string searchhRS = string.Empty;
            string prebookRS = string.Empty;
            traceid = BookRequest.TraceId;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string brqXml = string.Empty;

                try
                {
                    #region RecieveXml
                    // Needs the CheckRates_RS file from CheckRates under the same trace id;
                    // without it, building the request fails and is logged.
                    prebookRS = Audit.FetchHotelXml("TS/Booking/CheckRates_RS_" + traceid, "");
                    // Returns an empty string when the prebook reply was not successful or had no
                    // PreBookingToken.
                    brqXml = GetBookingRQ(BookRequest, prebookRS);
                    if (!string.IsNullOrEmpty(brqXml)) Audit.SaveXml("TS/Booking/RQ_" + traceid, HideCredentials(brqXml), "");
                    else Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "Request Not Generated", "Request Not Generated", "TotalStay", false);

                    #endregion
                }
                catch (Exception ex)
                {
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "TotalStay", false);
                }

                // The supplier is called only when a request exists and the IsBookingLive setting
                // is exactly "1". Otherwise the failure branch runs and an empty string is
                // returned.
                if (brqXml != string.Empty && Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["IsBookingLive"]) == "1" && !string.IsNullOrEmpty(brqXml) && GetSupplierRS("Data=" + brqXml, ref pBookingRS))
                {
                    try
                    {
                        // isBooked becomes true only when the reply holds a booking reference and
                        // the cancellation parse finished.
                        hotelBookRS = GetBookingRS(pBookingRS, prebookRS, BookRequest, ref isBooked);
                        Audit.Add(traceid, EventType.Book.ToString(), "successfull supplier interation", string.Empty, "TotalStay", true, HideCredentials(brqXml), pBookingRS, 0, 0);
                        // Stores the full exchange, with the password masked, under the file
                        // booking id for later lookup.
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "TotalStay", BookRequest.Agent.UserName, isBooked.ToString(), HideCredentials(brqXml), pBookingRS, Common.Serialize<HotelBookRQ>(BookRequest), hotelBookRS, "TotalStay");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.Book.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "TotalStay", false, HideCredentials(brqXml), "", 0, 0);
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "exception while parsing booking response: Exception- " + ex.Message, ex.ToString() + " | Request:-" + HideCredentials(brqXml), "TotalStay", false);
                    }
                }
                else
                {
                    Audit.Add(traceid, EventType.Book.ToString(), "exception while supplier booking interation", string.Empty, "TotalStay", false, HideCredentials(brqXml), pBookingRS, 0, 0);
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "exception while supplier booking interation", "Request:-" + HideCredentials(brqXml) + " Response:-" + pBookingRS, "TotalStay", false);
                }
                // The booking reply is stored in every case, empty when no call was made.
                Audit.SaveXml("TS/Booking/RS_" + traceid, pBookingRS, "");

            }
            else Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "Credentials Not Found", "", "TotalStay", false);
            return hotelBookRS;

        }

        /// <summary>
        /// TotalStay Build Book Request
        /// </summary>
        /// <param name="BookRequest">Book Request Object</param>
        /// <returns>Book Request</returns>
        private string GetBookingRQ(HotelBookRQ BookRequest, string prebookRS)
        {
            // Builds the BookRequest by string concatenation, escaping each value through XmlText.
            // It needs a successful prebook reply with a PreBookingToken; without one it returns
            // an empty string.
            StringBuilder bookingRq = new StringBuilder();
            string PreBookingToken = string.Empty;
            XmlDocument prebookRSxml = new XmlDocument();
            // An empty or malformed prebook text throws here, and Book records that in its booking
            // log.
            prebookRSxml.LoadXml(prebookRS);

            #region BookingRQNode
            if (prebookRSxml != null)
            {
                XmlNode Success = prebookRSxml.SelectSingleNode("PreBookResponse/ReturnStatus");
                if (Success != null && Convert.ToBoolean(Success.InnerText))
                    PreBookingToken = prebookRSxml.SelectSingleNode(@"PreBookResponse/PreBookingToken").InnerText;
                if (!string.IsNullOrEmpty(PreBookingToken))
                {
                    string[] rommTyps = BookRequest.Accommodation.RoomTypeCode.Split('^');
                    string[] cancode = rommTyps[0].Split('|');
                    bookingRq.Append("<?xml version='1.0' encoding='utf-8'?>");
                    bookingRq.Append("<BookRequest>");
                    #region LoginDetail
                    bookingRq.Append("<LoginDetails>");
                    bookingRq.Append("<Login>" + XmlText(_userName) + "</Login>");
                    bookingRq.Append("<Password>" + XmlText(_password) + "</Password>");
                    bookingRq.Append("<Locale>EN</Locale>");
                    bookingRq.Append("<CurrencyID>" + (string.IsNullOrEmpty(GetCurrencyId(BookRequest.GeneralInfo.RequestedCurrency)) ? "1" : GetCurrencyId(BookRequest.GeneralInfo.RequestedCurrency)) + "</CurrencyID>");
                    bookingRq.Append("</LoginDetails>");
                    #endregion
                    #region BookingDetails
                    bookingRq.Append("<BookingDetails>");
                    RoomInfo[] rooms = BookRequest.Rooms;
                    
                    // The property id comes from part 5 of the first room code segment, as in
                    // CheckRatesRQ.
                    bookingRq.Append("<PropertyID>" + XmlText(cancode[5]) + "</PropertyID>");
                    bookingRq.Append("<PreBookingToken>" + XmlText(PreBookingToken) + "</PreBookingToken>");
                    bookingRq.Append("<ArrivalDate>" + BookRequest.StayDateRange.Start.ToString("yyyy-MM-dd") + "</ArrivalDate>");
                    bookingRq.Append("<Duration>" + (BookRequest.StayDateRange.End - BookRequest.StayDateRange.Start).TotalDays.ToString() + "</Duration>");
                    // The lead guest is the first adult of the first room, with dots removed from
                    // the title. Example: "Mr." becomes "Mr".
                    bookingRq.Append("<LeadGuestTitle>" + XmlText(BookRequest.Rooms[0].Adults[0].Title.Replace(".", "")) + "</LeadGuestTitle>");
                    bookingRq.Append("<LeadGuestFirstName>" + XmlText(BookRequest.Rooms[0].Adults[0].FirstName) + "</LeadGuestFirstName>");
                    bookingRq.Append("<LeadGuestLastName>" + XmlText(BookRequest.Rooms[0].Adults[0].LastName) + "</LeadGuestLastName>");
                    // The trace id is sent as the trade reference so the supplier booking can be
                    // matched to this request.
                    bookingRq.Append("<TradeReference>" + XmlText(traceid) + "</TradeReference>");
                    bookingRq.Append("<Request>" + XmlText(BookRequest.Remarks) + "</Request>");
                    #region RoomBooking
                    bookingRq.Append("<RoomBookings>");
                    int index = 0;
                    // Rooms are matched to code segments by position, like the rate-check request;
                    // each room lists all of its adults and then any children as guests.
                    foreach (RoomInfo room in BookRequest.Rooms)
                    {
                        cancode = rommTyps[index].Split('|');
                        bookingRq.Append("<RoomBooking>");
                        bookingRq.Append("<PropertyRoomTypeID>" + XmlText(cancode[0]) + "</PropertyRoomTypeID>");
                        if(cancode.Length > 1 && !string.IsNullOrEmpty(cancode[1]))
                        bookingRq.Append("<BookingToken>" + XmlText(cancode[1]) + "</BookingToken>");
                        bookingRq.Append("<MealBasisID>" + XmlText(cancode[3]) + "</MealBasisID>");
                        bookingRq.Append("<Adults>" + room.TotalAdult.ToString() + "</Adults>");
                        bookingRq.Append("<Children>" + room.TotalChild.ToString() + "</Children>");
                        bookingRq.Append("<Infants>0</Infants>");
                        bookingRq.Append("<Guests>");
                        foreach (Paxinfo adult in room.Adults)
                        {
                            bookingRq.Append("<Guest>");
                            bookingRq.Append("<Type>Adult</Type>");
                            bookingRq.Append("<Title>" + XmlText(adult.Title.Replace(".", "")) + "</Title>");
                            bookingRq.Append("<FirstName>" + XmlText(adult.FirstName) + "</FirstName>");
                            bookingRq.Append("<LastName>" + XmlText(adult.LastName) + "</LastName>");
                            bookingRq.Append("</Guest>");
                        }
                        if (room.Childs != null)
                        {
                            foreach (Paxinfo child in room.Childs)
                            {
                                bookingRq.Append("<Guest>");
                                bookingRq.Append("<Type>Child</Type>");
                                // Child guests also carry their age, converted to text before
                                // escaping.
                                bookingRq.Append("<Age>" + XmlText(Convert.ToString(child.Age)) + "</Age>");
                                bookingRq.Append("<Title>" + XmlText(child.Title.Replace(".", "")) + "</Title>");
                                bookingRq.Append("<FirstName>" + XmlText(child.FirstName) + "</FirstName>");
                                bookingRq.Append("<LastName>" + XmlText(child.LastName) + "</LastName>");
                                bookingRq.Append("</Guest>");
                            }
                        }
                        bookingRq.Append("</Guests>");
                        bookingRq.Append("</RoomBooking>");
                        index++;
                    }
                    bookingRq.Append("</RoomBookings>");
                    #endregion
                    bookingRq.Append("</BookingDetails>");
                    #endregion
                    bookingRq.Append("</BookRequest>");
                }
            }
            #endregion
            return bookingRq.ToString();
        }
        /// <summary>
        ///  TotalStay Get Book Response Method
        /// </summary>
        /// <param name="BookingRS">Book Response</param>
        /// <param name="prebookingRS">prebook Request</param>
        /// <param name="BookingRQ">Book Request</param>
        /// <param name="status">return status</param>
        /// <returns>Get Book Response</returns>
        private string GetBookingRS(string BookingRS, string prebookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            // Turns the booking reply into a HotelBookRS. Success is judged only by the presence
            // of a BookingReference, whose text becomes SupplierRef. Cancellation policies are
            // rebuilt from the stored prebook reply, not the booking reply.
            string getBookRS = string.Empty;
            try
            {
                var BookingRSxlm = new XmlDocument();
                // An empty reply leaves an empty document, so the reference is missing and the
                // status stays "Fail".
                if (!string.IsNullOrEmpty(BookingRS))
                    BookingRSxlm.LoadXml(BookingRS);
                HotelBookRS objBookingHotelRS = new HotelBookRS();
                XmlNode Success = BookingRSxlm.SelectSingleNode("BookResponse/BookingReference");
                XmlNode BookingReference = BookingRSxlm.SelectSingleNode("BookResponse/BookingReference");
                objBookingHotelRS.Status = "Fail";
                objBookingHotelRS.FileBookingId = BookingRQ.FileBookingId;
                if (Success != null)
                {
                    try
                    {
                        objBookingHotelRS.SupplierRef = Success.InnerText;
                        #region Cancellation
                        // The document is reloaded with the prebook reply, because cancellation
                        // windows and the total come from there.
                        BookingRSxlm = new XmlDocument();
                        BookingRSxlm.LoadXml(prebookingRS);
                        if (string.IsNullOrEmpty(GetCurrencyId(BookingRQ.GeneralInfo.RequestedCurrency)))
                            ConversionRate = BookingRQ.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                        
                        CancelPenaltiesType CP = new CancelPenaltiesType();
                        XmlNodeList cnc = BookingRSxlm.SelectNodes("PreBookResponse/Cancellations/Cancellation");
                        List<CancelPenaltyType> CanPenaList = new List<CancelPenaltyType>();
                        CancelPenaltyType CanpnlType = new CancelPenaltyType();
                        AmountPercentType AmntPercentType = new AmountPercentType();
                        if (cnc != null && cnc.Count > 0)
                        {
                            List<CancelPenaltyType> CPenaltyFinal = new List<CancelPenaltyType>();
                            int recent = 0;
                            foreach (XmlNode node in cnc)
                            {
                                CanpnlType = new CancelPenaltyType();
                                AmntPercentType = new AmountPercentType();
                                CancelPenaltyType canPenalty = new CancelPenaltyType();
                                canPenalty.AmountPercent = new AmountPercentType();
                                DateTime CanStartDate = Convert.ToDateTime(node["StartDate"].InnerText);
                                // For entries that are neither first nor last, the deadline
                                // calculation starts at the previous entry's EndDate.
                                if (cnc.Count > 0 && recent > 0 && recent != cnc.Count-1 )
                                CanStartDate = Convert.ToDateTime(cnc[recent-1]["EndDate"].InnerText);
                                canPenalty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(node["Penalty"].InnerText) * ConversionRate,2);
                                canPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.Amount;                               
                                AmntPercentType.Amount = Math.Round(Convert.ToDecimal(node["Penalty"].InnerText) * ConversionRate, 2);
                                AmntPercentType.BasisType = AmountPercentTypeBasisType.Amount;
                                CanpnlType.AmountPercent = AmntPercentType;
                                // The window start is the supplier start minus PrePaymentDeadline
                                // days, clamped to today. Example: the 10th with 3 days gives the
                                // 7th.
                                CanpnlType.Start = Convert.ToDateTime(node["StartDate"].InnerText).AddDays(-BookingRQ.Agent.PrePaymentDeadline) <= DateTime.Now.Date ? DateTime.Now.Date : Convert.ToDateTime(node["StartDate"].InnerText).AddDays(-BookingRQ.Agent.PrePaymentDeadline);
                                // The end is this entry's EndDate shifted by the deadline; unlike
                                // the rate check, it is not capped at arrival.
                                CanpnlType.End = Convert.ToDateTime(cnc[recent]["EndDate"].InnerText).Date.AddDays(-BookingRQ.Agent.PrePaymentDeadline);
                                CanPenaList.Add(CanpnlType);
                                CancelPolicy.getCancelPolicyDeadLine(ref canPenalty, BookingRQ.Agent, CanStartDate, Convert.ToDateTime(node["EndDate"].InnerText) >= BookingRQ.StayDateRange.End ? BookingRQ.StayDateRange.End : Convert.ToDateTime(node["EndDate"].InnerText), traceid, "TotalStay", ref CPenaltyFinal);
                                recent++;
                            }
                            CP.CancelPenalties = CPenaltyFinal.ToArray();
                        }
                        #region If cancellation policy is blank
                        else
                        {

                            CanpnlType = new CancelPenaltyType();
                            AmntPercentType = new AmountPercentType();
                            // Without cancellation nodes, one full-price penalty from today to
                            // arrival is used, converted from the prebook total.
                            AmntPercentType.Amount = Math.Round(Convert.ToDecimal(BookingRSxlm.SelectSingleNode("PreBookResponse/TotalPrice").InnerText) * ConversionRate,2);
                            AmntPercentType.BasisType = AmountPercentTypeBasisType.Amount;
                            CanpnlType.AmountPercent = AmntPercentType;
                            CanpnlType.Start = DateTime.Now.Date;
                            CanpnlType.End = BookingRQ.StayDateRange.Start.Date;
                            CanPenaList.Add(CanpnlType);
                            CancelPolicy.getDefaultCancelPolicy(ref CP, BookingRQ.StayDateRange.End);
                        }
                        #endregion
                        CancelPenaltiesType CanPenaContainer = new CancelPenaltiesType();
                        if (CanPenaList != null && CanPenaList.Count > 0)
                        {
                            // Zero-amount windows are dropped. There is no merging step here, so
                            // each supplier window stays separate.
                            CanPenaList = CanPenaList.Where(o => o.AmountPercent.Amount != 0).ToList();
                            CanPenaContainer.CancelPenalties = CanPenaList.ToArray();

                        }
						#endregion
                        objBookingHotelRS.CancelPolicies = CanPenaContainer;
                        #region remark
                        try
                        {
                            // Customer remarks are echoed into ImportantInfo in bold for display
                            // on the confirmation.
                            if (!string.IsNullOrEmpty(BookingRQ.Remarks)) objBookingHotelRS.ImportantInfo += "<b>Customer Remarks:</b>" + BookingRQ.Remarks + "<br/><br/>";
                        }
                        catch (Exception ex)
                        {
                            Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "TotalStay", false);
                        }
                        #endregion
                        status = true;
                        objBookingHotelRS.Status = "Success";
                    }
                    catch (Exception ex)
                    {
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "TotalStay", false);
                    }
                }
                getBookRS = Common.Serialize<HotelBookRS>(objBookingHotelRS);
            }
            catch (Exception ex)
            {
                Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "TotalStay", false);
            }
            return getBookRS;
        }
        #endregion

        #region Cancel
        /// <summary>
        /// TotalStay Cancel Booking Method
        /// </summary>
        /// <param name="CnclRequest">Cancel Request</param>
        /// <returns>Cancel Response</returns>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            // Cancellation runs in order: a booking retrieval, then credentials, a pre-cancel that
            // returns the cost and token, and the final cancel only when pre-cancel reports
            // "Confirmed". A failed pre-cancel returns the serialized request with its Fail status
            // and message.
            RetrieveBookingRQRS(CancelRequest);
            string cancelQXml = string.Empty;
            string pCancelRS = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    // PreCancelRQRS changes and returns the same request object. Its TraceId now
                    // holds the cancellation token that CancelRQRS sends; the traceid field keeps
                    // the original id.
                    CancelRequest = PreCancelRQRS(CancelRequest);
                    if (CancelRequest.CancelStatus == "Confirmed")
                        pCancelRS = CancelRQRS(CancelRequest);
                    else pCancelRS = Common.Serialize<HotelCancelRQRS>(CancelRequest);
                }
                else Audit.Add(traceid, EventType.Cancel.ToString(), "Credentials Not Found", "", "TotalStay", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                pCancelRS = ex.Message;
                Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
            }
            return pCancelRS;
        }
        #region PreCancel
        /// <summary>
        /// TotalStay Call PreCancel Method
        /// </summary>
        /// <param name="CancelRequest">Cancel Request</param>
        /// <returns>Cancel Response</returns>
        public HotelCancelRQRS PreCancelRQRS(HotelCancelRQRS CancelRequest)
        {
            // Sends a PreCancelRequest for the booking reference. On success it stores the cost,
            // token and confirmed reference on the request and marks it "Confirmed"; on a reported
            // failure it records the supplier's exception text.
            StringBuilder prenclQXml = new StringBuilder();
            string pCancelRS = string.Empty;
            string prencelRS = string.Empty;
            #region RQ
            //PreCancel Request
            prenclQXml.Append("<?xml version='1.0' encoding='utf-8'?>");
            prenclQXml.Append("<PreCancelRequest>");
            #region Login Detail
            prenclQXml.Append("<LoginDetails>");
            prenclQXml.Append("<Login>" + XmlText(_userName) + "</Login>");
            prenclQXml.Append("<Password>" + XmlText(_password) + "</Password>");
            prenclQXml.Append("</LoginDetails>");

            #endregion
            prenclQXml.Append("<BookingReference>" + XmlText(CancelRequest.SupplierRef) + "</BookingReference>");
            prenclQXml.Append("</PreCancelRequest>");

            #endregion
            #region RQ/RS
            // The request is logged with the password masked before sending; the reply is saved
            // only when the post reports success.
            Audit.SaveXml("TS/Cancel/PreRQ_" + traceid, HideCredentials(prenclQXml.ToString()), "");
            if (GetSupplierRS("Data=" + prenclQXml.ToString(), ref pCancelRS))
            {
                try
                {
                    Audit.SaveXml("TS/Cancel/PreRS_" + traceid, pCancelRS, "");
                    XmlDocument cancelRSxlm = new XmlDocument();
                    cancelRSxlm.LoadXml(pCancelRS);
                    HotelCancelRQRS CncelRS = new HotelCancelRQRS();
                    CncelRS.TraceId = CancelRequest.TraceId;
                    // Success must read exactly "true". A missing node throws, is logged, and the
                    // request comes back unchanged.
                    if (cancelRSxlm.SelectSingleNode(@"PreCancelResponse/ReturnStatus/Success").InnerText == "true")
                    {
                        CancelRequest.CancelStatus = "Confirmed";
                        // The cancellation token is carried in TraceId, so the caller must not use
                        // that field as a trace id after this call.
                        CancelRequest.TraceId = cancelRSxlm.SelectSingleNode(@"PreCancelResponse/CancellationToken").InnerText;
                        CancelRequest.CancellationCharge = cancelRSxlm.SelectSingleNode(@"PreCancelResponse/CancellationCost").InnerText;
                        CancelRequest.SupplierRef = cancelRSxlm.SelectSingleNode(@"PreCancelResponse/BookingReference").InnerText;
                    }
                    else
                    {
                        CancelRequest.CancelStatus = "Fail";
                        CancelRequest.ErrorMsg = cancelRSxlm.SelectSingleNode(@"PreCancelResponse/ReturnStatus/Exception").InnerText;
                    }

                }
                catch (Exception ex)
                {

                    Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
                }
            }
            #endregion
            return CancelRequest;

        }
        #endregion
        #region Cancel
        /// <summary>
        /// TotalStay Cancel Request Method
        /// </summary>
        /// <param name="CancelRequest">Cancel Request Object</param>
        /// <returns>Cancel Response</returns>
        public string CancelRQRS(HotelCancelRQRS CancelRequest)
        {
            // Sends the final CancelRequest with the reference, cost and token from pre-cancel. It
            // returns the serialized outcome on a successful post and an empty string when the
            // post fails.
            HotelCancelRQRS objHotelCancelRS = new HotelCancelRQRS();
            StringBuilder CancelRQ = new StringBuilder();
            string pCancelRS = string.Empty;
            string cancelResponse = string.Empty;

            #region Cancel Request
            CancelRQ.Append("<?xml version='1.0' encoding='utf-8'?>");
            CancelRQ.Append("<CancelRequest>");
            #region Login Detail
            CancelRQ.Append("<LoginDetails>");
            CancelRQ.Append("<Login>" + XmlText(_userName) + "</Login>");
            CancelRQ.Append("<Password>" + XmlText(_password) + "</Password>");
            CancelRQ.Append("</LoginDetails>");
            #endregion
            CancelRQ.Append("<BookingReference>" + XmlText(CancelRequest.SupplierRef) + "</BookingReference>");
            CancelRQ.Append("<CancellationCost>" + XmlText(CancelRequest.CancellationCharge) + "</CancellationCost>");
            CancelRQ.Append("<CancellationToken>" + XmlText(CancelRequest.TraceId) + "</CancellationToken>");
            CancelRQ.Append("</CancelRequest>");
            #endregion
            #region Cancel Response
            Audit.SaveXml("TS/Cancel/RQ_" + traceid, HideCredentials(CancelRQ.ToString()), "");
            if (GetSupplierRS("Data=" + CancelRQ.ToString(), ref pCancelRS))
            {
                Audit.SaveXml("TS/Cancel/RS_" + traceid, pCancelRS, "");
                var cancelRSxlm = new XmlDocument();
                cancelRSxlm.LoadXml(pCancelRS);
                XmlNode CanResponse = cancelRSxlm.SelectSingleNode("CancelResponse");
                if (CanResponse != null)
                    objHotelCancelRS.CancelStatus = (CanResponse.SelectSingleNode("ReturnStatus/Success").InnerText == "true" ? "Confirmed" : "Fail");
                cancelResponse = Common.Serialize<HotelCancelRQRS>(objHotelCancelRS);
            }
            else
            {
                // These values are set on the object but not serialized, so the caller receives an
                // empty string.
                objHotelCancelRS.CancelStatus = "Fail";
                objHotelCancelRS.ErrorMsg = pCancelRS;
            }
            #endregion
            return cancelResponse;
        }
        #endregion
        #endregion
        #region RetrieveBookingRQRS
        /// <summary>
        /// TotalStay Call Retrieve Booking Method
        /// </summary>
        /// <param name="CnclRequest">Cancel Request</param>
        /// <returns>Cancel Response</returns>
        public string RetrieveBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            // Loads credentials and returns the raw retrieve reply, or an exception message;
            // nothing is parsed here.
            string rereieveBookingRequest = string.Empty;
            string pCancelRS = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                    pCancelRS = RetrieveRQRS(CancelRequest);
                else Audit.Add(traceid, EventType.Cancel.ToString(), "Credentials Not Found", "", "TotalStay", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                pCancelRS = ex.Message;
                Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
            }
            return pCancelRS;
        }
        #region Rprecanel
        /// <summary>
        /// TotalStay Cancelled Booking Successful Method
        /// </summary>
        /// <param name="CancelRequest">Cancel Request Object</param>
        /// <returns>Cancelled Successfil Response</returns>
        public HotelCancelRQRS PreRetrieveRQRS(HotelCancelRQRS CancelRequest)
        {
            // Sends the same PreCancelRequest as PreCancelRQRS and handles the reply the same way,
            // writing to the same PreRQ_ and PreRS_ audit keys.
            StringBuilder prenclQXml = new StringBuilder();
            string pCancelRS = string.Empty;
            string prencelRS = string.Empty;
            #region RQ
            //PreCancel Request
            prenclQXml.Append("<?xml version='1.0' encoding='utf-8'?>");
            prenclQXml.Append("<PreCancelRequest>");
            #region Login Detail
            prenclQXml.Append("<LoginDetails>");
            prenclQXml.Append("<Login>" + XmlText(_userName) + "</Login>");
            prenclQXml.Append("<Password>" + XmlText(_password) + "</Password>");
            prenclQXml.Append("</LoginDetails>");

            #endregion
            prenclQXml.Append("<BookingReference>" + XmlText(CancelRequest.SupplierRef) + "</BookingReference>");
            prenclQXml.Append("</PreCancelRequest>");

            #endregion
            #region RQ/RS
            Audit.SaveXml("TS/Cancel/PreRQ_" + traceid, HideCredentials(prenclQXml.ToString()), "");
            if (GetSupplierRS("Data=" + prenclQXml.ToString(), ref pCancelRS))
            {
                try
                {
                    Audit.SaveXml("TS/Cancel/PreRS_" + traceid, pCancelRS, "");
                    XmlDocument cancelRSxlm = new XmlDocument();
                    cancelRSxlm.LoadXml(pCancelRS);
                    HotelCancelRQRS CncelRS = new HotelCancelRQRS();
                    CncelRS.TraceId = CancelRequest.TraceId;
                    // Same rule as the pre-cancel: the success text must be exactly "true", and
                    // the token then replaces TraceId.
                    if (cancelRSxlm.SelectSingleNode(@"PreCancelResponse/ReturnStatus/Success").InnerText == "true")
                    {
                        CancelRequest.CancelStatus = "Confirmed";
                        CancelRequest.TraceId = cancelRSxlm.SelectSingleNode(@"PreCancelResponse/CancellationToken").InnerText;
                        CancelRequest.CancellationCharge = cancelRSxlm.SelectSingleNode(@"PreCancelResponse/CancellationCost").InnerText;
                        CancelRequest.SupplierRef = cancelRSxlm.SelectSingleNode(@"PreCancelResponse/BookingReference").InnerText;
                    }
                    else
                    {
                        CancelRequest.CancelStatus = "Fail";
                        CancelRequest.ErrorMsg = cancelRSxlm.SelectSingleNode(@"PreCancelResponse/ReturnStatus/Exception").InnerText;
                    }

                }
                catch (Exception ex)
                {

                    Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "TotalStay", false, "", "", 0, 0);
                }
            }
            #endregion
            return CancelRequest;

        }
        #endregion
        #region Retrieve
        /// <summary>
        /// TotalStay Retrieve Request
        /// </summary>
        /// <param name="CancelRequest">Retrieve Request Object</param>
        /// <returns>Retrieve Request</returns>
        public string RetrieveRQRS(HotelCancelRQRS CancelRequest)
        {
            // Sends a BookingRequest for the booking reference and returns the reply text whatever
            // its status. On a transport error, GetSupplierRS has already put a serialized error
            // into it.
            StringBuilder CancelRQ = new StringBuilder();
            string pCancelRS = string.Empty;

            #region Retrieve Request
            CancelRQ.Append("<?xml version='1.0' encoding='utf-8'?>");
            CancelRQ.Append("<BookingRequest>");
            #region Login Detail
            CancelRQ.Append("<LoginDetails>");
            CancelRQ.Append("<Login>" + XmlText(_userName) + "</Login>");
            CancelRQ.Append("<Password>" + XmlText(_password) + "</Password>");
            CancelRQ.Append("</LoginDetails>");
            #endregion
            CancelRQ.Append("<BookingReference>" + XmlText(CancelRequest.SupplierRef) + "</BookingReference>");
            CancelRQ.Append("</BookingRequest>");
            #endregion
            #region Cancel Response
            // The success flag from GetSupplierRS is ignored, so a reply without a success marker
            // is still returned as is.
            GetSupplierRS("Data=" + CancelRQ.ToString(), ref pCancelRS);
            #endregion
            return pCancelRS.ToString();
        }
        #endregion
        #endregion

        #endregion

        #region HelperMethods
        /// <summary>
        /// Maps supplier currency ids back to display names; an id not listed returns an empty
        /// string.
        /// </summary>
        private string GetCurrencyCode(string pCurrencyId)
        {
            string CurrencyCode = string.Empty;
            switch (pCurrencyId)
            {
                case "1":
                    CurrencyCode = "Sterling";
                    break;
                case "2":
                    CurrencyCode = "USD";
                    break;
                case "3":
                    CurrencyCode = "Eur";
                    break;
                case "4":
                    CurrencyCode = "Canadian Dollars";
                    break;
                case "5":
                    CurrencyCode = "Australian Dollars";
                    break;
                case "6":
                    CurrencyCode = "Swiss Francs";
                    break;
                case "7":
                    CurrencyCode = "Danish Kroner";
                    break;
                case "8":
                    CurrencyCode = "Japanese Yen";
                    break;
                case "9":
                    CurrencyCode = "Norwegian Kroner";
                    break;
                case "10":
                    CurrencyCode = "New Zealand Dollars";
                    break;
                case "12":
                    CurrencyCode = "Swedish Kroner";
                    break;
                case "13":
                    CurrencyCode = "Singapore Dollars";
                    break;
                case "15":
                    CurrencyCode = "S. African Rand";
                    break;
                case "18":
                    CurrencyCode = "Malaysian Ringgits";
                    break;
                case "19":
                    CurrencyCode = "Thai Baht";
                    break;
                case "21":
                    CurrencyCode = "Hong Kong Dollar";
                    break;
                case "22":
                    CurrencyCode = "Brazilian Real";
                    break;
                case "23":
                    CurrencyCode = "Icelandic Krona";
                    break;
                case "24":
                    CurrencyCode = "Polish Zloty";
                    break;
                case "36":
                    CurrencyCode = "Indonesian Rupiah";
                    break;
            }
            return CurrencyCode;
        }
        private string GetCurrencyId(string pCurrencyCode)
        {
            // Maps currency codes or names to supplier ids, matching case exactly. Example: "EUR"
            // and "Euro" give "3", while "eur" or "INR" give an empty string, which makes requests
            // send CurrencyID 1 and parsers apply the GBP factor.
            string CurrencyId = string.Empty;
            switch (pCurrencyCode)
            {
                case "GBP":
                    CurrencyId = "1";
                    break;
                case "USD":
                    CurrencyId = "2";
                    break;
                case "EUR":
                case "Euro":
                    CurrencyId = "3";
                    break;
                case "Canadian Dollars":
                case "CAD":
                    CurrencyId = "4";
                    break;
                case "AUD":
                case "Australian Dollars":
                    CurrencyId = "5";
                    break;
                case "CHF":
                case "Swiss Francs":
                    CurrencyId = "6";
                    break;
                case "Danish Kroner":
                case "DKK":
                    CurrencyId = "7";
                    break;
                case "Japanese Yen":
                    CurrencyId = "8";
                    break;
                case "Norwegian Kroner":
                    CurrencyId = "9";
                    break;
                case "NZD":
                    CurrencyId = "10";
                    break;
                case "Swedish Kroner":
                    CurrencyId = "12";
                    break;
                case "Singapore Dollars":
                    CurrencyId = "13";
                    break;
                case "S. African Rand":
                    CurrencyId = "15";
                    break;
                case "Malaysian Ringgits":
                    CurrencyId = "18";
                    break;
                case "THB":
                case "Thai Baht":
                    CurrencyId = "19";
                    break;
                case "Hong Kong Dollar":
                    CurrencyId = "21";
                    break;
                case "Brazilian Real":
                    CurrencyId = "22";
                    break;
                case "Icelandic Krona":
                    CurrencyId = "23";
                    break;
                case "Polish Zloty":
                    CurrencyId = "24";
                    break;
                case "Indonesian Rupiah":
                    CurrencyId = "36";
                    break;
            }
            return CurrencyId;
        }
        /// <summary>
        /// TotalStay Get Star Rating Id
        /// </summary>
        /// <param name="Rating">Hotel Rating</param>
        /// <returns> Star Rating Id</returns>
        public string StarRatingId(string Rating)
        {
            // Turns supplier ratings into whole star values. Only "N.0" and "N+" for 1 to 5 are
            // known; anything else, such as "3.5", gives an empty string.
            string StarRatingId = "";
            switch (Rating)
            {
                case "1.0":
                case "1+":
                    StarRatingId = "1";
                    break;
                case "2.0":
                case "2+":
                    StarRatingId = "2";
                    break;
                case "3.0":
                case "3+":
                    StarRatingId = "3";
                    break;
                case "4.0":
                case "4+":
                    StarRatingId = "4";
                    break;
                case "5.0":
                case "5+":
                    StarRatingId = "5";
                    break;
                default:
                    StarRatingId = String.Empty;
                    break;
            }
            return StarRatingId;
        }
        /// <summary>
        ///  TotalStay Get Supplier Response Method
        /// </summary>
        /// <param name="pRequest">string Request</param>
        /// <param name="pSearchRS">string Response</param>
        /// <returns>Supplier Response</returns>
        private bool GetSupplierRS(string pRequest, ref string pSearchRS)
        {
            // Posts the form body and reads the whole reply. It returns true only when the reply
            // contains the exact text "<Success>true</Success>". On an exception, the out text
            // becomes a serialized error and the result is false.
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(HotelActionURL));
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";
                // Compression is requested, but only a gzip Content-Encoding is unpacked below;
                // any other encoding is read as plain text.
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                byte[] byteArray = Encoding.UTF8.GetBytes(pRequest);
                // Timeout is 3,600,000 ms, one hour, so a stalled supplier blocks the calling
                // thread that long.
                request.Timeout = 3600000;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(byteArray, 0, byteArray.Length);
                    stream.Close();
                }
                using (HttpWebResponse WebResponse = (HttpWebResponse)request.GetResponse())
                {

                    StreamReader stOut;
                    if (WebResponse.Headers.Get("Content-Encoding") != null && WebResponse.Headers.Get("Content-Encoding").ToLower() == "gzip")
                        stOut = new StreamReader(new System.IO.Compression.GZipStream(WebResponse.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress));
                    else
                        stOut = new StreamReader(WebResponse.GetResponseStream());

                    pSearchRS = stOut.ReadToEnd();
                    // A plain substring test, so any reply without that exact marker counts as
                    // failed even when the text was received.
                    if (!pSearchRS.Contains("<Success>true</Success>"))
                        return false;
                }
            }
            catch (Exception ex)
            {
                pSearchRS = Audit.SerializeError(ex.Message, traceid);
                return false;
            }
            return true;
        }

        /// <summary>
        ///  TotalStay Credentials
        ///  _userName and _password
        /// </summary>
        /// <param name="AgentSupplierMapping">Supplier Mapping</param>
        /// <returns>Getting Credentials</returns>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            // Loads the user name and password for supplier code "TOT" into the instance fields
            // through ref arguments; the extra field is discarded.
            string miscellaneousField = string.Empty;
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref miscellaneousField, traceid, "TOT",true);
        }

        /// <summary>
        ///  Hides the password of a supplier request before it is logged
        /// </summary>
        /// <param name="request">supplier request</param>
        /// <returns>request without password</returns>
        private static string XmlText(string value)
        {
            // Escapes the XML special characters in a value via SecurityElement.Escape; null stays
            // null, so concatenation adds nothing for it.
            return value == null ? null : System.Security.SecurityElement.Escape(value);
        }

        /// <summary>
        /// Replaces the content of every Password element with "****" before a request is logged.
        /// The non-greedy pattern handles several elements, and Singleline mode lets a value span
        /// lines.
        /// </summary>
        private string HideCredentials(string request)
        {
            if (string.IsNullOrEmpty(request)) return request;
            return Regex.Replace(request, "<Password>.*?</Password>", "<Password>****</Password>", RegexOptions.Singleline);
        }

        /// <summary>
        ///  TotalStay Encode data
        /// </summary>
        /// <param name="total">total</param>
        /// <param name="currency">currency</param>
        /// <returns>Encoding Result</returns>
        private string GetInfo(string total, string currency)
        {
            // Encodes "total|currency|supplierdeadline". The literal placeholder is later swapped
            // for the real deadline date by CheckRatesRS.
            return HotelBookingEngine.EncryptDecryptData.Encode(total + "|" + currency + "|supplierdeadline");
        }
        private string GetRoomTypeCode(string code, string sup_Date)
        {
            // For each '^' segment, keeps every '|' part but the last. It then appends the
            // re-encoded decoding of part 6, with the deadline placeholder replaced by sup_Date,
            // and rejoins the segments with '^'.
            string result = string.Empty;
            string codeWithoutInfo = string.Empty;
            string[] roomtype = code.Split('^');
            for (int i = 0; i < roomtype.Length; i++)
            {
                codeWithoutInfo = string.Empty;
                string[] codeParts = roomtype[i].Split('|');
                for (int j = 0; j < codeParts.Length - 1; j++)
                {
                    codeWithoutInfo += (string.IsNullOrEmpty(codeWithoutInfo) ? "" : "|") + codeParts[j];
                }

                result += (string.IsNullOrEmpty(result) ? "" : "^") + codeWithoutInfo + "|" + EncryptDecryptData.Encode(EncryptDecryptData.Decode(roomtype[i].Split('|')[6]).Replace("supplierdeadline", sup_Date));

            }
            return result;
        }
        #endregion
    }
}
