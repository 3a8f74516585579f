namespace HotelSources
{
    #region NameSpaces
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading.Tasks;
    using System.Xml;
    using System.Xml.Serialization;
    using Authenticate;
    using Core;
    using HotelBookingEngine;
    using static Core.Audit;
    using static Core.Common;
    using System.Configuration;
    #endregion NameSpaces
    /// <summary>
    /// Holds per-call state in instance fields rather than passing it along, so every helper reads
    /// whatever the most recent entry point on this instance stored: the request, the trace id, the
    /// credentials and the conversion rate.
    /// </summary>
    public class DOTW : IHotel
    {
        #region VirtualVariables

        /// <summary>
        /// Set by Search and Price and read by GetSearchRQ, GetSearchRS, GetPriceRQ, GetRoomRS and
        /// GetRoomCombination. CheckRates, Book and the cancel path never set it and use their own
        /// request objects instead. GetSearchRS and GetRoomRS also write the cached static hotel
        /// data back into it through dsHotelData.
        /// </summary>
        HotelSearchRQ _searchRequest;
        /// <summary>
        /// The credentials of this instance's call, loaded by getCredentials on each public entry
        /// point.
        /// </summary>
        public string _userName = string.Empty;
        /// <summary>
        /// Holds the plain password that getCredentials returns; each request builder hashes it
        /// with MD5 and sends only the lowercase hex digest, which MaskPassword later replaces
        /// before anything is logged.
        /// </summary>
        public string _password = string.Empty;
        public string _ClientId = string.Empty;

        /// <summary>
        /// Key suffix for every Audit file name and log entry. Search_Filter, BookingItineraryRQ
        /// and BookingConfirm read saved replies back by this value, so they only find them when
        /// the earlier call was made with the same trace id.
        /// </summary>
        string traceid=String.Empty;

        /// <summary>
        /// Multiplier from the supplier's GBP prices to the requested currency. It starts at one,
        /// so prices pass through unchanged for GBP requests, and the parsers replace it with the
        /// GBP conversion factor otherwise. For example, a factor of 1.25 turns a total of 100.00
        /// into 125.00. Once replaced, it keeps that value for the rest of the instance's life.
        /// </summary>
        decimal ConversionRate = decimal.One;

        #endregion VirtualVariables

        #region VirtualUrl
        /// <summary>
        /// Read once when the class is first used; the literal is only the fallback for a missing
        /// DOTWUrl app setting. GetSupplierRS posts every request to this single address.
        /// </summary>
        public static string HotelActionURL = ConfigurationManager.AppSettings["DOTWUrl"] ?? "https://us.dotwconnect.com/gatewayV4.dotw/";
        #endregion VirtualUrl

        #region Hotel Search 
        /// <summary>
        /// Appends priced stays to the caller's response, which may already hold results from other
        /// sources. An empty MealType means a fresh search: requests are built, posted, saved and
        /// parsed. A non-empty MealType means a filter on an earlier search, and Search_Filter
        /// re-parses the saved reply without a supplier call. All exceptions are logged through
        /// Audit and never reach the caller, so a failure shows only as no added stays.
        /// </summary>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {
                // Fills _userName, _password and _ClientId; when it returns false no request is
                // built and only a log entry is written.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    string SearchRequest = String.Empty;
                    string SearchResponse = String.Empty;
                    // SupplierCount totals the hotel nodes the supplier returned, and ParseCount
                    // the stays actually added after filtering; both go into the audit record.
                    int SupplierCount = 0;
                    int ParseCount = 0;
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    // A meal type is only present when the caller narrows an earlier result, so
                    // this branch is the only one that talks to the supplier.
                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType))
                    {
                        #region generate search request
                        try
                        {

                            // A comma-separated city code, such as two codes joined by a comma,
                            // produces one searchhotels request per code, each built by
                            // GetSearchRQ with that single code in its city element.
                            if (pSearchRequest.Request.HotelCity.DOTWCode.Contains(","))
                            {
                                string ResponseXml = string.Empty;
                                string RequestXml = string.Empty;
                                // Results from all cities are first gathered here and only merged
                                // into the caller's response once every city has finished.
                                HotelSearchRS response_multi = new HotelSearchRS();
                                response_multi.HotelStays = new List<HotelStay>();
                                // GetSearchRS appends meal plans to response.Filter.Meals, so the
                                // combined result starts from the caller's filter value.
                                response_multi.Filter = response.Filter;

                                // Cities are queried concurrently, each into its own response.
                                // RequestXml, ResponseXml, the counters and response_multi are
                                // shared, so they change under a lock.
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.DOTWCode.Split(','), CityCode =>
                                {
                                    var Search = GetSearchRQ(CityCode);
                                    string CityResponse = string.Empty;
                                    if (GetSupplierRS(Search, ref CityResponse))
                                    {
                                        // The lock also serializes GetSearchRS itself, which
                                        // writes ConversionRate and the cached static data in
                                        // _searchRequest as well as the shared counters.
                                        lock (response_multi)
                                        {
                                            RequestXml = RequestXml + Search;
                                            ResponseXml = ResponseXml + CityResponse;
                                            GetSearchRS(CityResponse, ref response_multi, ref SupplierCount, ref ParseCount);
                                        }
                                    }
                                    else
                                    {
                                        // Per-city failures are saved under keys that include the
                                        // city code, so one failed city does not overwrite the
                                        // combined files saved below.
                                        Audit.SaveXml("DOTW/Search/RQ_" + CityCode + traceid, MaskPassword(Search), "");
                                        Audit.SaveXml("DOTW/Search/RS_" + CityCode + traceid, CityResponse, "");
                                        Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "DOTW", false, MaskPassword(Search), CityResponse, 0, 0);
                                    } 
                                });

                                // The combined request and reply are saved only when at least one
                                // stay was parsed, so Search_Filter finds a saved multi-city reply
                                // only after a search that produced results.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    // Each city reply has its XML declaration removed by
                                    // GetSupplierRS and is a document with a result root; wrapping
                                    // the concatenation in one outer element gives the saved text
                                    // a single root, and the "//result/hotels" paths in
                                    // GetSearchRS still find every city's hotels inside it.
                                    Audit.SaveXml("DOTW/Search/RQ_" + traceid, "<HotelRequests>" + MaskPassword(RequestXml) + "</HotelRequests>", "");
                                    Audit.SaveXml("DOTW/Search/RS_" + traceid, "<HotelResults>" + ResponseXml + "</HotelResults>", "");
                                    // Concat keeps the stays already in the caller's response and
                                    // adds the multi-city ones after them.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();

                                    Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "DOTW", true, "<HotelRequests>" + MaskPassword(RequestXml) + "</HotelRequests>", "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, 0);
                                }
                            }
                            else
                            {
                                // Passing an empty city code makes GetSearchRQ use
                                // HotelCity.DOTWCode itself, which holds a single code on this
                                // path.
                                SearchRequest = GetSearchRQ("");
                                Audit.SaveXml("DOTW/Search/RQ_" + traceid, MaskPassword(SearchRequest), "");
                            }
                            
                        }
                        catch (Exception ex)
                        {
                            // A failure while building leaves SearchRequest empty; the send below
                            // still runs with whatever was built.
                            Audit.Add(traceid, EventType.Search.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), "DOTW");
                        }
                        #endregion generate search request

                        #region perform supplier interation
                        // Repeats the comma test so the multi-city branch, already finished above,
                        // does not send a second request here, nor overwrite its combined response.
                        if (!pSearchRequest.Request.HotelCity.DOTWCode.Contains(",") && GetSupplierRS(SearchRequest, ref SearchResponse))
                        {
                            #region parse response
                            try
                            {
                                Audit.SaveXml("DOTW/Search/RS_" + traceid, SearchResponse, "");
                                // Parsing appends directly to the caller's response, unlike the
                                // multi-city path which gathers into a separate object first.
                                GetSearchRS(SearchResponse, ref response, ref SupplierCount, ref ParseCount);
                                Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "DOTW", true, MaskPassword(SearchRequest), SearchResponse, SupplierCount, ParseCount);
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, EventType.Search.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "DOTW", false, MaskPassword(SearchRequest));
                            }
                            #endregion parse response
                        }
                        else if (!pSearchRequest.Request.HotelCity.DOTWCode.Contains(","))
                        {
                            // SearchResponse here is either the supplier body that contained an
                            // unsuccessful flag or the serialized error that GetSupplierRS
                            // produced from an exception.
                            Audit.SaveXml("DOTW/Search/RS_" + traceid, SearchResponse, "");
                            Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "DOTW", false, MaskPassword(SearchRequest), SearchResponse, 0, 0);
                        }
                        #endregion perform supplier interation
                    }
                    else Search_Filter(ref response);
                }
                else
                    Audit.Add(traceid, EventType.Search.ToString(), "Credentials Not Found", string.Empty, "DOTW");
            }
            catch (Exception ex)
            {
                // Catches anything thrown outside the inner handlers, such as a missing HotelCity,
                // so Search never throws to the engine.
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "DOTW");
            }
        }

        /// <summary>
        /// filter to get rooms with only partcular board basis
        /// </summary>
        public void Search_Filter(ref HotelSearchRS response)
        {
            // Makes no supplier call: it reloads the reply Search saved under the current traceid
            // and parses it again. Because _searchRequest.Request.MealType is now set, GetSearchRS
            // keeps only rate bases whose mapped board basis is listed in it and appends "|" plus
            // the meal type to each hotel code. The local counters are discarded after parsing.
            try
            {
                string SearchResponse = string.Empty;

                #region parse response

                try
                {
                    int SupplierCount = 0;
                    int ParseCount = 0;
                    // Relies on traceid having been set by Search just before this call; a search
                    // whose reply was never saved yields no text to parse, and the load failure is
                    // logged by GetSearchRS.
                    SearchResponse = Audit.FetchHotelXml("DOTW/Search/RS_" + traceid, "");
                    GetSearchRS(SearchResponse, ref response, ref SupplierCount, ref ParseCount);
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.Search.ToString(), "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), "DOTW", false, Common.Serialize(_searchRequest));
                }
                #endregion parse response

            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "DOTW");
            }
        }

        #endregion Hotel Search

        #region PriceSearch
        /// <summary>
        /// Returns the serialized HotelRoomRS for one hotel, or an empty string when credentials
        /// are missing, the call fails or parsing throws. HotelId is '|' separated: GetPriceRQ
        /// sends its second part as the product id, and GetRoomRS uses the first part for static
        /// data and an optional third part as a meal filter. For example, "123|4567|BB" sends
        /// product 4567, reads static data for 123 and keeps only rate bases whose board basis
        /// matches BB.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            string RoomXml= String.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                string PriceRQ = string.Empty;
                string PriceRS = string.Empty;
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;

                #region generate room request
                try
                {
                    // A HotelId without a '|' makes GetPriceRQ throw; PriceRQ then stays empty and
                    // the send below still runs.
                    PriceRQ = GetPriceRQ(HotelId);
                    Audit.SaveXml("DOTW/Rooms/RQ_" + traceid, MaskPassword(PriceRQ), "");
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.Pricing.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), "DOTW");
                }
                #endregion generate room request

                #region perform supplier interation
                if (GetSupplierRS(PriceRQ, ref PriceRS))
                {
                    #region parse response
                    try
                    {
                        Audit.SaveXml("DOTW/Rooms/RS_" + traceid, PriceRS, "");
                        // GetRoomRS returns either the serialized room list or an error document,
                        // so RoomXml is saved even when no hotel matched.
                        RoomXml = GetRoomRS(PriceRS, HotelId);
                       
                        // Saved under a key without the supplier folder and with the source
                        // appended, unlike the other files of this method.
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.DOTW, RoomXml, "");
                        Audit.Add(traceid, EventType.Pricing.ToString(), "successfull supplier interation", string.Empty, "DOTW", true, MaskPassword(PriceRQ), PriceRS, 0, 0);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.Pricing.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "DOTW", false, MaskPassword(PriceRQ));
                    }

                    #endregion parse response
                }
                else
                    Audit.Add(traceid, EventType.Pricing.ToString(), "exception while supplier interation", string.Empty, "DOTW", false, MaskPassword(PriceRQ), PriceRS, 0, 0);

                #endregion perform supplier interation
            }
            else
                Audit.Add(traceid, EventType.Pricing.ToString(), "Credentials Not Found", string.Empty, "DOTW");
            // The caller gets an empty string on every failure path, because RoomXml is only
            // assigned after a successful send.
            return RoomXml;
        }

        #endregion PriceSearch

        #region Get Search Request string
        /// <summary>
        /// Builds the searchhotels XML from _searchRequest and the credential fields. CityCode is
        /// used only when HotelCity.DOTWCode holds commas; otherwise the full code is sent. When
        /// DOTWHC lists hotel ids, a hotelId condition restricts the result to them.
        /// </summary>
        private string GetSearchRQ(string CityCode="")
        {
            #region property values declaration
            string Password;
            Request request = _searchRequest.Request;
            string HotelId = string.Empty;
            int j;
            // Leading and trailing commas are trimmed, so ",12,34," becomes "12,34" before it is
            // split into filter values below.
            if (!string.IsNullOrEmpty(request.HotelCity.DOTWHC))
                HotelId = request.HotelCity.DOTWHC.Trim().TrimStart(',').TrimEnd(',');
            #endregion

            #region md5 password

            Byte[] originalBytes;
            Byte[] encodedBytes;
            MD5 md5 = MD5.Create();

            // The password hash is computed from the UTF-8 bytes of the plain password and
            // formatted as 32 lowercase hex digits without dashes; every request builder repeats
            // this same block.
            originalBytes = Encoding.UTF8.GetBytes(_password);
            encodedBytes = md5.ComputeHash(originalBytes);

            Password = BitConverter.ToString(encodedBytes).Replace("-", "").ToLower();

            #endregion md5 password
            #region Hotelsearch request
            StringBuilder searchReqXml = new StringBuilder();
            searchReqXml.Append("<?xml version='1.0' encoding='UTF-8'?>");
            searchReqXml.Append("<customer>");
            searchReqXml.Append("<username>" + _userName + "</username>");
            searchReqXml.Append("<password>" + Password + "</password>");
            searchReqXml.Append("<id>" + _ClientId + "</id>");
            searchReqXml.Append("<source>1</source>");
            searchReqXml.Append("<product>hotel</product>");
            searchReqXml.Append("<request command=\"searchhotels\">");
            searchReqXml.Append("<bookingDetails>");
            searchReqXml.Append("<fromDate>" + _searchRequest.Request.StayDateRange.Start.ToString("yyyy-MM-dd") + "</fromDate>");
            searchReqXml.Append("<toDate>" + _searchRequest.Request.StayDateRange.End.ToString("yyyy-MM-dd") + "</toDate>");
            // Every request asks for prices in GBP; conversion to the requested currency happens
            // afterwards through ConversionRate.
            searchReqXml.Append("<currency>" + CurrencyCode("GBP") + "</currency>");
            // The count attribute must equal the number of room elements written by the loop
            // below, which walks the same Rooms collection.
            searchReqXml.Append("<rooms no=\"" + _searchRequest.Request.Rooms.Count() + "\">");

            // runno numbers the rooms from zero in request order; GetSearchRS later reads the
            // response rooms by the same position.
            var i = 0;
            foreach (RoomStayCandidatesType Rooms in _searchRequest.Request.Rooms)
            {
                searchReqXml.Append("<room runno='" + i + "'>");
                // Adults are the guest count with PaxCode "10"; a room with no such entry makes
                // FirstOrDefault return null and the Count access throws, which the caller's catch
                // logs.
                searchReqXml.Append("<adultsCode>" + Rooms.GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "</adultsCode>");
                // Children are the guest count with PaxCode "8" and are optional; without it the
                // children element carries zero and no child entries.
                var Child = Rooms.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                searchReqXml.Append("<children no='" + (Child == null ? "0" : Child.Count) + "'>");
                if (Child != null)
                {
                    // One child element per counted child, with ages taken by position from the
                    // comma-separated Age string. For example, Count "2" and Age "5,9" give runno
                    // 0 with 5 and runno 1 with 9; fewer ages than the count makes the index
                    // throw.
                    for (j = 0; j <= Convert.ToInt32(Child.Count) - 1; j++)
                    {
                        searchReqXml.Append("<child runno='" + j + "'>" + EscapeXml(Child.Age.Split(',')[j]) + "</child>");
                    }
                }
                searchReqXml.Append("</children>");
                // -1 is the code that getMealType maps to Best Available; it is sent for every
                // room, so any meal narrowing happens while parsing the response.
                searchReqXml.Append("<rateBasis>-1</rateBasis>");
                // GetCountry turns a null nationality or residence into the default for "uk", so
                // these elements always carry a code, possibly an empty one.
                searchReqXml.Append("<passengerNationality>" + GetCountry(_searchRequest.GeneralInfo.ClientNationality) + "</passengerNationality>");
                searchReqXml.Append("<passengerCountryOfResidence>" + GetCountry(_searchRequest.GeneralInfo.ClientCountry) + "</passengerCountryOfResidence>");
                searchReqXml.Append("</room>");
                ++i;

            }
            searchReqXml.Append("</rooms>");
            searchReqXml.Append("</bookingDetails>");

            searchReqXml.Append("<return>");
            searchReqXml.Append("<filters xmlns:a=\"http://us.dotwconnect.com/xsd/atomicCondition\" xmlns:c=\"http://us.dotwconnect.com/xsd/complexCondition\">");
            #region Condition_hotelId

            // The hotelId condition lists each id as its own fieldValue; empty parts are skipped,
            // so "12,,34" sends two values.
            if (!string.IsNullOrEmpty(HotelId))
            {
                searchReqXml.Append("<c:condition>");
                searchReqXml.Append("<a:condition>");
                searchReqXml.Append("<fieldName>hotelId</fieldName>");
                searchReqXml.Append("<fieldTest>equals</fieldTest>");
                searchReqXml.Append("<fieldValues>");
                for (int z = 0; z < HotelId.Split(',').Length; z++)
                {
                    if (!string.IsNullOrEmpty(HotelId.Split(',')[z]))
                        searchReqXml.Append("<fieldValue>" + EscapeXml(HotelId.Split(',')[z]) + "</fieldValue>");
                }
                searchReqXml.Append("</fieldValues>");
                searchReqXml.Append("</a:condition>");
                searchReqXml.Append("</c:condition>");
            }
            #endregion
            // The city element is left out when the request refers to specific hotels, so such a
            // search is narrowed only by the hotelId condition.
            if (request.HotelRef == null)
                searchReqXml.Append("<city>" + EscapeXml(_searchRequest.Request.HotelCity.DOTWCode.Contains(",") ? CityCode : _searchRequest.Request.HotelCity.DOTWCode) + "</city>");
            searchReqXml.Append("</filters>");

            searchReqXml.Append("</return>");
            searchReqXml.Append("</request>");
            searchReqXml.Append("</customer>");
            #endregion Hotelsearch request
            return searchReqXml.ToString();
        }
        #endregion Get Search Request string

        #region Get Search Response
        /// <summary>
        /// Parses one searchhotels reply into HotelStay entries appended to response. For each
        /// hotel it resolves name and details from static data, then picks for every requested room
        /// the cheapest rate that passes the meal filter, sums them, converts the sum and sets a
        /// cancellation policy from the earliest cancellation date. A hotel is skipped when it has
        /// no name or when any room has no usable rate. Exceptions are logged and end parsing,
        /// keeping stays already added.
        /// </summary>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {

            try
            {
                DataSet dsHotelData=new DataSet();
                
                XmlDocument xmldoc = new XmlDocument();
                // Setting XmlResolver to null stops the document from resolving external entities
                // or DTDs while loading supplier text.
                xmldoc.XmlResolver = null;

                xmldoc.LoadXml(searchRS);
                // The "//" form matches result elements anywhere, so both a single reply and the
                // wrapped multi-city file saved by Search parse the same way.
                XmlNode hotelsNode = xmldoc.SelectSingleNode("//result/hotels");
                if (hotelsNode != null)
                {
                    XmlNodeList nodeList = xmldoc.SelectNodes("//result/hotels/hotel");
                    // Static hotel data for the country is loaded once and cached on the request
                    // object, so repeated parses and parallel cities reuse it.
                    if (_searchRequest.dsHotelData == null)
                    {
                        HotelStaticData ds = new HotelStaticData();
                        ds.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                        _searchRequest.dsHotelData = ds.GetHotelDetail();
                    }

                    SupplierCount = SupplierCount + nodeList.Count;

                    // A non-GBP request needs a GBP entry in CurrencyConversion; without one
                    // FirstOrDefault returns null, the property access throws and no stays are
                    // added.
                    if (_searchRequest.GeneralInfo.RequestedCurrency.ToUpper() != "GBP")
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;

                    foreach (XmlNode node in nodeList)
                    {

                        HotelStay stay = new HotelStay();
                        stay.SourceId = (int)HotelSource.DOTW;
                        stay.BasicPropertyInfo = new BasicPropertyInfoType();
                        if (node.Attributes["hotelid"] != null) stay.BasicPropertyInfo.HotelCode = node.Attributes["hotelid"].InnerText;
                        // Fills the stay's name and other details from the cached static data when
                        // the hotel code is found there.
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, "DOTW", ref response, ref stay);

                        // With a meal filter active, the hotel code gains "|" plus the filter
                        // text, for example "|BB", which later reaches Price as the optional third
                        // part of the hotel id.
                        stay.BasicPropertyInfo.HotelCode += !string.IsNullOrEmpty(_searchRequest.Request.MealType) ? "|" + _searchRequest.Request.MealType : "";
                        // Hotels unknown to the country data are looked up in the temporary hotel
                        // list, loaded at most once per call because dsHotelData starts empty and
                        // is kept after the first load.
                        if (string.IsNullOrEmpty(stay.BasicPropertyInfo.HotelName))
                        {

                            if (dsHotelData == null || dsHotelData.Tables.Count == 0 || dsHotelData.Tables[0].Rows.Count == 0)
                            {
                                HotelStaticData ds = new HotelStaticData();
                                ds.HotelSource = HotelSource.DOTW;
                                dsHotelData = ds.GetTempHotelList();
                            }

                            try
                            {
                                // Single quotes in the supplier id are doubled so the
                                // DataTable.Select filter stays a valid string literal; an id a'b
                                // becomes 'a''b'.
                                DataRow[] dr = dsHotelData.Tables[0].Select("HotelCode='" + node.Attributes["hotelid"].InnerText.Replace("'", "''") + "'");

                                if (dr != null && dr.Length > 0)
                                {
                                    stay.BasicPropertyInfo.HotelName = Convert.ToString(dr[0]["HotelName"]);
                                    if (dr[0]["Address"] != DBNull.Value)
                                    {
                                        stay.BasicPropertyInfo.Address = new AddressType();
                                        stay.BasicPropertyInfo.Address.AddressLines = new string[1];
                                        stay.BasicPropertyInfo.Address.AddressLines[0] = Convert.ToString(dr[0]["Address"]);
                                    }
                                    if (dr[0]["Description"] != DBNull.Value)
                                        stay.BasicPropertyInfo.HotelDescription = Convert.ToString(dr[0]["Description"]);
                                    if (dr[0]["HotelPicture"] != DBNull.Value)
                                        stay.BasicPropertyInfo.HotelPictures = Convert.ToString(dr[0]["HotelPicture"]);
                                }
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(_searchRequest.TraceId, "GetSearchRS", ex.Message, ex.ToString(), "DOTW");
                            }
                            // Hotels resolved this way get a code of "0|" followed by the supplier
                            // id, for example "0|4567".
                            stay.BasicPropertyInfo.HotelCode = "0|" + node.Attributes["hotelid"].InnerText;

                            // A hotel with no name from either source is dropped before any price
                            // work.
                            if (string.IsNullOrEmpty(stay.BasicPropertyInfo.HotelName))
                                continue;
                        }

                        if (!string.IsNullOrEmpty(stay.BasicPropertyInfo.HotelName))
                        {
                            decimal AmountBeforeTax = 0, RoomTotalPrice = 0;
                            string mealplan = string.Empty, BedType = string.Empty;
                            // One cancellation date per requested room; each entry is filled from
                            // that room's cheapest rate and the earliest is used for the stay's
                            // policy.
                            DateTime[] cancellationDate = new DateTime[_searchRequest.Request.Rooms.Count()];
                            // Response rooms are read by position, so room i of the reply is taken
                            // to match requested room i; a reply with fewer room nodes leaves
                            // Item(i) null and the loop throws.
                            for (int i = 0; i <= _searchRequest.Request.Rooms.Count() - 1; ++i)
                            {
                                RoomTotalPrice = decimal.Zero;
                                // RoomTotalPrice restarts at zero for each room, and zero also
                                // means that no acceptable rate has been seen yet.
                                XmlNode roomsData = node.SelectNodes("rooms/room").Item(i);

                                foreach (XmlNode roomTypeData in roomsData.SelectNodes("roomType"))
                                {

                                    foreach (XmlNode rateBasisData in roomTypeData.SelectNodes("rateBases/rateBasis"))
                                    {
                                        // The rate basis id is first named by getMealType and then
                                        // mapped to the engine's board basis code, which is what
                                        // the filters compare.
                                        mealplan = MapHotelBoardBasis.GetMappedBoardBasis(getMealType(rateBasisData.Attributes["id"].InnerText));

                                        // The requested meal types are upper-cased and split on
                                        // commas, and the mapped plan must equal one of them
                                        // exactly; "bb,hb" accepts only plans mapped to BB or HB.
                                        if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(mealplan))
                                        {
                                            // Filter.Meals collects the master board bases seen
                                            // across all hotels as a comma list, offered to the
                                            // client as filter choices; Contains is a substring
                                            // test on that list.
                                            if ((response.Filter.Meals == null || !response.Filter.Meals.Contains(mealplan)) && MapHotelBoardBasis.IsMasterBoardBasis(mealplan))
                                                response.Filter.Meals = response.Filter.Meals + (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + mealplan;
                                            // Each stay keeps its own comma list of meal plans,
                                            // built the same way.
                                            if (stay.BasicPropertyInfo.Meals == null || !stay.BasicPropertyInfo.Meals.Contains(mealplan))
                                                stay.BasicPropertyInfo.Meals = stay.BasicPropertyInfo.Meals + (!string.IsNullOrEmpty(stay.BasicPropertyInfo.Meals) ? "," : "") + mealplan;


                                            string Amount = string.Empty;
                                            // The price of a rate is the larger of
                                            // totalMinimumSelling and total; for example, total 90
                                            // with a minimum selling price of 100 gives 100.
                                            // GetPrice applies the same rule.
                                            if (rateBasisData.SelectSingleNode("totalMinimumSelling") != null && Convert.ToDecimal(rateBasisData.SelectSingleNode("totalMinimumSelling").InnerText) > Convert.ToDecimal(rateBasisData.SelectSingleNode("total").InnerText))
                                                Amount = rateBasisData.SelectSingleNode("totalMinimumSelling").InnerText;
                                            else
                                                Amount = rateBasisData.SelectSingleNode("total").InnerText;

                                            // Keeps the cheapest acceptable rate of the room; for
                                            // rates of 120, 100 and 110 the room ends at 100.
                                            // BedType and the room's cancellation date are taken
                                            // from that cheapest rate.
                                            if (RoomTotalPrice == decimal.Zero || RoomTotalPrice > Convert.ToDecimal(Amount))
                                            {
                                                BedType = MapHotelBoardBasis.GetMappedBoardBasis(getMealType(rateBasisData.Attributes["id"].InnerText));
                                                RoomTotalPrice = Math.Round(Convert.ToDecimal(Amount), 2);
                                                XmlNodeList CancellationNode = rateBasisData.SelectNodes("cancellationRules/rule");
                                                if (CancellationNode != null && CancellationNode.Count > 0)
                                                {
                                                    // The cancellation date is the first rule's fromDate
                                                    // when it has one, or its toDate when only that
                                                    // exists. Otherwise the current time is used.
                                                    if (CancellationNode[0]["fromDate"] != null)
                                                        cancellationDate[i] = Convert.ToDateTime(CancellationNode[0]["fromDate"] != null ? CancellationNode[0]["fromDate"].InnerText : DateTime.Now.ToString());
                                                    else if (CancellationNode[0]["fromDate"] == null && CancellationNode[0]["toDate"] != null)
                                                        cancellationDate[i] = Convert.ToDateTime(CancellationNode[0]["toDate"] != null ? CancellationNode[0]["toDate"].InnerText : DateTime.Now.ToString());
                                                    else
                                                        cancellationDate[i] = DateTime.Now;
                                                }

                                            }
                                        }
                                    }
                                }
                                // If any requested room has no acceptable rate, the whole hotel is
                                // priced at zero and the loop stops, so the stay is not added.
                                if (RoomTotalPrice == decimal.Zero)
                                {
                                    AmountBeforeTax = decimal.Zero;
                                    break;
                                }

                                // The stay total is the sum of each room's cheapest rate; two
                                // rooms at 100 and 150 give 250 in supplier currency.
                                AmountBeforeTax += RoomTotalPrice;
                            }
                            if (AmountBeforeTax > decimal.Zero)
                            {
                                // BedType at this point holds the board basis chosen for the last
                                // room only, and it is added to the stay's comma list if not
                                // already present.
                                if (stay.BasicPropertyInfo.BedType == null || !stay.BasicPropertyInfo.BedType.Contains(BedType))
                                    stay.BasicPropertyInfo.BedType = stay.BasicPropertyInfo.BedType + (!string.IsNullOrEmpty(stay.BasicPropertyInfo.BedType) ? "," : "") + BedType;
                                // The sum is converted and rounded to two places; 250 with a
                                // factor of 1.1 becomes 275.00.
                                stay.TotalAmount = (Math.Round((AmountBeforeTax) * ConversionRate, 2));
                                // The earliest date across rooms sets the policy; an entry for a
                                // room whose cheapest rate had no rules keeps its default DateTime
                                // value and is the minimum.
                                stay.BasicPropertyInfo.CnxPolicy = CancelPolicy.getCnxPolicy(cancellationDate.Min(d => d), _searchRequest.Agent.PrePaymentDeadline);
                                ParseCount = ParseCount + 1;
                                response.HotelStays.Add(stay);
                                
                            }
                        }
                    }
                }



            }
            catch (Exception ex)
            {
                // Any exception ends parsing of the whole reply, but stays added before it stay in
                // response.
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "DOTW");
            }
        }
        #endregion Get Search Response

        #region Get Room Request String
        /// <summary>
        /// Builds the getrooms XML for one hotel with the same room, guest, nationality and
        /// currency block as GetSearchRQ. The product id is the second '|' part of HotelId; an id
        /// without a '|' throws here.
        /// </summary>
        private string GetPriceRQ(string HotelId)
        {
            string Password;

            #region md5 password

            Byte[] originalBytes;
            Byte[] encodedBytes;
            MD5 md5 = MD5.Create();

            originalBytes = Encoding.UTF8.GetBytes(_password);
            encodedBytes = md5.ComputeHash(originalBytes);

            Password = BitConverter.ToString(encodedBytes).Replace("-", "").ToLower();
            #endregion md5 password

            #region Hotel RoomSearch request
            StringBuilder roomRQ = new StringBuilder();
            roomRQ.Append("<?xml version='1.0' encoding='UTF-8'?>");
            roomRQ.Append("<customer>");
            roomRQ.Append("<username>" + _userName + "</username>");
            roomRQ.Append("<password>" + Password + "</password>");
            roomRQ.Append("<id>" + _ClientId + "</id>");
            roomRQ.Append("<source>1</source>");
            roomRQ.Append("<product>hotel</product>");
            // getrooms asks for the full room and rate detail of a single product, which GetRoomRS
            // and GetRoomCombination then turn into bookable combinations.
            roomRQ.Append("<request command='getrooms'>");
            roomRQ.Append("<bookingDetails>");
            roomRQ.Append("<fromDate>" + _searchRequest.Request.StayDateRange.Start.ToString("yyyy-MM-dd")+ "</fromDate>");
            roomRQ.Append("<toDate>" + _searchRequest.Request.StayDateRange.End.ToString("yyyy-MM-dd") + "</toDate>");
            roomRQ.Append("<currency>" + CurrencyCode("GBP") + "</currency>");
            roomRQ.Append("<rooms no=\"" + _searchRequest.Request.Rooms.Count() + "\">");

            var i = 0;
            int j;
            foreach (RoomStayCandidatesType Rooms in _searchRequest.Request.Rooms)
            {
                roomRQ.Append("<room runno='" + i + "'>");
                roomRQ.Append("<adultsCode>" + Rooms.GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "</adultsCode>");
                var Child = Rooms.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                roomRQ.Append("<children no='" + (Child == null ? "0" : Child.Count) + "'>");
                if (Child != null)
                {
                    for (j = 0; j <= Convert.ToInt32(Child.Count) - 1; j++)
                    {
                        roomRQ.Append("<child runno='" + j + "'>" + EscapeXml(Child.Age.Split(',')[j]) + "</child>");
                    }
                }
                roomRQ.Append("</children>");
                roomRQ.Append("<rateBasis>-1</rateBasis>");
                roomRQ.Append("<passengerNationality>" + GetCountry(_searchRequest.GeneralInfo.ClientNationality) + "</passengerNationality>");
                roomRQ.Append("<passengerCountryOfResidence>" + GetCountry(_searchRequest.GeneralInfo.ClientCountry) + "</passengerCountryOfResidence>");
                roomRQ.Append("</room>");
                ++i;

            }
            roomRQ.Append("</rooms>");
            roomRQ.Append("<productId>" + EscapeXml(HotelId.Split('|')[1]) + "</productId>");
            roomRQ.Append("</bookingDetails>");
            roomRQ.Append("</request>");
            roomRQ.Append("</customer>");
            #endregion Hotel RoomSearch request

            return roomRQ.ToString();
        }
        #endregion Get Room Request String

        #region Get Room Response 
        /// <summary>
        /// Turns a getrooms reply into a serialized HotelRoomRS for the hotel whose id equals the
        /// second part of hotelId. Static details come from the data set found by the first part,
        /// with the temporary hotel list as fallback; room combinations come from
        /// GetRoomCombination with the optional third part as a meal filter. A reply without a
        /// hotel node gives a serialized error, and exceptions give an empty string.
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            string root = string.Empty;
            try
            {
                string[] hid = hotelId.Split('|');
                string bid = string.Empty;
                // Only ids with at least three parts carry a meal filter; "123|4567|BB" gives
                // "BB", while "123|4567" leaves it empty.
                if (hotelId.Split('|').Count() > 2)
                    bid = !string.IsNullOrEmpty(hotelId.Split('|')[2]) ? hotelId.Split('|')[2] : "";
                XmlNode nameAttribute = null;

                HotelRoomRS rooms = new HotelRoomRS();
                XmlDocument xmldocument = new XmlDocument();
                xmldocument.XmlResolver = null;
                xmldocument.LoadXml(pPriceRS);
                rooms.EchoToken = _searchRequest.EchoToken;
                rooms.TransactionIdentifier = traceid;
                rooms.TimeStamp = DateTime.Now;
                rooms.SourceId = (int)HotelSource.DOTW;

                // The path is relative to the document node, so it only matches a reply whose root
                // element is result.
                XmlNode hotelInfoNode = xmldocument.SelectSingleNode("result/hotel");
                BasicAmenity RoomAmenities = new BasicAmenity();
                string OtherAmenities = string.Empty;
                if (hotelInfoNode != null)
                {
                    if (_searchRequest.GeneralInfo.RequestedCurrency.ToUpper() != "GBP")
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                    XmlNodeList hotelInfoNodeList = xmldocument.SelectNodes("result/hotel");
                    foreach (XmlNode node in hotelInfoNodeList)
                    {
                        // Only the hotel node whose id matches the requested supplier id is used;
                        // a node without an id attribute makes this comparison throw.
                        if (node.Attributes["id"].InnerText == hid[1])
                        {
                            if (node.InnerText != null && node.Attributes["id"] != null) rooms.HotelCode = node.Attributes["id"].InnerText;
                            // The lookup by the first id part replaces any data set GetSearchRS
                            // cached in the same field of the request object.
                            HotelStaticData ds = new HotelStaticData();
                            ds.GTHotelId = hid[0];
                            _searchRequest.dsHotelData = ds.GetHotelDetailByGTHotelId();
                            if (_searchRequest.dsHotelData != null)
                                HotelProperty.GetHotelData(ref rooms, _searchRequest.dsHotelData, ref RoomAmenities, ref OtherAmenities);

                            // The DataSet is created empty just before the test, so whenever
                            // static data gave no name the temporary hotel list is loaded.
                            if (string.IsNullOrEmpty(rooms.HotelName))
                            {
                                DataSet dsHotelData = new DataSet();
                                if (dsHotelData == null || dsHotelData.Tables.Count == 0 || dsHotelData.Tables[0].Rows.Count == 0)
                                {
                                    ds = new HotelStaticData();
                                    ds.HotelSource = HotelSource.DOTW;
                                    dsHotelData = ds.GetTempHotelList();
                                }

                                try
                                {
                                    // Select returns an empty array when no row matches, and
                                    // taking element zero then throws; the catch below logs it and
                                    // the name stays empty.
                                    DataRow dr = dsHotelData.Tables[0].Select("HotelCode='" + hid[1].Replace("'", "''") + "'")[0];

                                    if (dr != null)
                                    {

                                        rooms.HotelName = Convert.ToString(dr["HotelName"]);
                                        if (dr["Address"] != DBNull.Value)
                                            rooms.Address = Convert.ToString(dr["Address"]);

                                        if (dr["Description"] != DBNull.Value)
                                            rooms.HotelDescription = Convert.ToString(dr["Description"]);

                                        if (dr["CheckInTime"] != DBNull.Value)
                                            rooms.CheckInTime = Convert.ToString(dr["CheckInTime"]);

                                        if (dr["CheckOutTime"] != DBNull.Value)
                                            rooms.CheckOutTime = Convert.ToString(dr["CheckOutTime"]);

                                        if (dr["HotelPicture"] != DBNull.Value)
                                        {
                                            rooms.Images = new Image[1];
                                            rooms.Images[0] = new Image();
                                            rooms.Images[0].Url = Convert.ToString(dr["HotelPicture"]);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Audit.Add(_searchRequest.TraceId, "GetSearchRS", ex.Message, ex.ToString(), "DOTW");
                                }

                                // A hotel without a name from any source is skipped, and root
                                // stays empty unless another matching node follows.
                                if (string.IsNullOrEmpty(rooms.HotelName))
                                    continue;
                            }
                            nameAttribute = node.Attributes["name"];
                            if (nameAttribute != null && string.IsNullOrEmpty(rooms.HotelName)) rooms.HotelName = nameAttribute.InnerText;
                            HotelProperty.GetCityInfo(ref rooms, _searchRequest.Request.HotelCity);
                            rooms.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                            rooms.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                            // Passes the supplier id, the meal filter and the source id, which
                            // GetRoomCombination writes into each combination's RoomTypeCode.
                            rooms.RoomTypes = GetRoomCombination(node, hid[1], ref RoomAmenities, ref OtherAmenities, bid, rooms.SourceId).ToArray();
                            // Serialized inside the loop, so if more than one node matched, the
                            // last one is returned.
                            root = Common.Serialize(rooms);
                        }
                    }
                }
                else
                    root = SerializeError("No Record Found", traceid);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Pricing.ToString(), ex.Message, ex.ToString(), "DOTW");
            }
            return root;
        }
        /// <summary>
        /// Builds room combinations for the hotel named by the request's DOTWHC field rather than
        /// by a '|' separated id, without any static hotel data, name or city details. The currency
        /// check reads the _searchRequest field, not the pSearchRequest argument.
        /// </summary>
        private string GetRoomsAll(string pPriceRS,string hotelId, HotelSearchRQ pSearchRequest)
        {
            string root = string.Empty;
            try
            {
                string bid = string.Empty;
                if (hotelId.Split('|').Count() > 2)
                    bid = !string.IsNullOrEmpty(hotelId.Split('|')[2]) ? hotelId.Split('|')[2] : "";

                HotelRoomRS rooms = new HotelRoomRS();
                XmlDocument xmldocument = new XmlDocument();
                xmldocument.XmlResolver = null;
                xmldocument.LoadXml(pPriceRS);

                XmlNode hotelInfoNode = xmldocument.SelectSingleNode("result/hotel");
                BasicAmenity RoomAmenities = new BasicAmenity();
                string OtherAmenities = string.Empty;
                if (hotelInfoNode != null)
                {
                    if (_searchRequest.GeneralInfo.RequestedCurrency.ToUpper() != "GBP")
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                    XmlNodeList hotelInfoNodeList = xmldocument.SelectNodes("result/hotel");
                    foreach (XmlNode node in hotelInfoNodeList)
                    {
                        // DOTWHC is trimmed of outer commas, so ",4567," matches node id 4567; a
                        // list of several ids does not equal any single node id.
                        if (node.Attributes["id"].InnerText == pSearchRequest.Request.HotelCity.DOTWHC.TrimStart(',').TrimEnd(','))
                        {
                            rooms.RoomTypes = GetRoomCombination(node, pSearchRequest.Request.HotelCity.DOTWHC.TrimStart(',').TrimEnd(','), ref RoomAmenities, ref OtherAmenities, bid, rooms.SourceId).ToArray();
                            root = Common.Serialize(rooms);
                        }
                    }
                }
                else
                    root = SerializeError("No Record Found", traceid);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Pricing.ToString(), ex.Message, ex.ToString(), "DOTW");
            }
            return root;
        }

        /// <summary>
        /// Converts one hotel node into priced room combinations. It flattens every room type and
        /// rate basis into RateBasis entries, applies the meal filter, groups candidates per
        /// requested room by adults and children, forms the cross product for up to four rooms, and
        /// keeps at most 200 combinations. Each combination gets joined names and board bases, a
        /// summed price, merged cancellation ranges, a free-cancellation text and a RoomTypeCode
        /// that booking later splits. Exceptions are logged and the list built so far is returned.
        /// </summary>
        private List<RoomsType> GetRoomCombination(XmlNode hotel, string hotelId, ref BasicAmenity RoomAmenities, ref string OtherAmenities, string meal, int SourceId)
        {
            SerializeDeserialize<Hotel> serialize = new SerializeDeserialize<Hotel>();
            // The node's outer XML is deserialized into the Hotel model, so element names in the
            // reply must match that model.
            Hotel objHotel = serialize.DeserializeData(hotel.OuterXml);
            List<RoomsType> ret = new List<RoomsType>();
            List<string> roomName = new List<string>();
            List<string> mealPlan = new List<string>();
            try
            {
                #region Filter out rooms as per Board Basis Selected
                List<RateBasis> AllRoom = new List<RateBasis>();

                foreach (Room Room in objHotel.Rooms.Room)
                {
                    foreach (RoomType roomType in Room.RoomType)
                    {
                        foreach (RateBasis rateBasis in roomType.RateBases.RateBasis)
                        {
                            // Each rate is copied into a new RateBasis so that room-level values
                            // (name, adults, children, room type code) travel with it into the
                            // combinations.
                            var data = new RateBasis();
                            data.Name = roomType.Name;
                            data.Adults = Room.Adults;
                            data.Roomtypecode = roomType.Roomtypecode;
                            data.Children = Room.Children;
                         
                            data.AllocationDetails = rateBasis.AllocationDetails;
                            data.AllowsBeddingPreference = rateBasis.AllowsBeddingPreference;
                            data.AllowsExtraMeals = rateBasis.AllowsExtraMeals;
                            data.AllowsSpecialRequests = rateBasis.AllowsSpecialRequests;
                            data.CancellationRules = rateBasis.CancellationRules;
                            data.ChangedOccupancy = rateBasis.ChangedOccupancy;
                            data.DateApplyMinStay = rateBasis.DateApplyMinStay;
                            data.Dates = rateBasis.Dates;
                            data.Description = rateBasis.Description;
                            data.ExtraBedOnRequest = rateBasis.ExtraBedOnRequest;
                            data.Id = rateBasis.Id;
                            data.IsBookable = rateBasis.IsBookable;
                            data.LeftToSell = rateBasis.LeftToSell;
                            data.MinStay = rateBasis.MinStay;
                            data.OnRequest = rateBasis.OnRequest;
                            data.PassengerNamesRequiredForBooking = rateBasis.PassengerNamesRequiredForBooking;
                            data.RateType = rateBasis.RateType;
                            data.Runno = rateBasis.Runno;
                            data.Status = rateBasis.Status;
                            data.TariffNotes = rateBasis.TariffNotes;
                            data.Total = rateBasis.Total;
                            data.ValidForOccupancy = rateBasis.ValidForOccupancy;
                            data.WithinCancellationDeadline = rateBasis.WithinCancellationDeadline;
                             
                            // A non-refundable rate is marked with the status CheckRates, which
                            // RoomsType also receives further down.
                            if (rateBasis.RateType.Nonrefundable != null && rateBasis.RateType.Nonrefundable == "yes")
                            {
                                data.RateType.Nonrefundable = "yes";
                                data.Status = "CheckRates";
                            }
                            // The meal filter is a substring test on the upper-cased filter text;
                            // a filter "BB,HB" accepts a rate whose mapped board basis is BB or
                            // HB, and an empty filter accepts every rate.
                            if (!string.IsNullOrEmpty(meal))
                            {
                                var mealplan = MapHotelBoardBasis.GetMappedBoardBasis(getMealType(rateBasis.Id));
                                if (meal.ToUpper().Contains(mealplan))
                                {
                                    AllRoom.Add(data);
                                }

                            }
                            else
                            {
                            
                                    AllRoom.Add(data);
                            }
                            
                        }
                    }
                }
                #endregion Filter out rooms as per Board Basis Selected

                var RoomStays = _searchRequest.Request.Rooms;
                // Rates are ordered by their numeric total, cheapest first; a total that is not a
                // number throws and ends the method.
                AllRoom = AllRoom.OrderBy(o => Convert.ToDecimal(o.Total.Formatted))
                    .AsEnumerable().ToList();


                #region Temp Code for Separating the room types

                List<List<RateBasis>> SeparateRoomList = new List<List<RateBasis>>();

                foreach (var RoomStay in RoomStays)
                {
                    // Candidates for a requested room are rates whose adults equal the first guest
                    // count and whose children equal the second guest count, or zero when the room
                    // has only one entry. This relies on adults being listed first; a room of two
                    // adults and one child matches rates with Adults 2 and Children 1.
                    var RoomList = AllRoom.OrderBy(o => Convert.ToDecimal(o.Total.Formatted)).AsEnumerable().ToList().Where(y => Convert.ToInt32(y.Adults) == Convert.ToInt32(RoomStay.GuestCounts[0].Count) && Convert.ToInt32(y.Children) == Convert.ToInt32((RoomStay.GuestCounts.Length == 2) ? RoomStay.GuestCounts[1].Count : "0"));

                    SeparateRoomList.Add(RoomList.ToList());
                }

                #region Cross Product For Mutliple Rooms And Tag Room Indexes
                // Each cross-product branch replaces the per-room candidate lists with one list
                // per combination, each holding one rate per requested room in request order.
                if ((RoomStays).Length == 1)
                {
                    var CrossProductResult = SeparateRoomList[(0)].AsEnumerable().Select(dt1 => new { dt1 }).ToList();
                    SeparateRoomList.Clear();

                    foreach (var data in CrossProductResult)
                    {
                        var roomNode = new List<RateBasis>();
                        roomNode.Add(data.dt1);

                        SeparateRoomList.Add(roomNode);
                    }

                }
                // Two rooms with three and four candidates give twelve combinations, ordered by
                // the first room's candidate and then the second's.
                if ((RoomStays).Length == 2)
                {

                    var CrossProductResult = (from dt1 in SeparateRoomList[(0)].AsEnumerable()
                                              from dt2 in SeparateRoomList[(1)].AsEnumerable()
                                              select new { dt1, dt2 }).ToList();
                    SeparateRoomList.Clear();

                    foreach (var data in CrossProductResult)
                    {
                        var roomNode = new List<RateBasis>();
                        roomNode.Add(data.dt1);
                        roomNode.Add(data.dt2);

                        SeparateRoomList.Add(roomNode);
                    }

                }
                // Three rooms give the full three-way product before the 200 limit below is
                // applied.
                if ((RoomStays).Length == 3)
                {

                    var CrossProductResult = (from dt1 in SeparateRoomList[(0)].AsEnumerable()
                                              from dt2 in SeparateRoomList[(1)].AsEnumerable()
                                              from dt3 in SeparateRoomList[(2)].AsEnumerable()
                                              select new
                                              {
                                                  dt1,
                                                  dt2,
                                                  dt3,
                                              }).ToList();
                    SeparateRoomList.Clear();

                    foreach (var data in CrossProductResult)
                    {
                        var roomNode = new List<RateBasis>();
                        roomNode.Add(data.dt1);
                        roomNode.Add(data.dt2);
                        roomNode.Add(data.dt3);

                        SeparateRoomList.Add(roomNode);
                    }

                }
                // With four rooms the product can grow quickly, so only the first 1200
                // combinations are kept; with more than four rooms no branch applies and each
                // per-room candidate list stays as one entry.
                if ((RoomStays).Length == 4)
                {

                    var CrossProductResult = (from RM1 in SeparateRoomList[0].AsEnumerable()
                                              from RM2 in SeparateRoomList[1].AsEnumerable()
                                              from RM3 in SeparateRoomList[2].AsEnumerable()
                                              from RM4 in SeparateRoomList[3].AsEnumerable()
                                              select new { RM1, RM2, RM3, RM4 }).ToList();

                    var k = 0;
                    SeparateRoomList.Clear();

                    foreach (var data in CrossProductResult)
                    {
                        if (k < 1200)
                        {
                            var roomNode = new List<RateBasis>();
                            roomNode.Add(data.RM1);
                            roomNode.Add(data.RM2);
                            roomNode.Add(data.RM3);
                            roomNode.Add(data.RM4);

                            SeparateRoomList.Add(roomNode);
                            k = k + 1;
                        }
                    }
                }

                #region To Count Room StayCandidates for Each RateBasis

                // Distinct compares the list objects by reference, and Take keeps the first 200.
                // For two rooms with twenty candidates each, that is all combinations using the
                // first ten candidates of the first room.
                SeparateRoomList = SeparateRoomList.Distinct().Take(200).ToList();



                #endregion To Count Room StayCandidates for Each RateBasis

                #endregion Cross Product For Mutliple Rooms And Tag Room Indexes


                #endregion Temp Code for Separating the room types

                // Each surviving combination becomes one RoomsType offered to the client.
                foreach (var roomList in SeparateRoomList)
                {
                    RoomsType roomtype = new RoomsType();
                    decimal totalprice = 0; int roomno = 0;
                    List<CommonCancelPolicy> cancelPolicy = new List<CommonCancelPolicy>();
                    
                    foreach (var RBasis in roomList)
                    {
                        // Room names are joined with '^' in room order, for example
                        // "Deluxe^Standard", and split again below for HotelRoomsInfo.
                        roomtype.RoomType = roomtype.RoomType + (string.IsNullOrEmpty(roomtype.RoomType) ? "" : "^") + RBasis.Name;
                        if (RBasis.TariffNotes != null && !string.IsNullOrEmpty(RBasis.TariffNotes))
                            roomtype.AdditionalDetails = roomtype.AdditionalDetails + RBasis.TariffNotes + "<br/>";

                        if (!string.IsNullOrEmpty(RBasis.Description))
                            roomtype.BoardBasis = roomtype.BoardBasis + (string.IsNullOrEmpty(roomtype.BoardBasis) ? "" : ",") + RBasis.Description;
                        // The price is the sum of each room's total rounded to two places; 100.004
                        // and 50.006 give 100.00 plus 50.01, which is 150.01 in supplier currency.
                        if (RBasis.Total.Formatted != null && RBasis.Total.Formatted.Count() > 0)
                            roomtype.TotalPrice = roomtype.TotalPrice + Math.Round(Convert.ToDecimal(RBasis.Total.Formatted), 2);
                        if (RBasis.RateType.Nonrefundable != null && RBasis.RateType.Nonrefundable == "yes")
                        {
                            roomtype.NonRefundable = true;
                            roomtype.Status = "CheckRates";
                        }




                        // Per-room code parts are runno, rate basis id, room type code, allocation
                        // details, changed occupancy and the within-deadline flag, joined by '|'
                        // and rooms by '^'. CheckRatesRQ and GetBookingRQ split on '^' and then
                        // '|', reading part 1 as rate basis, 2 as room type, 3 as allocation and 4
                        // as the changed occupancy. For example, one room gives "0|R1|T1|A1||".
                        roomtype.RoomTypeCode = roomtype.RoomTypeCode + (!string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "^" : "") + RBasis.Runno + "|" + RBasis.Id + "|" + RBasis.Roomtypecode + "|" + RBasis.AllocationDetails + "|" + (RBasis.ChangedOccupancy != null ? RBasis.ChangedOccupancy : "") + "|" + (RBasis.WithinCancellationDeadline != null ? RBasis.WithinCancellationDeadline : "");

                        roomtype.TotalPrice += Math.Round(totalprice, 2);

                        CancelPenaltiesType cancelPentanlties = new CancelPenaltiesType();
                        List<CancelPenaltyType> ct = new List<CancelPenaltyType>();
                        // Rules flagged as no-show are skipped; every other rule adds one policy
                        // entry for this room and one penalty through getCancelPolicyDeadLine.
                        foreach (var Rule in RBasis.CancellationRules.Rule)
                        {
                            if (Rule.NoShowPolicy != null && Rule.NoShowPolicy.ToLower() == "true")
                            {
                            }
                            else
                            {
                                #region Get Cancellation Policy
                                CancelPenaltyType cancelPenalty = new CancelPenaltyType();
                                cancelPenalty.AmountPercent = new AmountPercentType();
                                CommonCancelPolicy CanPolicy = new CommonCancelPolicy();
                                // A rule with a charge uses that charge as the penalty; a rule
                                // without one charges the room's full total and records the number
                                // of stay nights. The amount used for merging is converted with
                                // ConversionRate.
                                if (Rule.Charge != null)
                                {
                                    cancelPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.Nights;
                                    cancelPenalty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(Rule.Charge.Formatted), 2);
                                    CanPolicy.Amount = Math.Round(Convert.ToDecimal(Rule.Charge.Formatted) * ConversionRate, 2);
                                }
                                else
                                {
                                    cancelPenalty.AmountPercent.NmbrOfNights = _searchRequest.Request.StayDateRange.End.Subtract(_searchRequest.Request.StayDateRange.Start).Days;
                                    CanPolicy.Amount = Math.Round(Convert.ToDecimal(RBasis.Total.Formatted) * ConversionRate, 2);
                                }

                                // The policy starts at the rule's from-date moved earlier by the
                                // agent's prepayment deadline, but never before today; with no
                                // from-date it starts today. From-date D with a deadline of 2
                                // starts at D minus 2 days when that is still in the future.
                                CanPolicy.Start = (Rule.FromDate == null) ? DateTime.Now.Date :
                                    (Convert.ToDateTime(Rule.FromDate).AddDays(-_searchRequest.Agent.PrePaymentDeadline) > DateTime.Now.Date) ? Convert.ToDateTime(Rule.FromDate).AddDays(-_searchRequest.Agent.PrePaymentDeadline) : DateTime.Now.Date;

                                // The policy ends at the rule's to-date, or at check-in when there
                                // is none, moved earlier by the same prepayment deadline.
                                CanPolicy.End = (Rule.ToDate == null) ? _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline) : Convert.ToDateTime(Rule.ToDate).AddDays(-_searchRequest.Agent.PrePaymentDeadline);



                                // A range that starts and ends on the same day is widened to two
                                // days, unless that day is today.
                                if (CanPolicy.End != DateTime.Now.Date && CanPolicy.End.ToString("dd/MM/yyyy") == CanPolicy.Start.ToString("dd/MM/yyyy"))
                                    CanPolicy.End = CanPolicy.End.AddDays(1);
                                // Policies are tagged with the room's position in the combination,
                                // counted from zero.
                                CanPolicy.Room = roomno.ToString();
                                cancelPolicy.Add(CanPolicy);
                                DateTime fromdate = _searchRequest.Request.StayDateRange.Start;
                                if (int.Parse(RBasis.CancellationRules.Count) > 0 && Rule.FromDate == null)
                                    fromdate = Convert.ToDateTime(((Rule.FromDate == null) ? Rule.ToDate : Rule.FromDate));

                                // getCancelPolicyDeadLine appends the penalty to ct, using now as
                                // the start when the rule has no from-date and check-in as the end
                                // when it has no to-date.
                                CancelPolicy.getCancelPolicyDeadLine(ref cancelPenalty, _searchRequest.Agent,
                                    (Rule.FromDate == null) ? DateTime.Now : Convert.ToDateTime(Rule.FromDate),
                                    (Rule.ToDate == null) ? _searchRequest.Request.StayDateRange.Start : Convert.ToDateTime(Rule.ToDate), traceid, "DOTW", ref ct);
                                #endregion Get Cancellation Policy
                            }
                        }
                        
                        // A room with no usable rule gets the default policy built from the
                        // check-out date.
                        if (ct != null && ct.Count > 0) cancelPentanlties.CancelPenalties = ct.ToArray();
                        else CancelPolicy.getDefaultCancelPolicy(ref cancelPentanlties, _searchRequest.Request.StayDateRange.End);
                        // The room-level policy is replaced for every room, so after the loop it
                        // holds the last room's penalties; the merged ranges below replace it
                        // again.
                        if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                            roomtype.CancelPolicies.CancelPenalties = cancelPentanlties.CancelPenalties.ToArray();
                        else roomtype.CancelPolicies = cancelPentanlties;


                        roomno += 1;
                    }

                    if (_searchRequest.Request.Rooms.Count() >= 1)
                    {
                        // Names and board bases are split back into per-room lists so
                        // HotelRoomsInfo can produce the display texts.
                        roomName = roomtype.RoomType.Split('^').ToList();
                        mealPlan = roomtype.BoardBasis.Split(',').ToList();

                        // FilterMealType is set only when every room's board basis contains the
                        // first room's text, so "Breakfast,Breakfast" sets it and "Breakfast,Room
                        // Only" does not.
                        if (mealPlan.All(x => x.Contains(roomtype.BoardBasis.Split(',')[0])))
                            roomtype.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(roomtype.BoardBasis.Split(',')[0].ToUpper());

                        roomtype.RoomType = HotelRoomsInfo.GetHotelRoomInfo(roomName);

                        roomtype.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(mealPlan);
                    }
                    roomtype.RoomAmenities = RoomAmenities;
                    roomtype.OtherFacilities = OtherAmenities;

                    // Any charged policy that has already started makes the combination
                    // non-refundable below.
                    var OrderedEffectedRecordset = cancelPolicy.Where(o => o.Start.Date <= DateTime.Now.Date && o.Amount != 0).ToList();
                    
                    #region Combine Cancellation Date Ranges
                    // Each distinct start and end pair becomes a candidate range; the pair is kept
                    // as text and parsed back with the same culture further down.
                    List<string> DateList = new List<string>();
                    for (int i = 0; i < cancelPolicy.Count(); i++)
                    {
                        DateList.Add(cancelPolicy[i].Start.Date + "_" + cancelPolicy[i].End.Date);
                    }
                    DateList = DateList.Distinct().ToList();
                    List<CancelPenaltyType> casPenList = new List<CancelPenaltyType>();
                    for (int i = 0; i < DateList.Count(); i++)
                    {

                        // A candidate range is covered by a policy when the policy starts on or
                        // before its start and ends on or after its end.
                        var RecordSet = cancelPolicy.Where(o => o.Start.Date <= Convert.ToDateTime(DateList[i].Split('_')[0]).Date && o.End.Date >= Convert.ToDateTime(DateList[i].Split('_')[1]).Date).ToList();

                        // A merged range is kept only when the number of covering policies equals
                        // the number of requested rooms, and its amount is their sum. For two
                        // rooms with covering charges of 50 and 60, the range carries 110.
                        if (RoomStays.Length == RecordSet.Count())
                        {

                            CancelPenaltyType Cancel1 = new CancelPenaltyType();
                            AmountPercentType _AmountPercent = new AmountPercentType();
                            _AmountPercent.Amount = RecordSet.Sum(o => o.Amount);
                            _AmountPercent.BasisType = AmountPercentTypeBasisType.Nights;
                            Cancel1.AmountPercent = _AmountPercent;
                            Cancel1.Start = Convert.ToDateTime(DateList[i].Split('_')[0]).Date;
                            // The merged range ends one day before the stored end, unless that end
                            // is check-in minus the prepayment deadline, which is kept as is.
                            Cancel1.End = (_searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline) == Convert.ToDateTime(DateList[i].Split('_')[1]).Date) ? Convert.ToDateTime(DateList[i].Split('_')[1]).Date : Convert.ToDateTime(DateList[i].Split('_')[1]).Date.AddDays(-1);
                            if (Cancel1.End != DateTime.Now.Date && Cancel1.End.ToString("dd/MM/yyyy") == Cancel1.Start.ToString("dd/MM/yyyy"))
                                Cancel1.End = Cancel1.End.AddDays(1);

                            casPenList.Add(Cancel1);


                        }
                    }
                    casPenList = (from CancelledTargets in casPenList orderby CancelledTargets.Start select CancelledTargets).ToList();
                    // Ranges that have already ended are dropped before gaps are filled.
                    casPenList = casPenList.Where(o => o.End.Date >= DateTime.Now.Date).ToList();

                    // Fills holes between consecutive ranges with a range charging the next
                    // range's amount. After each insert the list is re-sorted and the scan
                    // restarts, until no hole is left. A range ending on day 5 followed by one
                    // starting on day 9 gets a filler from day 6 to day 8.
                    bool gapAdded = true;
                    while (gapAdded)
                    {
                        gapAdded = false;
                        for (int i = 0; i < casPenList.Count(); i++)
                        {
                            if (i != casPenList.Count() - 1 && casPenList[i].End.AddDays(1) != casPenList[i + 1].Start && casPenList[i].End.AddDays(1) <= casPenList[i + 1].Start)
                            {
                                CancelPenaltyType gapPenalty = new CancelPenaltyType();
                                gapPenalty.Start = casPenList[i].End.Date.AddDays(1);
                                gapPenalty.End = casPenList[i + 1].Start.Date.AddDays(-1);
                                AmountPercentType gapAmount = new AmountPercentType();
                                gapAmount.Amount = casPenList[i + 1].AmountPercent.Amount;
                                gapAmount.BasisType = AmountPercentTypeBasisType.Nights;
                                gapPenalty.AmountPercent = gapAmount;
                                casPenList.Add(gapPenalty);
                                casPenList = casPenList.OrderBy(o => o.Start).ToList();
                                gapAdded = true;
                                break;
                            }
                        }
                    }

                    // Neighbouring ranges with the same amount are merged by extending the
                    // previous end; amounts 50, 50, 80 leave two ranges.
                    List<CancelPenaltyType> result = new List<CancelPenaltyType>();
                    for (int i = 0; i < casPenList.Count(); i++)
                    {
                        if (i > 0)
                        {
                            if (casPenList[i].AmountPercent.Amount != casPenList[i - 1].AmountPercent.Amount)
                            {
                                result.Add(casPenList[i]);
                            }
                            else
                            {
                                result[result.Count - 1].End = casPenList[i].End;
                            }
                        }
                        else
                        {
                            result.Add(casPenList[i]);
                        }

                    }
                    casPenList.Clear();
                    casPenList = result;
                    #endregion Combine Cancellation Date Ranges

                    DateTime CancelExpDate = new DateTime();

                    if (OrderedEffectedRecordset.Count() > 0)
                    {
                        // With a charge already active there is no free period, and today is
                        // stored as the expiry date inside the encrypted code.
                        roomtype.CnxPolicy = "Non Refundable";
                        CancelExpDate = DateTime.Now.Date;
                    }
                    else
                    {
                        // If no penalty applies yet, the free-cancellation end is the first
                        // zero-amount policy's end. Without one it is the first charge's start,
                        // or, with no charge at all (only no-show rules), check-in less the
                        // prepayment deadline. That date is shown to the client and, moved
                        // forward by the prepayment deadline, is encrypted into the room code.
                        List<DateTime> validDate = cancelPolicy.Where(o => o.Amount == 0).Select(o => o.End).Distinct().ToList();
                        // For example, a zero-amount policy ending on day D with a prepayment
                        // deadline of 2 shows "Free CXL until" D and encodes D plus 2 days.
                        if (validDate.Count == 0)
                            validDate.Add(cancelPolicy.Count > 0 ? cancelPolicy.Min(o => o.Start) : _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline));
                        CancelExpDate = validDate[0];
                        CancelExpDate = CancelExpDate.AddDays(_searchRequest.Agent.PrePaymentDeadline).Date;
                        roomtype.CnxPolicy = "Free CXL until " + validDate[0].ToString("dd/MM/yyyy");
                    }
                    // The encrypted text holds the total still in supplier currency, the first
                    // room's currency code and the expiry date, all before the conversion below.
                    string encryptStr = "|" + EncryptInfo(Convert.ToString(roomtype.TotalPrice), roomList[0].RateType.Currencyshort, CancelExpDate);
                    // The final code is the per-room parts followed by hotel id, source id and
                    // encrypted text, each preceded by '|'. Booking counts from the end, so the
                    // third part from the end is read as the hotel id.
                    roomtype.RoomTypeCode = roomtype.RoomTypeCode + "|" + objHotel.Id + "|" + SourceId + encryptStr;
                    // The displayed total is converted only after the code was built, so the
                    // encrypted total stays in supplier currency.
                    roomtype.TotalPrice = Math.Round(roomtype.TotalPrice * ConversionRate, 2);

                    #region get Cancel policy MergeDays
                    CancelPenaltiesType cancel = new CancelPenaltiesType();
                    if (casPenList != null && casPenList.Count > 0)
                    {
                        // Zero-amount ranges are removed here; they were needed only to find the
                        // free-cancellation date.
                        casPenList = casPenList.Where(o => o.AmountPercent.Amount != 0).ToList();
                        cancel.CancelPenalties = casPenList.ToArray();
                    }
                    else CancelPolicy.getDefaultCancelPolicy(ref cancel, _searchRequest.Request.StayDateRange.End);
                    // The merged ranges, or the default policy when none remain, replace the
                    // room-level penalties set in the loop above.
                    if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                        roomtype.CancelPolicies.CancelPenalties = cancel.CancelPenalties.ToArray();
                    else roomtype.CancelPolicies = cancel;
                    #endregion get Cancel policy MergeDays

                    ret.Add(roomtype);
                }
            }
            catch (Exception ex)
            {
                // An exception returns the combinations completed so far rather than none.
                Audit.Add(traceid, EventType.Pricing.ToString(), ex.Message, ex.ToString(), "DOTW");
            }
            return ret;
        }
        #endregion Get Room Response

        #region CheckRates
        /// <summary>
        /// Runs two supplier calls in order: savebooking, whose reply is saved, and then
        /// bookitinerary without confirmation, whose request reads that saved reply for its booking
        /// code. The itinerary reply is saved as well and parsed by CheckRatesRS into the returned
        /// string. Book later reads both saved replies by traceid. An empty string is returned when
        /// credentials are missing or a call fails.
        /// </summary>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            string root = string.Empty;
            string ratecheckRS = string.Empty;
            string ratecheckRQ = string.Empty;
            // traceid is set before getCredentials so the credential lookup and every log entry
            // carry this call's trace id.
            traceid = CheckRatesRequest.TraceId;
            if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
            {
                #region generate prebook request
                try
                {
                    // The room details come from the '|' and '^' separated RoomTypeCode produced
                    // by GetRoomCombination.
                    ratecheckRQ = CheckRatesRQ(CheckRatesRequest);
                    Audit.SaveXml("DOTW/Booking/CheckRates_RQ_" + traceid, MaskPassword(ratecheckRQ), "");
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.CheckRates.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "DOTW");
                }
                #endregion generate prebook request

                #region perform supplier interation
                if (GetSupplierRS(ratecheckRQ, ref ratecheckRS))
                {
                    #region parse response
                    try
                    {
                        // This save must happen before BookingItineraryRQ, which reads the booking
                        // code back from this saved file instead of from the variable.
                        Audit.SaveXml("DOTW/Booking/CheckRates_RS_" + traceid, ratecheckRS, "");

                        ratecheckRQ = BookingItineraryRQ(CheckRatesRequest);
                        Audit.SaveXml("DOTW/Booking/BookItinerary_RQ_" + traceid, MaskPassword(ratecheckRQ), "");

                        // The same response variable receives the itinerary reply, and root is
                        // only set when this second call succeeds.
                        if (GetSupplierRS(ratecheckRQ, ref ratecheckRS))
                        {
                            Audit.SaveXml("DOTW/Booking/BookItinerary_RS_" + traceid, ratecheckRS, "");
                            root = CheckRatesRS(ratecheckRS, CheckRatesRequest);
                        }

                        // Both variables now hold the second call's request and reply, so this
                        // audit entry records the bookitinerary exchange.
                        Audit.Add(traceid, EventType.CheckRates.ToString(), "successfully done supplier prebooking", string.Empty, "DOTW", true, MaskPassword(ratecheckRQ), ratecheckRS);


                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.CheckRates.ToString(), "exception while parsing prebooking response: Exception - " + ex.Message, ex.ToString(), "DOTW", false, MaskPassword(ratecheckRQ));
                    }
                    #endregion parse response
                }
                else
                {
                    Audit.Add(traceid, EventType.CheckRates.ToString(), "exception while supplier booking interation", string.Empty, "DOTW", false, MaskPassword(ratecheckRQ), ratecheckRS);
                }
                #endregion perform supplier interation
            }
            else
            {
                Audit.Add(traceid, EventType.CheckRates.ToString(), "Credentials Not Found", string.Empty, "DOTW");
            }
            return root;
        }
        /// <summary>
        /// Builds the savebooking XML from the chosen RoomTypeCode and the guest details. The
        /// product id is the third '|' part from the end of the whole code, and each room reads its
        /// own '^' segment for rate basis, room type, allocation and changed occupancy. Passenger
        /// names lose their spaces, the first adult is marked leading, and children follow the
        /// adults.
        /// </summary>
        private string CheckRatesRQ(CheckRatesRQ CheckRequest)
        {
            #region md5 password
            Byte[] originalBytes;
            Byte[] encodedBytes;
            MD5 md5 = MD5.Create();

            originalBytes = Encoding.UTF8.GetBytes(_password);
            encodedBytes = md5.ComputeHash(originalBytes);

            string Password = BitConverter.ToString(encodedBytes).Replace("-", "").ToLower();
            #endregion md5 password

            #region  bookRQ
            StringBuilder bookingRQ = new StringBuilder();
            bookingRQ.Append("<customer>");
            bookingRQ.Append("<username>" + _userName + "</username>");
            bookingRQ.Append("<password>" + Password + "</password>");
            bookingRQ.Append("<id>" + _ClientId + "</id>");
            bookingRQ.Append("<source>1</source>");
            bookingRQ.Append("<product>hotel</product>");
            bookingRQ.Append("<request command='savebooking'>");
            bookingRQ.Append("<bookingDetails>");
            bookingRQ.Append("<fromDate>" + CheckRequest.StayDateRange.Start.ToString("yyyy-MM-dd") + "</fromDate>");
            bookingRQ.Append("<toDate>" + CheckRequest.StayDateRange.End.ToString("yyyy-MM-dd") + "</toDate>");
            bookingRQ.Append("<currency>" + CurrencyCode("GBP") + "</currency>");
            // Counting from the end ignores how many rooms the code holds; the last three parts
            // are always hotel id, source id and encrypted text.
            bookingRQ.Append("<productId>" + EscapeXml(CheckRequest.Accommodation.RoomTypeCode.Split('|')[CheckRequest.Accommodation.RoomTypeCode.Split('|').Length - 3]) + "</productId>");


            string extrabed = string.Empty;
            bookingRQ.Append("<rooms no='" + CheckRequest.Rooms.Count() + "'>");
            for (int j = 0; j <= CheckRequest.Rooms.Length - 1; j++)
            {
                // Part 4 of the room's segment is the changed occupancy. The code reads its first
                // character as adults, the second comma part as child count, the third as ages
                // joined by '_' and the fourth as the extra-bed value. With "2,1,5,1" it sends two
                // adults, one child aged 5 and extra bed 1.
                extrabed = CheckRequest.Accommodation.RoomTypeCode.Split('^')[j].Split('|')[4];
                bookingRQ.Append("<room runno='" + j + "'>");
                bookingRQ.Append("<roomTypeCode>" + EscapeXml(CheckRequest.Accommodation.RoomTypeCode.Split('^')[j].Split('|')[2]) + "</roomTypeCode>");
                bookingRQ.Append("<selectedRateBasis>" + EscapeXml(CheckRequest.Accommodation.RoomTypeCode.Split('^')[j].Split('|')[1]) + "</selectedRateBasis>");
                bookingRQ.Append("<allocationDetails>" + EscapeXml(CheckRequest.Accommodation.RoomTypeCode.Split('^')[j].Split('|')[3]) + "</allocationDetails>");
                // Only one character is taken, so the adult count from a changed occupancy is a
                // single digit.
                bookingRQ.Append("<adultsCode>" + ((extrabed != "") ? Convert.ToInt32(extrabed.Substring(0, 1)) : CheckRequest.Rooms[j].TotalAdult) + "</adultsCode>");
                bookingRQ.Append("<actualAdults>" + CheckRequest.Rooms[j].TotalAdult + "</actualAdults>");
                if (extrabed != "")
                {
                    // With a changed occupancy, the children sent are those the supplier proposed;
                    // the actual guests still go in actualChildren below.
                    bookingRQ.Append("<children no='" + EscapeXml(extrabed.Split(',')[1]) + "'>");
                    if (extrabed.Split(',')[1] != "" && extrabed.Split(',')[1] != "0")
                    {
                        for (int l = 0; l <= Convert.ToInt32(extrabed.Split(',')[1]) - 1; l++)
                        {
                            bookingRQ.Append("<child runno='" + l + "'>" + EscapeXml(extrabed.Split(',')[2].Split('_')[l]) + "</child>");
                        }
                    }

                    bookingRQ.Append("</children>");
                }
                else
                {
                    // Without a changed occupancy, children come straight from the booking request
                    // with their ages in request order.
                    bookingRQ.Append("<children no='" + CheckRequest.Rooms[j].TotalChild + "'>");
                    if (CheckRequest.Rooms[j].Childs != null && CheckRequest.Rooms[j].TotalChild > 0)
                    {
                        for (int l = 0; l <= CheckRequest.Rooms[j].Childs.Length - 1; l++)
                        {
                            bookingRQ.Append("<child runno='" + l + "'>" + EscapeXml(CheckRequest.Rooms[j].Childs[l].Age) + "</child>");
                        }
                    }

                    bookingRQ.Append("</children>");
                }
                // actualChildren always describes the real guests from the request, whichever
                // children block was sent above.
                bookingRQ.Append("<actualChildren no='" + CheckRequest.Rooms[j].TotalChild + "'>");
                if (CheckRequest.Rooms[j].Childs != null && CheckRequest.Rooms[j].TotalChild > 0)
                {
                    for (int l = 0; l <= CheckRequest.Rooms[j].Childs.Length - 1; l++)
                    {
                        bookingRQ.Append("<actualChild runno='" + l + "'>" + EscapeXml(CheckRequest.Rooms[j].Childs[l].Age) + "</actualChild>");
                    }
                }

                bookingRQ.Append("</actualChildren>");

                if (extrabed != "")
                {
                    bookingRQ.Append("<extraBed>" + EscapeXml(extrabed.Split(',')[3]) + "</extraBed>");
                }
                bookingRQ.Append("<passengerNationality>" + GetCountry(CheckRequest.GeneralInfo.ClientNationality) + "</passengerNationality>");
                bookingRQ.Append("<passengerCountryOfResidence>" + GetCountry(CheckRequest.GeneralInfo.ClientCountry) + "</passengerCountryOfResidence>");

                bookingRQ.Append("<passengersDetails>");
                // Only the first adult of each room is written as the leading passenger; the rest
                // follow in request order.
                for (int k = 0; k <= CheckRequest.Rooms[j].Adults.Length - 1; k++)
                {
                    if (k == 0)
                    {
                        bookingRQ.Append("<passenger leading='yes'>");
                        bookingRQ.Append("<salutation>" + getsalution(CheckRequest.Rooms[j].Adults[k].Title) + "</salutation>");
                        // Spaces are removed from names, so "Anne Marie" is sent as "AnneMarie".
                        bookingRQ.Append("<firstName>" + EscapeXml(CheckRequest.Rooms[j].Adults[k].FirstName.Replace(" ", "")) + "</firstName>");
                        bookingRQ.Append("<lastName>" + EscapeXml(CheckRequest.Rooms[j].Adults[k].LastName.Replace(" ", "")) + "</lastName>");
                        bookingRQ.Append("</passenger>");

                    }
                    else
                    {
                        bookingRQ.Append("<passenger>");
                        bookingRQ.Append("<salutation>" + getsalution(CheckRequest.Rooms[j].Adults[k].Title) + "</salutation>");
                        bookingRQ.Append("<firstName>" + EscapeXml(CheckRequest.Rooms[j].Adults[k].FirstName.Replace(" ", "")) + "</firstName>");
                        bookingRQ.Append("<lastName>" + EscapeXml(CheckRequest.Rooms[j].Adults[k].LastName.Replace(" ", "")) + "</lastName>");
                        bookingRQ.Append("</passenger>");
                    }
                }
                // Children are listed as passengers too, with their own salutation codes.
                if (CheckRequest.Rooms[j].Childs != null && CheckRequest.Rooms[j].Childs.Length > 0)
                {
                    for (int k = 0; k <= CheckRequest.Rooms[j].Childs.Length - 1; k++)
                    {
                        bookingRQ.Append("<passenger>");
                        bookingRQ.Append("<salutation>" + getsalution(CheckRequest.Rooms[j].Childs[k].Title) + "</salutation>");
                        bookingRQ.Append("<firstName>" + EscapeXml(CheckRequest.Rooms[j].Childs[k].FirstName.Replace(" ", "")) + "</firstName>");
                        bookingRQ.Append("<lastName>" + EscapeXml(CheckRequest.Rooms[j].Childs[k].LastName.Replace(" ", "")) + "</lastName>");
                        bookingRQ.Append("</passenger>");
                    }
                }
                bookingRQ.Append("</passengersDetails>");

                bookingRQ.Append("<specialRequests count='0'>");
                bookingRQ.Append("</specialRequests>");

                // No special requests are sent and bedding preference is always zero.
                bookingRQ.Append("<beddingPreference>0</beddingPreference>");
                bookingRQ.Append("</room>");
            }
            bookingRQ.Append("</rooms>");
            bookingRQ.Append("</bookingDetails>");
            bookingRQ.Append("</request>");
            bookingRQ.Append("</customer>");
            #endregion  bookRQ

            return bookingRQ.ToString();
        }

        /// <summary>
        /// convert checkrates RS to class
        /// </summary>
        /// <param name="PreBookingRS"></param>
        /// <param name="CheckRatesRequest"></param>
        /// <returns></returns>
        private string CheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            // Parses the unconfirmed bookitinerary reply. Status stays "Fail" unless the reply is
            // successful and has product nodes; then the total is the sum of the products' service
            // prices, converted, and Status becomes "Success". The cancel policies are set per
            // product, so the last product's policies are returned. Inner errors put the exception
            // message into Status; outer errors return the message itself instead of XML.
            string root = string.Empty;
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.LoadXml(PreBookingRS);

                CheckRatesRS objCheck = new CheckRatesRS();

                XmlNode precheck = xmldoc.SelectSingleNode("result");
                objCheck.TraceId = traceid;
                objCheck.Status = "Fail";

                // A reply without a result or successful element makes this access throw, and the
                // outer catch returns the exception message.
                if (precheck.SelectSingleNode("successful").InnerText == "TRUE")
                {
                    try
                    {
                        XmlNodeList Roomnode = precheck.SelectNodes("product");
                        if (Roomnode != null && Roomnode.Count > 0)
                        {
                            // The conversion factor comes from the check-rates request, since
                            // _searchRequest is not set on this path.
                            if (CheckRatesRequest.GeneralInfo.RequestedCurrency.ToUpper() != "GBP")
                                ConversionRate = CheckRatesRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                            decimal TotalPrice = decimal.Zero;
                            foreach (XmlNode node in Roomnode)
                            {
                                TotalPrice = TotalPrice + Convert.ToDecimal(node.SelectSingleNode("servicePrice/formatted").InnerText);
                                CancelPenaltiesType cannel = new CancelPenaltiesType();
                                XmlNodeList Cancelpolicy = node.SelectNodes("cancellationRules/rule");

                                List<CancelPenaltyType> ct = null;

                                if (Cancelpolicy != null && Cancelpolicy.Count > 0)
                                {
                                    ct = new List<CancelPenaltyType>();
                                    foreach (XmlNode cancel in Cancelpolicy)
                                    {
                                        // No-show rules never become penalties.
                                        if (cancel.SelectSingleNode("noShowPolicy") != null && cancel.SelectSingleNode("noShowPolicy").InnerText.ToLower() == "true")
                                        {
                                            continue;
                                        }
                                        CancelPenaltyType cancelPenalty = new CancelPenaltyType();
                                        cancelPenalty.AmountPercent = new AmountPercentType();
                                        XmlNode charge = cancel.SelectSingleNode("charge");
                                        if (charge != null)
                                        {
                                            cancelPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.Nights;
                                            cancelPenalty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(charge["formatted"].InnerText), 2);
                                        }


                                        // A rule with a to-date runs from its from-date, or now,
                                        // to that date; a rule with only a from-date runs to
                                        // check-out; a rule with neither adds no penalty.
                                        if (cancel["toDate"] != null)
                                        {
                                            CancelPolicy.getCancelPolicyDeadLine(ref cancelPenalty, CheckRatesRequest.Agent, cancel["fromDate"] != null ? Convert.ToDateTime(cancel["fromDate"].InnerText) : DateTime.Now, Convert.ToDateTime(cancel["toDate"].InnerText), traceid, "DOTW", ref ct);
                                            cancelPenalty.AmountPercent.NmbrOfNights = CheckRatesRequest.StayDateRange.End.Subtract(CheckRatesRequest.StayDateRange.Start).Days;
                                        }
                                        else if (cancel["fromDate"] != null)
                                        {
                                            CancelPolicy.getCancelPolicyDeadLine(ref cancelPenalty, CheckRatesRequest.Agent, Convert.ToDateTime(cancel["fromDate"].InnerText), cancel["toDate"] != null ? Convert.ToDateTime(cancel["toDate"].InnerText) : CheckRatesRequest.StayDateRange.End, traceid, "DOTW", ref ct);
                                            cancelPenalty.AmountPercent.NmbrOfNights = CheckRatesRequest.StayDateRange.End.Subtract(CheckRatesRequest.StayDateRange.Start).Days;
                                        }
                                    }
                                }
                                // A product with no usable rule gets the default policy ending at
                                // check-out.
                                if (ct != null && ct.Count > 0) cannel.CancelPenalties = ct.ToArray();
                                else CancelPolicy.getDefaultCancelPolicy(ref cannel, CheckRatesRequest.StayDateRange.End);
                                objCheck.CancelPolicies = cannel;
                            }
                            // For example, products priced 80 and 70 with a factor of 1.2 give a
                            // total amount of "180.00".
                            objCheck.TotalAmount = Convert.ToString(Math.Round(TotalPrice * ConversionRate, 2));
                            objCheck.Status = "Success";
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception message replaces the status, so callers see it in place of
                        // "Fail".
                        objCheck.Status = ex.Message;
                        Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "DOTW");
                    }
                }
                root = Common.Serialize(objCheck);
            }
            catch (Exception ex)
            {
                root = ex.Message;
                Audit.Add(traceid, EventType.CheckRates.ToString(), ex.Message, ex.ToString(), "DOTW");
            }
            return root;
        }
        /// <summary>
        /// Booking Confirm Request Generated
        /// </summary>
        /// <param name="CheckRequest"></param>
        /// <returns></returns>
        private string BookingItineraryRQ(CheckRatesRQ CheckRequest)
        {
            // Reads the savebooking reply saved by CheckRates under the same traceid; its
            // returnedCode is the booking code. Booking type 1 with confirm "no" asks for the
            // itinerary without confirming it, and the reply is saved for BookingConfirm.
            XmlDocument ratercheckXml = new XmlDocument();
            ratercheckXml.XmlResolver = null;
            ratercheckXml.LoadXml(Audit.FetchHotelXml("DOTW/Booking/CheckRates_RS_" + traceid, ""));

            #region md5 password
            Byte[] originalBytes;
            Byte[] encodedBytes;
            MD5 md5 = MD5.Create();

            originalBytes = Encoding.UTF8.GetBytes(_password);
            encodedBytes = md5.ComputeHash(originalBytes);

            string Password = BitConverter.ToString(encodedBytes).Replace("-", "").ToLower();
            #endregion md5 password

            #region  confirm bookRQ
            StringBuilder bookingConfirm = new StringBuilder();
            bookingConfirm.Append("<customer>");
            bookingConfirm.Append("<username>" + _userName + "</username>");
            bookingConfirm.Append("<password>" + Password + "</password>");
            bookingConfirm.Append("<id>" + _ClientId + "</id>");
            bookingConfirm.Append("<source>1</source>");
            bookingConfirm.Append("<request command='bookitinerary'>");
            bookingConfirm.Append("<bookingDetails>");
            bookingConfirm.Append("<bookingType>1</bookingType>");
            bookingConfirm.Append("<bookingCode>" + EscapeXml(ratercheckXml.SelectSingleNode("result/returnedCode").InnerText) + "</bookingCode>");
            bookingConfirm.Append("<confirm>no</confirm>");
            bookingConfirm.Append("<sendCommunicationTo>" + EscapeXml(CheckRequest.EmailId) + "</sendCommunicationTo>");
            bookingConfirm.Append("</bookingDetails>");
            bookingConfirm.Append("</request>");
            bookingConfirm.Append("</customer>");
            #endregion confirm bookRQ
            return bookingConfirm.ToString();
        }

        /// <summary>
        /// Builds the confirming bookitinerary request from both replies saved by CheckRates. It
        /// sends the same booking code with booking type 2 and confirm "yes", and lists each
        /// product's code, service price and allocation details from the unconfirmed reply under
        /// testPricesAndAllocation. A missing saved file or element makes it throw, and Book logs
        /// that.
        /// </summary>
        private string BookingConfirm(HotelBookRQ BookRequest)
        {
            XmlDocument ratercheckXml = new XmlDocument();
            ratercheckXml.XmlResolver = null;
            ratercheckXml.LoadXml(Audit.FetchHotelXml("DOTW/Booking/CheckRates_RS_" + traceid, ""));
            XmlDocument bookingResultXml = new XmlDocument();
            bookingResultXml.XmlResolver = null;
            bookingResultXml.LoadXml(Audit.FetchHotelXml("DOTW/Booking/BookItinerary_RS_" + traceid, ""));

            #region md5 password
            Byte[] originalBytes;
            Byte[] encodedBytes;
            MD5 md5 = MD5.Create();

            originalBytes = Encoding.UTF8.GetBytes(_password);
            encodedBytes = md5.ComputeHash(originalBytes);

            string Password = BitConverter.ToString(encodedBytes).Replace("-", "").ToLower();
            #endregion md5 password

            #region  confirm bookRQ
            StringBuilder bookingConfirm = new StringBuilder();
            bookingConfirm.Append("<customer>");
            bookingConfirm.Append("<username>" + _userName + "</username>");
            bookingConfirm.Append("<password>" + Password + "</password>");
            bookingConfirm.Append("<id>" + _ClientId + "</id>");
            bookingConfirm.Append("<source>1</source>");
            bookingConfirm.Append("<request command='bookitinerary'>");
            bookingConfirm.Append("<bookingDetails>");
            bookingConfirm.Append("<bookingType>2</bookingType>");
            bookingConfirm.Append("<bookingCode>" + EscapeXml(ratercheckXml.SelectSingleNode("result/returnedCode").InnerText) + "</bookingCode>");
            bookingConfirm.Append("<confirm>yes</confirm>");
            bookingConfirm.Append("<sendCommunicationTo>" + EscapeXml(BookRequest.EmailId) + "</sendCommunicationTo>");
            bookingConfirm.Append("<testPricesAndAllocation>");
            // One service element per product in the saved itinerary reply; a product without a
            // code attribute makes this throw.
            foreach (XmlNode bookingXml in bookingResultXml.SelectNodes("result/product"))
            {
                bookingConfirm.Append("<service referencenumber='" + EscapeXml(bookingXml.Attributes["code"].InnerText) + "'>");
                bookingConfirm.Append("<testPrice>" + EscapeXml(bookingXml.SelectSingleNode("servicePrice/formatted").InnerText) + "</testPrice>");
                bookingConfirm.Append("<allocationDetails>" + EscapeXml(bookingXml.SelectSingleNode("allocationDetails").InnerText) + "</allocationDetails>");

                bookingConfirm.Append("</service>");
            }


            bookingConfirm.Append("</testPricesAndAllocation>");
            bookingConfirm.Append("</bookingDetails>");
            bookingConfirm.Append("</request>");
            bookingConfirm.Append("</customer>");
            #endregion confirm bookRQ
            return bookingConfirm.ToString();
        }
        #endregion CheckRates

        #region book, confirmbooking request
        /// <summary>
        /// Chooses the booking path by whether CheckRates saved an itinerary reply for this
        /// traceid: if so, BookingConfirm confirms it, otherwise GetBookingRQ sends a one-step
        /// confirmbooking. The request is only sent when the app setting IsBookingLive is "1".
        /// Returns the serialized HotelBookRS, or an empty string when nothing was sent or parsing
        /// failed; the response file is saved in every case.
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {
            string BookRS = string.Empty;
            bool status = false;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string BookingResponse = string.Empty; string BookingRequest = string.Empty;
                traceid = BookRequest.TraceId;
                #region generate prebook request
                try
                {
                    // An empty or missing saved itinerary reply sends the booking down the
                    // one-step confirmbooking path.
                    if (!String.IsNullOrEmpty(Audit.FetchHotelXml("DOTW/Booking/BookItinerary_RS_" + traceid, "")))
                    {
                        BookingRequest = BookingConfirm(BookRequest);
                        Audit.SaveXml("DOTW/Booking/RQ_" + traceid, MaskPassword(BookingRequest), "");
                    }
                    else//if no precheck rs object
                    {
                        BookingRequest = GetBookingRQ(BookRequest);
                        Audit.SaveXml("DOTW/Booking/RQ_" + traceid, MaskPassword(BookingRequest), "");
                    }
                }
                catch (Exception ex)
                {
                    HotelBookingLog(traceid, EventType.Book.ToString(), "error while generating book request: Exception- " + ex.Message, ex.ToString(), "DOTW");
                }

                #endregion generate prebook request

                #region make supplier interation
                // The checks short-circuit, so an empty request or a non-live setting never
                // reaches the supplier and falls into the failure branch below.
                if (BookingRequest != string.Empty && ConfigurationManager.AppSettings["IsBookingLive"] == "1" && GetSupplierRS(BookingRequest, ref BookingResponse))
                {
                    #region parse response
                    try
                    {
                        BookRS = GetBookingRS(BookingResponse, BookRequest, ref status);
                        Audit.Add(traceid, EventType.Book.ToString(), "successfull supplier interation", string.Empty, "DOTW", true, MaskPassword(BookingRequest), BookingResponse);
                        // The booking detail is stored with the success flag from GetBookingRS,
                        // the masked request, the raw reply and both serialized objects.
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "DOTW", BookRequest.Agent.UserName, status.ToString(), MaskPassword(BookingRequest), BookingResponse, Core.Common.Serialize(BookRequest), BookRS, "DOTW");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.Book.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "DOTW", false, MaskPassword(BookingRequest));
                        HotelBookingLog(traceid, EventType.Book.ToString(), "exception while parsing booking response: Exception- " + ex.Message, ex.ToString() + " | Request:-" + MaskPassword(BookingRequest), "DOTW");
                    }

                    #endregion parse response
                }
                else
                {
                    Audit.Add(traceid, EventType.Book.ToString(), "exception while supplier booking interation", string.Empty, "DOTW", false, MaskPassword(BookingRequest), BookingResponse);
                    HotelBookingLog(traceid, EventType.Book.ToString(), "exception while supplier booking interation", "Request:-" + MaskPassword(BookingRequest) + " Response:-" + BookingResponse, "DOTW");

                }
                // Saved even when no call was made, in which case the file holds an empty string.
                Audit.SaveXml("DOTW/Booking/RS_" + traceid, BookingResponse, "");
                #endregion make supplier interation
            }
            else
                HotelBookingLog(traceid, EventType.Book.ToString(), "Credentials Not Found", "", "DOTW");
            return BookRS;
        }

        /// <summary>
        /// Builds a single-step confirmbooking request with the same product id, room segments,
        /// occupancy handling and passenger list as CheckRatesRQ; it is used when no saved
        /// itinerary reply exists for this traceid.
        /// </summary>
        private string GetBookingRQ(HotelBookRQ BookRequest)
        {
           
            string Password;
            #region md5 password
            Byte[] originalBytes;
            Byte[] encodedBytes;
            MD5 md5 = MD5.Create();

            originalBytes = Encoding.UTF8.GetBytes(_password);
            encodedBytes = md5.ComputeHash(originalBytes);

            Password = BitConverter.ToString(encodedBytes).Replace("-", "").ToLower();
            #endregion md5 password

            #region book request
            StringBuilder bookingRQ = new StringBuilder();
            bookingRQ.Append("<customer>");
            bookingRQ.Append("<username>" + _userName + "</username>");
            bookingRQ.Append("<password>" + Password + "</password>");
            bookingRQ.Append("<id>" + _ClientId + "</id>");
            bookingRQ.Append("<source>1</source>");
            bookingRQ.Append("<product>hotel</product>");
            bookingRQ.Append("<request command='confirmbooking'>");
            bookingRQ.Append("<bookingDetails>");
            bookingRQ.Append("<fromDate>" + BookRequest.StayDateRange.Start.ToString("yyyy-MM-dd") + "</fromDate>");
            bookingRQ.Append("<toDate>" + BookRequest.StayDateRange.End.ToString("yyyy-MM-dd") + "</toDate>");
            bookingRQ.Append("<currency>" + CurrencyCode("GBP") + "</currency>");
            // As in CheckRatesRQ, the third '|' part from the end of the whole code is the hotel
            // id appended by GetRoomCombination.
            bookingRQ.Append("<productId>" + EscapeXml(BookRequest.Accommodation.RoomTypeCode.Split('|')[BookRequest.Accommodation.RoomTypeCode.Split('|').Length - 3]) + "</productId>");

            string extrabed = string.Empty;
            bookingRQ.Append("<rooms no='" + BookRequest.Rooms.Count() + "'>");
            for (int j = 0; j <= BookRequest.Rooms.Length - 1; j++)
            {
                extrabed = BookRequest.Accommodation.RoomTypeCode.Split('^')[j].Split('|')[4];
                bookingRQ.Append("<room runno='" + j + "'>");
                bookingRQ.Append("<roomTypeCode>" + EscapeXml(BookRequest.Accommodation.RoomTypeCode.Split('^')[j].Split('|')[2]) + "</roomTypeCode>");
                bookingRQ.Append("<selectedRateBasis>" + EscapeXml(BookRequest.Accommodation.RoomTypeCode.Split('^')[j].Split('|')[1]) + "</selectedRateBasis>");
                bookingRQ.Append("<allocationDetails>" + EscapeXml(BookRequest.Accommodation.RoomTypeCode.Split('^')[j].Split('|')[3]) + "</allocationDetails>");
                bookingRQ.Append("<adultsCode>" + ((extrabed != "") ? Convert.ToInt32(extrabed.Substring(0, 1)) : BookRequest.Rooms[j].TotalAdult) + "</adultsCode>");
                bookingRQ.Append("<actualAdults>" + BookRequest.Rooms[j].TotalAdult + "</actualAdults>");
                if (extrabed != "")
                {
                    bookingRQ.Append("<children no='" + EscapeXml(extrabed.Split(',')[1]) + "'>");
                    if (extrabed.Split(',')[1] != "" && extrabed.Split(',')[1] != "0")
                    {
                        for (int l = 0; l <= Convert.ToInt32(extrabed.Split(',')[1]) - 1; l++)
                        {
                            bookingRQ.Append("<child runno='" + l + "'>" + EscapeXml(extrabed.Split(',')[2].Split('_')[l]) + "</child>");
                        }
                    }

                    bookingRQ.Append("</children>");
                }
                else
                {
                    bookingRQ.Append("<children no='" + BookRequest.Rooms[j].TotalChild + "'>");
                    if (BookRequest.Rooms[j].Childs != null && BookRequest.Rooms[j].TotalChild > 0)
                    {
                        for (int l = 0; l <= BookRequest.Rooms[j].Childs.Length - 1; l++)
                        {
                            bookingRQ.Append("<child runno='" + l + "'>" + EscapeXml(BookRequest.Rooms[j].Childs[l].Age) + "</child>");
                        }
                    }

                    bookingRQ.Append("</children>");
                }
                bookingRQ.Append("<actualChildren no='" + BookRequest.Rooms[j].TotalChild + "'>");
                if (BookRequest.Rooms[j].Childs != null && BookRequest.Rooms[j].TotalChild > 0)
                {
                    for (int l = 0; l <= BookRequest.Rooms[j].Childs.Length - 1; l++)
                    {
                        bookingRQ.Append("<actualChild runno='" + l + "'>" + EscapeXml(BookRequest.Rooms[j].Childs[l].Age) + "</actualChild>");
                    }
                }

                bookingRQ.Append("</actualChildren>");

                if (extrabed != "")
                {
                    bookingRQ.Append("<extraBed>" + EscapeXml(extrabed.Split(',')[3]) + "</extraBed>");
                }
                bookingRQ.Append("<passengerNationality>" + GetCountry(BookRequest.GeneralInfo.ClientNationality) + "</passengerNationality>");
                bookingRQ.Append("<passengerCountryOfResidence>" + GetCountry(BookRequest.GeneralInfo.ClientCountry) + "</passengerCountryOfResidence>");
                bookingRQ.Append("<passengersDetails>");
                for (int k = 0; k <= BookRequest.Rooms[j].Adults.Length - 1; k++)
                {
                    if (k == 0)
                    {
                        bookingRQ.Append("<passenger leading='yes'>");
                        bookingRQ.Append("<salutation>" + getsalution(BookRequest.Rooms[j].Adults[k].Title) + "</salutation>");
                        bookingRQ.Append("<firstName>" + EscapeXml(BookRequest.Rooms[j].Adults[k].FirstName.Replace(" ", "")) + "</firstName>");
                        bookingRQ.Append("<lastName>" + EscapeXml(BookRequest.Rooms[j].Adults[k].LastName.Replace(" ", "")) + "</lastName>");
                        bookingRQ.Append("</passenger>");

                    }
                    else
                    {
                        bookingRQ.Append("<passenger>");
                        bookingRQ.Append("<salutation>" + getsalution(BookRequest.Rooms[j].Adults[k].Title) + "</salutation>");
                        bookingRQ.Append("<firstName>" + EscapeXml(BookRequest.Rooms[j].Adults[k].FirstName.Replace(" ", "")) + "</firstName>");
                        bookingRQ.Append("<lastName>" + EscapeXml(BookRequest.Rooms[j].Adults[k].LastName.Replace(" ", "")) + "</lastName>");
                        bookingRQ.Append("</passenger>");
                    }
                }
                if (BookRequest.Rooms[j].Childs != null && BookRequest.Rooms[j].Childs.Length > 0)
                {
                    for (int k = 0; k <= BookRequest.Rooms[j].Childs.Length - 1; k++)
                    {
                        bookingRQ.Append("<passenger>");
                        bookingRQ.Append("<salutation>" + getsalution(BookRequest.Rooms[j].Childs[k].Title) + "</salutation>");
                        bookingRQ.Append("<firstName>" + EscapeXml(BookRequest.Rooms[j].Childs[k].FirstName.Replace(" ", "")) + "</firstName>");
                        bookingRQ.Append("<lastName>" + EscapeXml(BookRequest.Rooms[j].Childs[k].LastName.Replace(" ", "")) + "</lastName>");
                        bookingRQ.Append("</passenger>");
                    }
                }
                bookingRQ.Append("</passengersDetails>");

                bookingRQ.Append("<specialRequests count='0'>");
                bookingRQ.Append("</specialRequests>");

                bookingRQ.Append("<beddingPreference>0</beddingPreference>");
                bookingRQ.Append("</room>");
            }
            bookingRQ.Append("</rooms>");
            bookingRQ.Append("</bookingDetails>");
            bookingRQ.Append("</request>");
            bookingRQ.Append("</customer>");
            #endregion book request

            return bookingRQ.ToString();
        }


        /// <summary>
        /// Parses a booking reply into a serialized HotelBookRS. Status starts as "Fail", becomes
        /// "Success" when the successful element reads TRUE and "OnRequest" for any other value.
        /// SupplierRef joins every booking code with '|', for example "A1|A2", which
        /// CancelBookingRQRS later splits. The success flag is returned through status.
        /// </summary>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {

            string root = string.Empty;
            try
            {
                XmlDocument xmldocument = new XmlDocument();
                xmldocument.XmlResolver = null;
                // An empty reply leaves the document empty; SelectNodes still returns an empty
                // list, and the deserialization below then throws and is logged, leaving Status at
                // "Fail".
                if (!string.IsNullOrEmpty(BookingRS))
                    xmldocument.LoadXml(BookingRS.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", ""));
                HotelBookRS objbooking = new HotelBookRS();
                XmlNodeList bookNode = xmldocument.SelectNodes("result/bookings");
                objbooking.FileBookingId = BookingRQ.FileBookingId;
                objbooking.Status = "Fail";
                if (bookNode != null)
                {
                    try
                    {
                        SerializeDeserialize<Result> serialize = new SerializeDeserialize<Result>();
                        Result objResult = serialize.DeserializeData(xmldocument.OuterXml);

                        foreach (var bookingcode in objResult.Bookings.Booking)
                        {
                            objbooking.SupplierRef += (!string.IsNullOrEmpty(objbooking.SupplierRef) ? "|" + bookingcode.BookingCode : bookingcode.BookingCode);
                        }


                        // status is true only for the exact text TRUE.
                        status = (xmldocument.SelectSingleNode("result/successful").InnerText == "TRUE" ? true : false);

                        objbooking.Status = (xmldocument.SelectSingleNode("result/successful").InnerText == "TRUE" ? "Success" : "OnRequest");
                        // One fixed image tag is removed from the confirmation text before it is
                        // passed on as important information.
                        objbooking.ImportantInfo = xmldocument.SelectSingleNode("result/confirmationText").InnerText.Replace("<img src=\"http://xmldev.dotwconnect.com/images/logo.gif\">", "");
                    }
                    catch (Exception ex)
                    {
                        HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "DOTW");
                    }
                }

                root = Common.Serialize(objbooking);
            }
            catch (Exception ex)
            {
                HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "DOTW");
            }
            return root;
        }
        #endregion book request creation

        #region cancel request creation
        /// <summary>
        /// Cancels each booking code in the '|' separated SupplierRef in turn. For each, a first
        /// cancelbooking without confirmation returns the penalty, and a second call with
        /// confirmation and that penalty completes it, giving status "Confirmed" and the service
        /// code as CancelId. The request object is changed along the way (SupplierRef, CancelId,
        /// CancellationCharge). root is overwritten per code, so the returned result describes the
        /// last one.
        /// </summary>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string root = string.Empty;
            string CancelBookingResponse = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    string supref = CancelRequest.SupplierRef;
                    foreach (string bookingRef in supref.Split('|'))
                    {
                        // CancelId "0" makes CancelRQ send confirm "no" without a penalty block.
                        CancelRequest.CancelId = "0";
                        CancelRequest.SupplierRef = bookingRef;
                        string CancelBookingRequest = CancelRQ(CancelRequest);
                        Audit.SaveXml("DOTW/Cancel/RQ_" + bookingRef + "_" + traceid, MaskPassword(CancelBookingRequest), "");
                        if (GetSupplierRS(CancelBookingRequest, ref CancelBookingResponse))
                        {
                            try
                            {

                                Audit.SaveXml("DOTW/Cancel/RS_" + bookingRef + "_" + traceid, CancelBookingResponse, "");
                                XmlDocument xmldoc = new XmlDocument();
                                xmldoc.XmlResolver = null;
                                xmldoc.LoadXml(CancelBookingResponse);
                                HotelCancelRQRS cancel = new HotelCancelRQRS();
                                cancel.CancelStatus = "Fail";
                                XmlNode hold = xmldoc.SelectSingleNode("result/services");
                                if (hold != null)
                                {
                                    // CancelId "1" makes CancelRQ send confirm "yes" together with
                                    // the penalty charge read from the first reply.
                                    CancelRequest.CancelId = "1";
                                    // The charge is taken as the text of the element's first
                                    // child; a reply without this path makes this throw and the
                                    // catch logs it.
                                    CancelRequest.CancellationCharge = hold.SelectSingleNode("service/cancellationPenalty/charge").FirstChild.Value;
                                    CancelBookingRequest = CancelRQ(CancelRequest);
                                    if (GetSupplierRS(CancelBookingRequest, ref CancelBookingResponse))
                                    {
                                        xmldoc.LoadXml(CancelBookingResponse);
                                        hold = xmldoc.SelectSingleNode("result/services");
                                        if (hold != null)
                                        {
                                            cancel.CancelId = hold.SelectSingleNode("service/@code").InnerText;
                                            cancel.CancelStatus = "Confirmed";
                                        }
                                    }
                                    else
                                    {
                                        // The failure detail is read from the reply kept in the
                                        // response variable; when that reply is a serialized error
                                        // rather than a supplier error, the lookup fails and the
                                        // catch logs it.
                                        xmldoc.LoadXml(CancelBookingResponse);
                                        cancel.ErrorMsg = xmldoc.SelectSingleNode("result/request/error/extraDetails").InnerText;
                                    }
                                }
                                // A first call without a services element leaves status "Fail"
                                // with no error message.
                                root = Common.Serialize(cancel);
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "DOTW");
                            }
                        }

                    }
                }
                else Audit.Add(traceid, EventType.Cancel.ToString(), "Credentials Not Found", "", "DOTW");
            }
            catch (Exception ex)
            {
                root = ex.Message;
                Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "DOTW");
            }
            return root;
        }

        /// <summary>
        /// Builds a cancelbooking request for one booking code, with confirm "no" when CancelId is
        /// "0" and "yes" otherwise. Only CancelId "1" adds the penalty block.
        /// </summary>
        public string CancelRQ(HotelCancelRQRS CancelRequest)
        {
            string Password;

            #region md5 password
            Byte[] originalBytes;
            Byte[] encodedBytes;
            MD5 md5 = MD5.Create();

            originalBytes = Encoding.UTF8.GetBytes(_password);
            encodedBytes = md5.ComputeHash(originalBytes);

            Password = BitConverter.ToString(encodedBytes).Replace("-", "").ToLower();
            #endregion md5 password

            #region  cancelHotelRQ
            StringBuilder cancelBooking = new StringBuilder();
            cancelBooking.Append("<customer>");
            cancelBooking.Append("<username>" + _userName + "</username>");
            cancelBooking.Append("<password>" + Password + "</password>");
            cancelBooking.Append("<id>" + _ClientId + "</id>");
            cancelBooking.Append("<source>1</source>");
            cancelBooking.Append("<request command='cancelbooking'>");
            cancelBooking.Append("<bookingDetails>");
            cancelBooking.Append("<bookingType>1</bookingType>");
            // A reference containing "HTL" is split on '-' and its third part is sent, so
            // "AB-HTL-789" sends "789"; such a reference with fewer than three parts throws.
            if (CancelRequest.SupplierRef.Contains("HTL"))
            {
                cancelBooking.Append("<bookingCode>" + EscapeXml(CancelRequest.SupplierRef.Split('-')[2]) + "</bookingCode>");
            }
            else
            {
                cancelBooking.Append("<bookingCode>" + EscapeXml(CancelRequest.SupplierRef) + "</bookingCode>");
            }
            cancelBooking.Append("<confirm>" + (CancelRequest.CancelId == "0" ? "no" : "yes") + "</confirm>");
            if (CancelRequest.CancelId == "1")
            {
                cancelBooking.Append("<testPricesAndAllocation>");
                cancelBooking.Append("<service referencenumber='" + EscapeXml(CancelRequest.SupplierRef.Contains("HTL") ? CancelRequest.SupplierRef.Split('-')[2] : CancelRequest.SupplierRef) + "'>");
                cancelBooking.Append("<penaltyApplied>" + EscapeXml(CancelRequest.CancellationCharge) + "</penaltyApplied>");
                cancelBooking.Append("</service>");
                cancelBooking.Append("</testPricesAndAllocation>");
            }
            cancelBooking.Append("</bookingDetails>");
            cancelBooking.Append("</request>");
            cancelBooking.Append("</customer>");

            #endregion  cancelHotelRQ

            return cancelBooking.ToString();
        }
        #endregion cancel request creation

        #region common
        /// <summary>
        /// Posts one request to HotelActionURL and returns the body through pSearchRS. The result
        /// is false when the body contains an unsuccessful flag, with the body still returned, and
        /// false with a serialized error document when any exception occurs, including HTTP error
        /// statuses thrown by GetResponse. The XML declaration is removed from the body, which lets
        /// replies be concatenated and wrapped.
        /// </summary>
        private bool GetSupplierRS(string pRequest, ref string pSearchRS)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(HotelActionURL));

                request.ContentType = "text/xml;charset=utf-8";
                request.Method = "POST";
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(pRequest);
                // ServicePointManager.SecurityProtocol is a process-wide setting, so this affects
                // every later HTTPS connection in the process, not only this request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                }
                using (HttpWebResponse _httpResponse = (HttpWebResponse)request.GetResponse())
                {
                    StreamReader stream;
                    // Only a gzip Content-Encoding is decompressed; any other body is read as it
                    // arrives.
                    if (_httpResponse.Headers.Get("Content-Encoding") != null && _httpResponse.Headers.Get("Content-Encoding").ToLower() == "gzip") stream = new StreamReader(new GZipStream(_httpResponse.GetResponseStream(), CompressionMode.Decompress));
                    else stream = new StreamReader(_httpResponse.GetResponseStream());
                    pSearchRS = stream.ReadToEnd().Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "");
                    // The test is a plain substring match on the exact upper-case text.
                    if (pSearchRS.Contains("<successful>FALSE</successful>"))
                        return false;
                }
            }
            catch (Exception ex)
            {
                pSearchRS = SerializeError(ex.Message, traceid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// removes the hashed password from a request before it is logged
        /// </summary>
        private static string MaskPassword(string request)
        {
            // Null or empty requests are returned unchanged.
            if (string.IsNullOrEmpty(request))
                return request;
            // The lazy pattern replaces each password element on its own, so a wrapped multi-city
            // request with several elements has every one masked.
            return Regex.Replace(request, "<password>.*?</password>", "<password>****</password>");
        }

        /// <summary>
        /// escapes a value for use as XML element text or attribute content
        /// </summary>
        private static string EscapeXml(object value)
        {
            // Convert.ToString gives an empty string for null, and SecurityElement.Escape replaces
            // the five XML special characters, so "A&B" becomes "A&amp;B".
            return System.Security.SecurityElement.Escape(Convert.ToString(value));
        }

        /// <summary>
        /// Matches case-insensitively and returns 0 for any code not in the switch; only "GBP" is
        /// passed in this class.
        /// </summary>
        public int CurrencyCode(string currency)
        {
            #region Currency
            //373 Australian Dollar 
            //392 Canadian Dollar 
            //366 Emirati Dirham 
            //509 Thai Baht 
            //497 Singapore Dollar 
            //492 Saudi Riyal 
            //487 Qatari Riyal 
            //478 New Zealand Dollar 
            //439 Jordanian Dinar 
            //416 UK & Ireland Pound Sterling 
            //413 Euro 
            //394 Swiss Franc 
            //520 USD Dollar
            #endregion
            int currencyCode = 0;
            switch (currency.ToUpper())
            {
                case "AUD":
                    {
                        currencyCode = 373;
                        break;
                    }
                case "CAD":
                    {
                        currencyCode = 392;
                        break;
                    }
                case "AED":
                    {
                        currencyCode = 366;
                        break;
                    }
                case "THB":
                    {
                        currencyCode = 509;
                        break;
                    }
                case "SGD":
                    {
                        currencyCode = 497;
                        break;
                    }
                case "SAR":
                    {
                        currencyCode = 492;
                        break;
                    }
                case "QAR":
                    {
                        currencyCode = 487;
                        break;
                    }
                case "NZD":
                    {
                        currencyCode = 478;
                        break;
                    }
                case "JOD":
                    {
                        currencyCode = 439;
                        break;
                    }
                case "GBP":
                    {
                        currencyCode = 416;
                        break;
                    }
                case "EUR":
                    {
                        currencyCode = 413;
                        break;
                    }
                case "CHF":
                    {
                        currencyCode = 394;
                        break;
                    }
                case "USD":
                    {
                        currencyCode = 520;
                        break;
                    }


            }
            return currencyCode;
        }

        #region Country
        /// <summary>
        /// Maps a two-letter code, case-insensitively, to the supplier's country value. A null
        /// input is treated as "uk", and any code without a case falls to the default, which
        /// returns the same value as "uk". Some codes map to an empty string, which is then sent as
        /// an empty element.
        /// </summary>
        public string GetCountry(string CountryName)
        {
            string Country = "";
            if (CountryName == null) CountryName = "uk";

            switch (CountryName.ToLower())
            {
                case "af": Country = "26";// Afghanistan";
                    break;
                case "al": Country = "90";// Albania";
                    break;
                case "dz": Country = "187";// Algeria";
                    break;
                case "ad": Country = "55";// Andorra";
                    break;
                case "ao": Country = "200";// Angola";
                    break;
                case "ai": Country = "151";// Anguilla";
                    break;
                case "ag": Country = "137";// Antigua And Barbuda";
                    break;
                case "ar": Country = "107";// Argentina";
                    break;
                case "am": Country = "153";// Armenia";
                    break;
                case "aw": Country = "138";// Aruba";
                    break;
                case "au": Country = "28";// Australia";
                    break;
                case "at": Country = "56";// Austria";
                    break;
                case "az": Country = "";// Azerbaijan";
                    break;
                case "bs": Country = "108";// Bahamas";
                    break;
                case "bh": Country = "1";// Bahrain";
                    break;
                case "bd": Country = "19";// Bangladesh";
                    break;
                case "bb": Country = "139";// Barbados";
                    break;
                case "by": Country = "57";// Belarus";
                    break;
                case "be": Country = "58";// Belgium";
                    break;
                case "bz": Country = "136";// Belize";
                    break;
                case "bj": Country = "201";// Benin";
                    break;
                case "bm": Country = "103";// Bermuda";
                    break;
                case "bt": Country = "27";// Bhutan";
                    break;
                case "bo": Country = "124";// Bolivia";
                    break;
                case "ba": Country = "";// Bosnia and Herzegovina";
                    break;
                case "bw": Country = "202";// Botswana";
                    break;
                case "br": Country = "109";// Brazil";
                    break;
                case "vg": Country = "148";// British Virgin Island";
                    break;
                case "bn": Country = "166";// Brunei";
                    break;
                case "bg": Country = "60";// Bulgaria";
                    break;
                case "bf": Country = "203";// Burkina Faso";
                    break;
                case "bi": Country = "204";// Burundi";
                    break;
                case "kh": Country = "167";// Cambodia";
                    break;
                case "cm": Country = "206";// Cameroon";
                    break;
                case "ca": Country = "100";// Canada";
                    break;
                case "cv": Country = "205";// Cape Verde Islands";
                    break;
                case "ky": Country = "149";// Cayman Islands";
                    break;
                case "cf": Country = "207";// Central African Republic";
                    break;
                case "zz": Country = "";// Channel Islands";
                    break;
                case "cl": Country = "110";// Chile";
                    break;
                case "cn": Country = "168";// China";
                    break;
                case "co": Country = "111";// Colombia";
                    break;
                case "km": Country = "211";// Comoros";
                    break;
                case "ck": Country = "35";// Cook Islands";
                    break;
                case "cr": Country = "125";// Costa Rica";
                    break;
                case "hr": Country = "61";// Croatia";
                    break;
                case "cu": Country = "112";// Cuba";
                    break;
                case "cw": Country = "325";// Curacao";
                    break;
                case "cy": Country = "62";// Cyprus";
                    break;
                case "cz": Country = "63";// Czech Republic";
                    break;
                case "dk": Country = "64";// Denmark";
                    break;
                case "dj": Country = "213";// Djibouti";
                    break;
                case "do": Country = "143";// Dominican Republic";
                    break;
                case "tl": Country = "";// East Timor";
                    break;
                case "ec": Country = "114";// Ecuador";
                    break;
                case "eg": Country = "7";// Egypt";
                    break;
                case "sv": Country = "126";// El Salvador";
                    break;
                case "gq": Country = "215";// Equatorial Guinea";
                    break;
                case "er": Country = "214";// Eritrea";
                    break;
                case "ee": Country = "155";// Estonia";
                    break;
                case "et": Country = "198";// Ethiopia";
                    break;
                case "fo": Country = "96";// Faeroe Islands";
                    break;
                case "fj": Country = "29";// Fiji Islands";
                    break;
                case "fi": Country = "65";// Finland";
                    break;
                case "fr": Country = "66";// France";
                    break;
                case "gf": Country = "134";// French Guiana";
                    break;
                case "pf": Country = "30";// French Polynesia";
                    break;
                case "ga": Country = "216";// Gabon";
                    break;
                case "gm": Country = "217";// Gambia";
                    break;
                case "ge": Country = "156";// Georgia";
                    break;
                case "de": Country = "67";// Germany";
                    break;
                case "gh": Country = "218";// Ghana";
                    break;
                case "gi": Country = "68";// Gibraltar";
                    break;
                case "gr": Country = "69";// Greece";
                    break;
                case "gl": Country = "105";// Greenland";
                    break;
                case "gd": Country = "141";// Grenada";
                    break;
                case "gp": Country = "135";// Guadeloupe";
                    break;
                case "gu": Country = "46";// Guam";
                    break;
                case "gt": Country = "127";// Guatemala";
                    break;
                case "gn": Country = "219";// Guinea";
                    break;
                case "gw": Country = "220";// Guinea-Bissau";
                    break;
                case "gy": Country = "145";// Guyana";
                    break;
                case "ht": Country = "130";// Haiti";
                    break;
                case "hn": Country = "115";// Honduras";
                    break;
                case "hk": Country = "169";// Hong Kong";
                    break;
                case "hu": Country = "70";// Hungary";
                    break;
                case "is": Country = "89";// Iceland";
                    break;
                case "in": Country = "20";// India";
                    break;
                case "id": Country = "170";// Indonesia";
                    break;
                case "ir": Country = "8";// Iran";
                    break;
                case "iq": Country = "16";// Iraq";
                    break;
                case "ie": Country = "71";// Ireland";
                    break;
                case "il": Country = "17";// Israel";
                    break;
                case "it": Country = "72";// Italy";
                    break;
                case "ci": Country = "212";// Ivory Coast";
                    break;
                case "jm": Country = "116";// Jamaica";
                    break;
                case "jp": Country = "171";// Japan";
                    break;
                case "jo": Country = "9";// Jordan";
                    break;
                case "kz": Country = "157";// Kazakhstan";
                    break;
                case "ke": Country = "188";// Kenya";
                    break;
                case "xk": Country = ""; // Kosovo";
                    break;
                case "kw": Country = "2";// Kuwait";
                    break;
                case "kg": Country = "158";// Kyrgyzstan";
                    break;
                case "la": Country = "172";// Laos";
                    break;
                case "lv": Country = "73";// Latvia";
                    break;
                case "lb": Country = "10";// Lebanon";
                    break;
                case "ls": Country = "189";// Lesotho";
                    break;
                case "lr": Country = "221";// Liberia";
                    break;
                case "ly": Country = "190";// Libya";
                    break;
                case "li": Country = "92";// Liechtenstein";
                    break;
                case "lt": Country = "74";// Lithuania";
                    break;
                case "lu": Country = "75";// Luxembourg";
                    break;
                case "mo": Country = "185";// Macau";
                    break;
                case "mg": Country = "199";// Madagascar";
                    break;
                case "mw": Country = "222";// Malawi";
                    break;
                case "my": Country = "173";// Malaysia";
                    break;
                case "mv": Country = "21";// Maldives";
                    break;
                case "mt": Country = "76";// Malta";
                    break;
                case "mq": Country = "131";// Martinique";
                    break;
                case "mr": Country = "224";// Mauritania";
                    break;
                case "mu": Country = "191";// Mauritius";
                    break;
                case "mx": Country = "117";// Mexico";
                    break;
                case "fm": Country = "38";// Micronesia";
                    break;
                case "md": Country = "159";// Moldova";
                    break;
                case "mc": Country = "97";// Monaco";
                    break;
                case "mn": Country = "184";// Mongolia";
                    break;
                case "me": Country = "99";// Montenegro";
                    break;
                case "ma": Country = "11";// Morocco";
                    break;
                case "mz": Country = "226";// Mozambique";
                    break;
                case "mm": Country = "";// Myanmar";
                    break;
                case "na": Country = "227";// Namibia";
                    break;
                case "np": Country = "23";// Nepal";
                    break;
                case "nl": Country = "77";// Netherlands";
                    break;
                case "an": Country = "255";// Netherlands-Antilles";
                    break;
                case "nc": Country = "40";// New Caledonia";
                    break;
                case "nz": Country = "31";// New Zealand";
                    break;
                case "ni": Country = "128";// Nicaragua";
                    break;
                case "ne": Country = "228";// Niger";
                    break;
                case "ng": Country = "192";// Nigeria";
                    break;
                case "nu": Country = "41";// Niue";
                    break;
                case "kp": Country = "183";// North Korea";
                    break;
                case "mp": Country = "43";// Northern Mariana Islands";
                    break;
                case "no": Country = "78";// Norway";
                    break;
                case "om": Country = "5";// Oman";
                    break;
                case "pk": Country = "24";// Pakistan";
                    break;
                case "pa": Country = "129";// Panama";
                    break;
                case "pg": Country = "44";// Papua New Guinea";
                    break;
                case "py": Country = "118";// Paraguay";
                    break;
                case "pe": Country = "119";// Peru";
                    break;
                case "ph": Country = "174";// Philippines";
                    break;
                case "pl": Country = "79";// Poland";
                    break;
                case "pt": Country = "80";// Portugal";
                    break;
                case "pr": Country = "133";// Puerto Rico";
                    break;
                case "qa": Country = "3";// Qatar";
                    break;
                case "td": Country = "208";// Republic of Chad";
                    break;
                case "ml": Country = "223";// Republic of Mali";
                    break;
                case "pw": Country = "180";// Republic of Palau";
                    break;
                case "sm": Country = "95";// Republic of San Marino";
                    break;
                case "  ": Country = "";// Republic of Serbia";
                    break;
                case "ro": Country = "81";// Romania";
                    break;
                case "ru": Country = "160";// Russia";
                    break;
                case "rw": Country = "299";// Rwanda";
                    break;
                case "kn": Country = "144";// Saint Kitts and Nevis";
                    break;
                case "lc": Country = "";// Saint Lucia";
                    break;
                case "vc": Country = "147";// Saint Vincent and Grenadines";
                    break;
                case "ws": Country = "54";// Samoa";
                    break;
                case "st": Country = "230";// Sao Tome e Principe";
                    break;
                case "sa": Country = "4";// Saudi Arabia";
                    break;
                case "sn": Country = "231";// Senegal";
                    break;
                case "rs": Country = "98";// Serbia";
                    break;
                case "sc": Country = "193";// Seychelles";
                    break;
                case "sl": Country = "232";// Sierra Leone";
                    break;
                case "sg": Country = "175";// Singapore";
                    break;
                case "sk": Country = "82";// Slovakia";
                    break;
                case "si": Country = "83";// Slovenia";
                    break;
                case "sb": Country = "32";// Solomon Islands";
                    break;
                case "za": Country = "194";// South Africa";
                    break;
                case "kr": Country = "176";// South Korea";
                    break;
                case "es": Country = "84";// Spain";
                    break;
                case "lk": Country = "";// Sri Lanka";
                    break;
                case "sd": Country = "12";// Sudan";
                    break;
                case "sr": Country = "146";// Suriname";
                    break;
                case "sz": Country = "234";// Swaziland";
                    break;
                case "se": Country = "85";// Sweden";
                    break;
                case "ch": Country = "86";// Switzerland";
                    break;
                case "sy": Country = "13";// Syria";
                    break;
                case "tw": Country = "177";// Taiwan";
                    break;
                case "tj": Country = "161";// Tajikistan";
                    break;
                case "tz": Country = "252";// Tanzania";
                    break;
                case "th": Country = "178";// Thailand";
                    break;
                case "cd": Country = ""; // The Democratic Republic of the Congo";
                    break;
                case "mk": Country = ""; // The Former Yugoslav Republic of Macedonia";
                    break;
                case "tg": Country = "235";// Togo";
                    break;
                case "to": Country = "48";// Tonga";
                    break;
                case "tt": Country = "140";// Trinidad And Tobago";
                    break;
                case "tn": Country = "14";// Tunisia";
                    break;
                case "tr": Country = "87";// Turkey";
                    break;
                case "tm": Country = "162";// Turkmenistan";
                    break;
                case "tc": Country = "121";// Turks And Caicos Islands";
                    break;
                case "ug": Country = "236";// Uganda";
                    break;
                case "ua": Country = "163";// Ukraine";
                    break;
                case "ae": Country = "6";// United Arab Emirates";
                    break;
                case "uk": Country = "88";// United Kingdom";
                    break;
                case "uy": Country = "122";// Uruguay";
                    break;
                case "vi": Country = "132";// Us Virgin Islands";
                    break;
                case "us": Country = "102";// Usa";
                    break;
                case "uz": Country = "164";// Uzbekistan";
                    break;
                case "vu": Country = "50";// Vanuatu";
                    break;
                case "ve": Country = "123";// Venezuela";
                    break;
                case "vn": Country = "179";// Vietnam";
                    break;
                case "ye": Country = "15";// Yemen";
                    break;
                case "zm": Country = "196";// Zambia";
                    break;
                case "zw": Country = "197";// Zimbabwe";
                    break;
                default: Country = "88"; // United Kingdom";
                    break;
            }
            return Country;
        }
        #endregion Country

        /// <summary>
        /// Returns an empty string for any id outside the five listed cases.
        /// </summary>
        public string GetRating(int id)
        {
            #region Rating
            //559 One star hotel
            //560 Two star hotel
            //561 Three star hotel
            //562 Four star hotel
            //563 Five star hotel
            #endregion
            switch (id)
            {
                case 559: return "1"; //One star hotel
                case 560: return "2"; //Two star hotel
                case 561: return "3"; //Three star hotel
                case 562: return "4"; //Four star hotel
                case 563: return "5"; //Five star hotel
                default: return "";
            }
        }
        /// <summary>
        /// Lower-cases the title and removes dots, so "Mrs." and "MRS" both match "mrs"; unknown
        /// titles return "0". A null title throws.
        /// </summary>
        public string getsalution(string code)
        {
            #region Salution
            //558 Dr
            //1328 Sir.
            //1671 Madam.
            //2224 Madam
            //3801 Sir/Madam
            //9234 Messrs.
            //14629 Master
            //14630 Single
            //14631 Infant
            //14632 Child
            //15134 Miss.
            //147 Mr.
            //148 Ms.
            //149 Mrs.
            #endregion

            switch (code.ToLower().Replace(".", ""))
            {
                case "child": return "14632";
                case "dr": return "558";
                case "madam": return "1671";
                case "messrs": return "9234";
                case "miss": return "15134";
                case "mr": return "147";
                case "mrs": return "149";
                case "ms": return "148";
                case "sir": return "1328";
                case "sir/madam": return "3801";
                default: return "0";
            }
        }
        #region MealPlan
        /// <summary>
        /// Gives the name for a rate basis id, which MapHotelBoardBasis.GetMappedBoardBasis then
        /// maps to a board code; two ids share the name All Inclusive, and any unknown id is
        /// returned unchanged.
        /// </summary>
        public string getMealType(string code)
        {
            #region Mealplan
            //0 Room Only
            //15064 Do Not Use - Self Catering
            //1331 Breakfast
            //1333 All Inclusive Half Board
            //1334 Half Board
            //1335 Full Board (Restricted choice)
            //1336 All Inclusive Full Board
            #endregion
            switch (code)
            {

                case "-1": return "Best Available";
                case "0": return "Room Only";
                case "1": return "All Rates";
                case "1331": return "Breakfast";
                case "15064": return "Do Not Use - Self Catering";
                case "1334": return "Half Board";
                case "1335": return "Full Board";
                case "1333": return "All Inclusive";
                case "1336": return "All Inclusive";
                default: return code;
            }
        }
        #endregion MealPlan

        #region getPrice
        /// <summary>
        /// Returns the larger of the minimum selling price and the total, rounded to two places,
        /// reading each from its formatted child when present and from the node's own text
        /// otherwise. A minimum of zero or a missing minimum node falls back to the total; minimum
        /// 100 with total 90 gives 100.00.
        /// </summary>
        public decimal GetPrice(XmlNode NodeMinPrice, XmlNode NodeTotal)
        {
            #region local variables
            decimal AmountBeforeTax = 0;
            decimal Minimumsp = 0;
            decimal RoomprizeExcltax = 0;
            #endregion local variables
            #region Get Room Details
            if (NodeMinPrice != null)
            {
                if (NodeMinPrice.SelectSingleNode("formatted") != null)
                    Minimumsp = Convert.ToDecimal(NodeMinPrice.SelectSingleNode("formatted").InnerText);
                else
                    Minimumsp = Convert.ToDecimal(NodeMinPrice.InnerText);
            }
            if (NodeTotal.SelectSingleNode("formatted") != null)
                RoomprizeExcltax = Convert.ToDecimal(NodeTotal.SelectSingleNode("formatted").InnerText);
            else
                RoomprizeExcltax = Convert.ToDecimal(NodeTotal.InnerText);

            if (Minimumsp != 0 && Minimumsp > RoomprizeExcltax)
                AmountBeforeTax = Math.Round(Minimumsp, 2);
            else
                AmountBeforeTax = Math.Round(RoomprizeExcltax, 2);
            #endregion Get Room Details
            return AmountBeforeTax;
        }
        #endregion getPrice
        #endregion common

        #region Properties
        /// <summary>
        /// Returns false when no credentials are found, and every entry point that calls it then
        /// only logs "Credentials Not Found".
        /// </summary>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            // The supplier key passed here is "DOW", not "DOTW" as used elsewhere in this class.
            // The result also fills the credential fields.
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref _ClientId, traceid, "DOW", true);
        }
        #endregion

        #region Encryption/Decryption
        /// <summary>
        /// Builds "total|currency|date" and encodes it. The date is the first rule's from-date,
        /// else its to-date, in yyyy-MM-dd form; with no rules it is today. When the first rule has
        /// neither date, no date part is added.
        /// </summary>
        private string GetInfo(string total, string currency, XmlNodeList Cancelpolicy)
        {
            string encryptInfo = string.Empty;
            encryptInfo = total + "|" + currency;
            if (Cancelpolicy != null && Cancelpolicy.Count > 0)
            {
                if (Cancelpolicy[0]["fromDate"] != null)
                    encryptInfo = encryptInfo + "|" + Convert.ToDateTime(Cancelpolicy[0]["fromDate"].InnerText).ToString("yyyy-MM-dd");
                else if (Cancelpolicy[0]["toDate"] != null)
                    encryptInfo = encryptInfo + "|" + Convert.ToDateTime(Cancelpolicy[0]["toDate"].InnerText).ToString("yyyy-MM-dd");
            }
            else
                encryptInfo = encryptInfo + "|" + DateTime.Now.ToString("yyyy-MM-dd");
            return EncryptDecryptData.Encode(encryptInfo);
        }

        /// <summary>
        /// Same layout as the XmlNodeList overload, using the first deserialized rule; a rules
        /// object with an empty rule list makes the index throw.
        /// </summary>
        private string GetInfo(string total, string currency, CancellationRules cancellationRules)
        {
            string encryptInfo = string.Empty;
            encryptInfo = total + "|" + currency;
            if (cancellationRules != null)
            {
                if (cancellationRules.Rule[0].FromDate != null)
                    encryptInfo = encryptInfo + "|" + Convert.ToDateTime(cancellationRules.Rule[0].FromDate).ToString("yyyy-MM-dd");
                else if (cancellationRules.Rule[0].ToDate != null)
                    encryptInfo = encryptInfo + "|" + Convert.ToDateTime(cancellationRules.Rule[0].ToDate).ToString("yyyy-MM-dd");
            }
            else
                encryptInfo = encryptInfo + "|" + DateTime.Now.ToString("yyyy-MM-dd");
            return EncryptDecryptData.Encode(encryptInfo);
        }

        /// <summary>
        /// Encodes "total|currency|yyyy-MM-dd"; GetRoomCombination passes the unconverted total,
        /// the first room's currency and the free-cancellation expiry date.
        /// </summary>
        private string EncryptInfo(string total, string currency, DateTime dateTime)
        {
            return EncryptDecryptData.Encode(total + "|" + currency + "|" + dateTime.ToString("yyyy-MM-dd"));
        }
        #endregion Encryption
    }
}
