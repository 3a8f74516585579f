/*
 * Connects the booking engine to one hotel supplier over SOAP-style XML posted by HTTP. Each
 * public entry point loads credentials into instance fields, records the trace id, builds a
 * request envelope as a string, posts it through GetSupplierRS and maps the reply into the
 * engine's response types. Search saves the raw availability reply under an audit key built from
 * the trace id. Search_Filter and Price read that saved XML back, so on the same instance Search
 * should run first for a call to avoid a second supplier request. The parsers set ConversionRate
 * from the request when the requested currency is not GBP, USD or EUR, and multiply supplier
 * amounts by it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using HotelBookingEngine;
using Core;
using System.Data;
using System.Configuration;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Security;

namespace HotelSources
{
    /// <summary>
    /// The instance fields carry the context of the current call: credentials, the search request,
    /// the trace id and the conversion rate. Every entry point overwrites them, so an instance
    /// holds one call's state at a time and the private builders read it from there rather than
    /// from parameters.
    /// </summary>
    public class Olympia : IHotel
    {
        #region private variables
        /// <summary>
        /// Filled by reference in getCredentials and written, XML-escaped, into the security header
        /// of every request envelope.
        /// </summary>
        public string _userName = string.Empty;
        public string _password = string.Empty;
        /// <summary>
        /// Third credential value from getCredentials, sent as the Context element next to the user
        /// name and password.
        /// </summary>
        public string _OlympiaContext = string.Empty;
        /// <summary>
        /// Base address read from the OlympiaUrl app setting, with a built-in default when the
        /// setting is missing. Callers append an operation name such as "hotelavail", "hotelres" or
        /// "hotelcancel", and GetSupplierRS then appends the endpoint suffix.
        /// </summary>
        public static string HotelActionURL = ConfigurationManager.AppSettings["OlympiaUrl"] ?? "http://parsys.olympia.it/NewAvailabilityServlet/";
        /// <summary>
        /// GetSupplierRS appends this suffix to every address that does not contain "hotelinfo".
        /// </summary>
        public static string HotelActionEndPoint = "/OTA2014Compact";
        /// <summary>
        /// Set by Search and Price and read by GetSearchRQ, GetSearchRS, GetRoomRS,
        /// GetRoomCombination and the GetInfo overloads, so those helpers depend on one of the two
        /// entry points having run first.
        /// </summary>
        private HotelSearchRQ _searchRequest = null;
        /// <summary>
        /// Set from the incoming request at each entry point and used both as the audit log key and
        /// inside the audit file names, which is how Price and Search_Filter find the response that
        /// Search saved.
        /// </summary>
        private string traceid = string.Empty;
        /// <summary>
        /// Starts at 1 so amounts pass through unchanged for GBP, USD and EUR. The parsers
        /// overwrite it for other currencies, and the new value stays on the instance for later
        /// calls.
        /// </summary>
        private decimal ConversionRate = 1;
        #endregion
        #region Constructor
        public Olympia()
        {
        }
        #endregion

        #region Search
        /// <summary>
        /// This method is used to search hotels
        /// </summary>
        /// <param name="pSearchRequest"></param>
        /// <param name="responses"></param>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            // The outer try makes Search log any failure under the trace id instead of throwing,
            // so the caller's response is left with whatever was added before the error.
            try
            {
                // Credentials must be in the fields before any envelope is built. When they are
                // missing, the failure is logged and the response is not touched.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    // Stored so the private request builder and parser, which take no request
                    // parameter, can read the dates, rooms, currency and meal type.
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    // Passed by reference to GetSearchRS: SupplierCount grows by every hotel the
                    // supplier returned and ParseCount by every hotel that got a price. Both go
                    // into the success audit record.
                    Int32 SupplierCount = 0;
                    Int32 ParseCount = 0;
                    // An empty MealType means a fresh search against the supplier. A non-empty one
                    // is handled by Search_Filter, which re-parses the response already saved for
                    // this trace id and keeps only rates with the requested board basis.
                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType))
                    {
                        string searchRQ = string.Empty;
                        string searchRS = string.Empty;
                        try
                        {
                            // A comma in the city code means several supplier city codes. Each one
                            // gets its own request, and the requests run in parallel.
                            if (pSearchRequest.Request.HotelCity.OlympiaCode.Contains(","))
                            {
                                string ResponseXml = string.Empty;
                                string RequestXml = string.Empty;
                                // Parallel results are collected in a separate response and merged
                                // into the caller's response only after every city has finished.
                                // The caller's Filter is assigned so the rating and meal values
                                // gathered while parsing end up in the filter the caller returns.
                                HotelSearchRS response_multi = new HotelSearchRS();
                                response_multi.HotelStays = new List<HotelStay>();
                                response_multi.Filter = response.Filter;
                                // One lock object is shared by all loop bodies for this search.
                                object syncRoot = new object();
                                System.Threading.Tasks.Parallel.ForEach(pSearchRequest.Request.HotelCity.OlympiaCode.Split(','), (CityCode) =>
                                {
                                    // Because OlympiaCode contains a comma, GetSearchRQ puts this
                                    // single city code into HotelLocation.
                                    var request = GetSearchRQ(CityCode);
                                    string cityRS = string.Empty;
                                    // On success, cityRS holds the reply with its XML declaration
                                    // and default namespace already removed by GetSupplierRS.
                                    if (GetSupplierRS(request, HotelActionURL + "hotelavail", ref cityRS))
                                    {
                                        // The string appends, the additions to response_multi and
                                        // the by-reference counters are shared by all parallel
                                        // iterations, so they are serialized here; the HTTP call
                                        // above stays outside the lock and can overlap.
                                        lock (syncRoot)
                                        {
                                            // The XML declaration is cut from each request so the
                                            // concatenated requests can sit under the single
                                            // HotelRequests root used when they are saved.
                                            RequestXml += request.Replace("<?xml version='1.0' encoding='utf-8'?>", "");
                                            ResponseXml += cityRS;
                                            GetSearchRS(cityRS, ref response_multi, ref SupplierCount, ref ParseCount);
                                        }
                                    }
                                    else
                                    {
                                        // A failed city is saved under a name that includes the
                                        // city code. GetSupplierRS also returns false when the
                                        // reply reports zero hotels or NotProcessed, so a city
                                        // with no availability is logged here as well.
                                        Audit.SaveXml("Olympia/Search/RQ_" + CityCode + traceid, request, "");
                                        Audit.SaveXml("Olympia/Search/RS_" + CityCode + traceid, cityRS, "");
                                        Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "Olympia", false, request, cityRS, 0, 0);
                                    }
                                });
                                // Only when at least one city produced a priced hotel are the
                                // combined request and response saved and merged. Otherwise the
                                // caller's response stays as it was and no success audit is
                                // written.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    // The combined responses are saved under the same name the
                                    // single-city path uses, wrapped in a HotelResults root, which
                                    // is the root that GetRoomRS selects when Price reads this
                                    // file back.
                                    Audit.SaveXml("Olympia/Search/RQ_" + traceid, "<HotelRequests>" + RequestXml + "</HotelRequests>", "");
                                    Audit.SaveXml("Olympia/Search/RS_" + traceid, "<HotelResults>" + ResponseXml + "</HotelResults>", "");
                                    // The merged stays are appended after any stays already in the
                                    // caller's list, so response.HotelStays must not be null at
                                    // this point.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();
                                    Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "Olympia", true, "<HotelRequests>" + RequestXml + "</HotelRequests>", "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, ParseCount);
                                }
                            }
                            else
                            {
                                // Single-city path: an empty city code makes GetSearchRQ use
                                // OlympiaCode (or the hotel code) directly.
                                searchRQ = GetSearchRQ("");
                                Audit.SaveXml("Olympia/Search/RQ_" + traceid, searchRQ, "");
                            }
                        }
                        catch (Exception ex)
                        {
                            // If building the request throws, searchRQ stays empty and the
                            // supplier call below still runs with it, so that failure is also
                            // logged by the else branch.
                            Audit.Add(traceid, EventType.Search.ToString(), "error while generating search request:-" + ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
                        }
                        // The comma check is repeated so the multi-city path, already finished
                        // above, skips the single supplier call and its failure logging.
                        if (!pSearchRequest.Request.HotelCity.OlympiaCode.Contains(",") && GetSupplierRS(searchRQ, HotelActionURL + "hotelavail", ref searchRS))
                        {
                            try
                            {
                                 // Wrapped in HotelResults to match the multi-city save, so Price
                                 // and Search_Filter see the same layout either way.
                                 Audit.SaveXml("Olympia/Search/RS_" + traceid, "<HotelResults>" + searchRS + "</HotelResults>", "");
                                 // The single-city reply is parsed straight into the caller's
                                 // response, with no intermediate list.
                                 GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                                 Audit.Add(traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "Olympia", true, searchRQ, searchRS, SupplierCount, ParseCount);
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, EventType.Search.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "Olympia", false, searchRQ, "", 0, 0);
                            }
                        }
                        else
                        {
                            // Only the single-city path logs here; multi-city failures were
                            // already logged city by city inside the parallel loop.
                            if (!pSearchRequest.Request.HotelCity.OlympiaCode.Contains(","))
                            {
                                Audit.SaveXml("Olympia/Search/RS_" + traceid, searchRS, "");
                                Audit.Add(traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "Olympia", false, searchRQ, searchRS, 0, 0);
                            }
                        }
                    }
                    else
                        Search_Filter(ref response);
                }
                else
                    Audit.Add(traceid, EventType.Search.ToString(), "Credentials Not Found", string.Empty, "Olympia", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Re-parses the availability XML that Search saved for the current trace id instead of
        /// calling the supplier again. GetSearchRS applies the MealType filter and appends it to
        /// each hotel code, so the caller receives the same hotels reduced to rates with the
        /// requested board basis.
        /// </summary>
        public void Search_Filter(ref HotelSearchRS response)
        {
            // Any error is logged and the response keeps whatever GetSearchRS had already added.
            try
            {
                string pSearchRS = string.Empty;
                try
                {
                    // These counts are local and discarded, because no success audit is written on
                    // the filter path.
                    Int32 SupplierCount = 0;
                    Int32 ParseCount = 0;
                    // Reads by traceid, which Search set before branching here. The saved document
                    // has a HotelResults root, and GetSearchRS finds hotels with a path that
                    // matches under any root.
                    pSearchRS = Audit.FetchHotelXml("Olympia/Search/RS_" + traceid, "");
                    GetSearchRS(pSearchRS, ref response, ref SupplierCount, ref ParseCount);
                }
                catch (Exception ex)
                {
                    // The serialized request is logged so the failing meal filter can be seen
                    // together with the error.
                    Audit.Add(traceid, EventType.Search.ToString(), "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), "Olympia", false, Core.Common.Serialize<HotelSearchRQ>(_searchRequest), "", 0, 0);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
            }
        }

        #endregion

        #region Price

        /// <summary>
        /// This method is used to get the roomwise pricedetails && rooms combinations for selected hotel
        /// </summary>
        /// <param name="pSearchRequest"></param>
        /// <param name="HotelId"></param>
        /// <returns></returns>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            // Stays empty unless a hotel matching HotelId is found and serialized, so the caller
            // receives an empty string on every failure path.
            string response = string.Empty;
            try
            {
                // Price is a separate entry point, so credentials, the stored request and the
                // trace id are set again here.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    string searchRQ = string.Empty;
                    string pSearchRS = string.Empty;
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    try
                    {
                        // The response saved by Search for this trace id is reused when present.
                        // Only when nothing is found is a new single-city availability request
                        // built.
                        pSearchRS = Audit.FetchHotelXml("Olympia/Search/RS_" + traceid, "");
                        if (pSearchRS == string.Empty)
                        {
                            searchRQ = GetSearchRQ("");
                        }
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.Room.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
                    }
                    // When the saved XML was found, the short-circuit skips the supplier call and
                    // parses that XML directly.
                    if (pSearchRS != string.Empty || GetSupplierRS(searchRQ, HotelActionURL + "hotelavail", ref pSearchRS))
                    {
                        try
                        {
                            // A non-empty searchRQ means the reply was fetched just now. It is
                            // wrapped in HotelResults, the root GetRoomRS selects, and saved so
                            // later calls can reuse it; the saved copy already has that root.
                            if (!string.IsNullOrEmpty(searchRQ))
                            {
                                pSearchRS = "<HotelResults>" + pSearchRS + "</HotelResults>";
                                Audit.SaveXml("Olympia/Search/RS_" + traceid, pSearchRS, "");
                            }
                            // HotelId is split on '|': part 0 looks up static data, part 1 must
                            // equal the supplier hotel code, and an optional part 2 is a meal
                            // filter. For example "123|ABC|Half Board" selects supplier hotel ABC
                            // and keeps only half-board rates.
                            response = GetRoomRS(pSearchRS, HotelId);
                            // The parsed room response is saved under a name that combines trace
                            // id and source, for use by later booking steps.
                            Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.Olympia, response, "");
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.Room.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "Olympia", false, searchRQ, "", 0, 0);
                        }
                    }
                    else
                        Audit.Add(traceid, EventType.Room.ToString(), "exception while supplier interation", string.Empty, "Olympia", false, searchRQ, pSearchRS, 0, 0);
                }
                else
                    Audit.Add(traceid, EventType.Room.ToString(), "Credentials Not Found", string.Empty, "Olympia", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Room.ToString(), ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
            }
            return response;
        }
        #endregion


        #region Search private methods

        /// <summary>
        /// This method is used to frame search reqest xml
        /// </summary>
        /// <param name="CityCode"></param>
        /// <returns></returns>
        private string GetSearchRQ(string CityCode = "")
        {
            // Builds the availability envelope: a security header with escaped credentials and
            // context, then a body with currency, guest country, either one hotel or a city
            // location, the stay dates and one RoomCandidate per requested room.
            StringBuilder searchRQ = new StringBuilder();

            searchRQ.Append("<?xml version='1.0' encoding='utf-8'?>");
            searchRQ.Append("<soap-env:Envelope xmlns:soap-env='http://schemas.xmlsoap.org/soap/envelope/'>");
            searchRQ.Append("<soap-env:Header>");
            searchRQ.Append("<wsse:Security xmlns:wsse='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd'>");
            searchRQ.Append("<wsse:Username>" + SecurityElement.Escape(_userName) + "</wsse:Username>");
            searchRQ.Append("<wsse:Password>" + SecurityElement.Escape(_password) + "</wsse:Password>");
            searchRQ.Append("<Context>" + SecurityElement.Escape(_OlympiaContext) + "</Context>");
            searchRQ.Append("</wsse:Security>");
            searchRQ.Append("</soap-env:Header>");
            searchRQ.Append("<soap-env:Body>");
            searchRQ.Append("<OTA_HotelAvailRQ xmlns='http://parsec.es/hotelapi/OTA2014Compact' DetailLevel='2' CancelPenalties='1'>");
            searchRQ.Append("<HotelSearch AvailableOnly='1'>");
            // Every value taken from the request is passed through SecurityElement.Escape so that
            // characters such as quotes and ampersands cannot break the XML.
            searchRQ.Append("<Currency Code='" + SecurityElement.Escape(_searchRequest.GeneralInfo.RequestedCurrency) + "'/>");
            searchRQ.Append("<GuestCountry Code='" + SecurityElement.Escape(_searchRequest.GeneralInfo.ClientCountry) + "'/>");

            // A set OlympiaHC narrows the search to one hotel. Its first and last characters are
            // removed before sending, so a value of "[H1]" is sent as "H1". A one-character value
            // makes Substring throw, and Search logs that as a request-building error.
            if (!string.IsNullOrEmpty(_searchRequest.Request.HotelCity.OlympiaHC))
                searchRQ.Append("<HotelRef HotelCode='" + SecurityElement.Escape(_searchRequest.Request.HotelCity.OlympiaHC.Remove(_searchRequest.Request.HotelCity.OlympiaHC.Length - 1).Substring(1)) + "'/>");
            else
                searchRQ.Append("<HotelLocation CityCode='" + SecurityElement.Escape(_searchRequest.Request.HotelCity.OlympiaCode.Contains(",") ? CityCode : _searchRequest.Request.HotelCity.OlympiaCode) + "'/>");

            // Dates are sent as yyyy-MM-dd using only the date part of the stay range.
            searchRQ.Append("<DateRange Start='" + _searchRequest.Request.StayDateRange.Start.ToString("yyyy-MM-dd") + "' End='" + _searchRequest.Request.StayDateRange.End.ToString("yyyy-MM-dd") + "'/>");
            // RPH numbers the rooms from 1 in request order. GetSearchRS and GetRoomCombination
            // match the response's rooms back to requested rooms by this number.
            int roomSeq = 0;
            searchRQ.Append("<RoomCandidates>");
            foreach (RoomStayCandidatesType item in _searchRequest.Request.Rooms)
            {
                roomSeq++;
                // The guest count with PaxCode "8" supplies the AgeCode C guests and their ages.
                // When it is absent, the room gets only the A guests.
                var child = item.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                searchRQ.Append("<RoomCandidate RPH='" + roomSeq + "'>");
                searchRQ.Append("<Guests>");
                // The guest count with PaxCode "10" must exist. Otherwise FirstOrDefault returns
                // null, reading Count throws, and the caller logs a request-building error.
                searchRQ.Append("<Guest AgeCode='A' Count='" + item.GuestCounts.Where(x => x.PaxCode == "10").FirstOrDefault().Count + "'/>");
                if (child != null)
                {
                    // Writes one Guest element per child with Count fixed at 1 (i never changes)
                    // and the age taken from the j-th comma-separated entry. Count 2 with Age
                    // "5,9" yields two guests aged 5 and 9. Fewer ages than the count throws an
                    // index error.
                    for (int i = 1, j = 0; j <= Convert.ToInt32(child.Count) - 1; j++)
                    {
                        searchRQ.Append("<Guest AgeCode='C' Count='" + i + "' Age='" + SecurityElement.Escape(child.Age.Split(',')[j]) + "'/>");
                    }
                }
                searchRQ.Append("</Guests>");
                searchRQ.Append("</RoomCandidate>");
            }
            searchRQ.Append("</RoomCandidates>");
            searchRQ.Append("</HotelSearch>");
            searchRQ.Append("</OTA_HotelAvailRQ>");
            searchRQ.Append("</soap-env:Body>");
            searchRQ.Append("</soap-env:Envelope>");
            // The returned string starts with a single-quoted XML declaration, which the
            // multi-city path removes before concatenating requests.
            return searchRQ.ToString();
        }

        /// <summary>
        /// This method is used to get searchresponse from response xml
        /// </summary>
        /// <param name="searchRS"></param>
        /// <param name="response"></param>
        /// <param name="SupplierCount"></param>
        /// <param name="ParseCount"></param>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref Int32 SupplierCount, ref Int32 ParseCount)
        {
            // Turns one availability reply, single or wrapped, into HotelStay entries priced at
            // the cheapest available combination. Stays are appended to the given response, and
            // exceptions are logged, so hotels parsed before an error are kept.
            try
            {
                XmlNode node1;
                string BoardType = string.Empty;
                string ParsecHC = string.Empty;

                // Removes the double-quoted form of the declaration; GetSupplierRS removes the
                // single-quoted form.
                searchRS = searchRS.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");
                //Load the XML Response into the XML Document  
                XmlDocument xmlDoc = new XmlDocument();
                // A null XmlResolver keeps LoadXml from fetching any external DTD or entity.
                xmlDoc.XmlResolver = null;
                // The supplier's default namespace is removed so the plain XPath expressions below
                // match without a namespace manager.
                xmlDoc.LoadXml(searchRS.Replace("xmlns=\"http://parsec.es/hotelapi/OTA2014Compact\"", ""));
                // An empty string has already made LoadXml throw by this point; that case goes to
                // the catch and is logged.
                if (!string.IsNullOrEmpty(searchRS))
                {
                    List<HotelStay> hotelResults = new List<HotelStay>();
                    var hotelCodeList = new List<string>();
                    // For any currency other than GBP, USD or EUR, the rate comes from the first
                    // conversion whose FromCurrency is GBP. When no such entry exists,
                    // FirstOrDefault returns null and the parse fails into the catch.
                    if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP" && _searchRequest.GeneralInfo.RequestedCurrency != "USD" && _searchRequest.GeneralInfo.RequestedCurrency != "EUR")
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;

                    decimal roomCombinationTotal = 0, roomCombinationPrice = 0;
                    string rateAmount = string.Empty, boardBasis = string.Empty, bedtype = string.Empty;
                    // Static hotel data is loaded once per request, by country, and cached on the
                    // request. Later calls, including other cities and the filter pass, reuse it;
                    // in the parallel path this runs under the caller's lock.
                    if (_searchRequest.dsHotelData == null)
                    {
                        HotelStaticData htlData = new HotelStaticData();
                        htlData.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                        _searchRequest.dsHotelData = htlData.GetHotelDetail();
                    }

                    // The leading // finds hotels under either a HotelResults wrapper or a bare
                    // reply.
                    var avilableHotels = xmlDoc.SelectNodes("//OTA_HotelAvailRS/Hotels/Hotel");
                    // Counts every hotel returned, priced or not.
                    SupplierCount += avilableHotels.Count;
                    foreach (XmlNode hotel in avilableHotels)
                    {
                        HotelStay ht = new HotelStay();
                        ht.SourceId = (int)HotelSource.Olympia;
                        ht.BasicPropertyInfo = new BasicPropertyInfoType();
                        // The supplier code keys the static-data lookup. GetCommonHotelInfo may
                        // fill name, rating, pictures, address and position, and the supplier
                        // values below only fill what it left empty.
                        ht.BasicPropertyInfo.HotelCode = hotel["Info"].Attributes["HotelCode"].Value;
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, "Olympia", ref response, ref ht);
                        // On the filter pass the meal type is appended after '|', which GetRoomRS
                        // later reads as the third part of the hotel id.
                        ht.BasicPropertyInfo.HotelCode += !string.IsNullOrEmpty(_searchRequest.Request.MealType) ? "|" + _searchRequest.Request.MealType : "";
                        node1 = hotel["Info"].Attributes["HotelName"];
                        if (node1 != null && string.IsNullOrEmpty(ht.BasicPropertyInfo.HotelName))
                            ht.BasicPropertyInfo.HotelName = hotel["Info"].Attributes["HotelName"].Value;
                        node1 = hotel["Info"].Attributes["Rating"];
                        if (node1 != null && string.IsNullOrEmpty(ht.BasicPropertyInfo.StarRating))
                        {
                            // Any '*' is removed from the supplier rating before it is mapped, and
                            // each new rating is added once to the comma-separated rating filter.
                            ht.BasicPropertyInfo.StarRating = HotelProperty.GetStarRating(hotel["Info"].Attributes["Rating"].Value.Replace("*", ""));
                            if (response.Filter.HotelRating == null || !response.Filter.HotelRating.Contains(ht.BasicPropertyInfo.StarRating))
                                response.Filter.HotelRating += (!string.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + ht.BasicPropertyInfo.StarRating;
                        }
                        node1 = hotel.SelectSingleNode("Info/Image");
                        if (string.IsNullOrEmpty(ht.BasicPropertyInfo.HotelPictures) && node1 != null)
                            ht.BasicPropertyInfo.HotelPictures = node1.InnerText;
                        node1 = hotel.SelectSingleNode("Info/Address");
                        // The supplier address is used only when static data gave no address
                        // lines. It then becomes a one-line address.
                        if (node1 != null && node1.SelectSingleNode("AddressLine") != null && (ht.BasicPropertyInfo.Address == null || ht.BasicPropertyInfo.Address.AddressLines == null))
                        {
                            ht.BasicPropertyInfo.Address = new AddressType();
                            ht.BasicPropertyInfo.Address.AddressLines = new string[1];
                            ht.BasicPropertyInfo.Address.AddressLines[0] = node1.SelectSingleNode("AddressLine").InnerText;
                        }
                        node1 = hotel.SelectSingleNode("Info/Position");
                        if (string.IsNullOrEmpty(ht.BasicPropertyInfo.Latitude) && node1 != null)
                        {
                            // Both Lat and Lon attributes must exist once a Position element is
                            // present; a missing one throws into the catch.
                            ht.BasicPropertyInfo.Latitude = node1.Attributes["Lat"].Value;
                            ht.BasicPropertyInfo.Longitude = node1.Attributes["Lon"].Value;
                        }
                        // Totals and per-rate strings are reset for each hotel so values from the
                        // previous hotel do not carry over.
                        roomCombinationTotal = 0; roomCombinationPrice = 0;
                        rateAmount = string.Empty; boardBasis = string.Empty; bedtype = string.Empty;
                        // Walks the requested rooms in order, pricing each one separately before
                        // summing.
                        int roomSeq = 1;
                        foreach (RoomStayCandidatesType RM in _searchRequest.Request.Rooms)
                        {
                            // Picks response rooms whose RPH text contains this room's sequence
                            // number. A room whose RPH lists several numbers, such as "1,2",
                            // serves more than one requested room.
                            var roomList = hotel.SelectNodes("Rooms/Room").Cast<XmlNode>().Where(n => n.Attributes["RPH"].InnerText.Contains(roomSeq.ToString())).ToList();
                            // Reset for each requested room so it tracks the cheapest rate for
                            // that room alone.
                            roomCombinationPrice = 0;
                            foreach (XmlNode room in roomList)
                            {
                                foreach (XmlNode item in room.SelectNodes("RoomRates/RoomRate"))
                                {
                                    #region room
                                    // The MealPlan code is upper-cased, turned into words by
                                    // MealInfo and then mapped. An unknown code becomes "" before
                                    // mapping.
                                    boardBasis = MapHotelBoardBasis.GetMappedBoardBasis(MealInfo(item.Attributes["MealPlan"].InnerText.ToUpper()).ToUpper());
                                    // With no meal filter every rate counts. Otherwise the
                                    // comma-separated, upper-cased MealType list must contain the
                                    // mapped board basis of the rate.
                                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(new char[] { ',' }).Contains(boardBasis))
                                    {
                                        // Each accepted board basis is added once to the
                                        // response-wide meal filter and once to the hotel's own
                                        // meal list.
                                        if (!response.Filter.Meals.Contains(boardBasis))
                                            response.Filter.Meals += (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + boardBasis;
                                        if (ht.BasicPropertyInfo.Meals == null || !ht.BasicPropertyInfo.Meals.Contains(boardBasis))
                                            ht.BasicPropertyInfo.Meals += (!string.IsNullOrEmpty(ht.BasicPropertyInfo.Meals) ? "," : "") + boardBasis;

                                        // The rate's total price comes from the Amount attribute
                                        // of its Total element.
                                        rateAmount = item.SelectSingleNode("Total/@Amount").InnerText;
                                        // Keeps the cheapest accepted rate: the first rate seen
                                        // (price still 0) or any cheaper one replaces it. Rates of
                                        // 120, 95 and 110 leave 95.
                                        if (roomCombinationPrice == 0 || roomCombinationPrice > Convert.ToDecimal(rateAmount))
                                        {
                                            // The bed-type list is built by mapping the raw
                                            // MealPlan code, not the expanded meal name.
                                            bedtype = MapHotelBoardBasis.GetMappedBoardBasis(item.Attributes["MealPlan"].InnerText);
                                            if (ht.BasicPropertyInfo.BedType == null || !ht.BasicPropertyInfo.BedType.Contains(bedtype))
                                                ht.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(ht.BasicPropertyInfo.BedType) ? "," : "") + bedtype;
                                            roomCombinationPrice = Math.Round(Convert.ToDecimal(rateAmount), 2);
                                            CancelPenaltiesType cnxpenalties = new CancelPenaltiesType();
                                            XmlNodeList cnx = item.SelectNodes("CancelPenalties/CancelPenalty");
                                            if (cnx != null && cnx.Count > 0)
                                            {
                                                List<CancelPenaltyType> cnPenalties = new List<CancelPenaltyType>();
                                                foreach (XmlNode cancellation in cnx)
                                                {
                                                    // Penalties whose deadline Units are "0" are
                                                    // skipped.
                                                    if (cancellation.SelectSingleNode("Deadline/@Units").InnerText != "0")
                                                    {
                                                        CancelPenaltyType cp = new CancelPenaltyType();
                                                        cp.AmountPercent = new AmountPercentType();
                                                        cp.AmountPercent.BasisType = AmountPercentTypeBasisType.FlatValue;
                                                        decimal amount = Convert.ToDecimal(cancellation["Charge"].Attributes["Amount"].InnerText);
                                                        // The charge is converted with ConversionRate and
                                                        // rounded to two decimals.
                                                        cp.AmountPercent.Amount = Math.Round((amount) * ConversionRate, 2);

                                                        // The deadline is the stay start moved back by Units
                                                        // days; the string "-" prefix makes that number
                                                        // negative. With Units 3, the deadline is three days
                                                        // before arrival.
                                                        HotelBookingEngine.CancelPolicy.getCancelPolicyDeadLine(ref cp, _searchRequest.Agent, _searchRequest.Request.StayDateRange.Start.AddDays(Convert.ToDouble("-" + cancellation["Deadline"].Attributes["Units"].InnerText)), _searchRequest.Request.StayDateRange.Start, traceid, "Olympia", ref cnPenalties);
                                                    }
                                                }
                                                // Only the penalties that passed the Units check end
                                                // up in the array.
                                                cnxpenalties.CancelPenalties = cnPenalties.ToArray();
                                            }
                                            else
                                                CancelPolicy.getDefaultCancelPolicy(ref cnxpenalties, _searchRequest.Request.StayDateRange.End);
                                            // The hotel's policy text is overwritten whenever a
                                            // cheaper rate is taken, so the rates processed last,
                                            // within the last requested room, decide its final
                                            // value.
                                            ht.BasicPropertyInfo.CnxPolicy = CancelPolicy.getCnxPolicy(cnxpenalties.CancelPenalties);
                                        }
                                    }
                                    #endregion
                                }
                            }
                            // Moves the sequence on before the checks, so a break below cannot
                            // leave it stale for the next room.
                            roomSeq++;
                            // All requested rooms must be priced. Rooms at 95 and 80 give a total
                            // of 175, but any room with no accepted rate resets the total to 0 and
                            // stops the loop, so the hotel is left out.
                            if (roomCombinationPrice > 0)
                                roomCombinationTotal = roomCombinationTotal + roomCombinationPrice;
                            else
                            {
                                roomCombinationTotal = 0;
                                break;
                            }
                            // Adds the bed type of the cheapest rate for this room once more if it
                            // is not already listed.
                            if (ht.BasicPropertyInfo.BedType == null || !ht.BasicPropertyInfo.BedType.Contains(bedtype))
                                ht.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(ht.BasicPropertyInfo.BedType) ? "," : "") + bedtype;
                        }
                        // Only hotels with a positive total are added. The total is converted once
                        // here, so 175 at a rate of 1.2 becomes 210.00.
                        if (roomCombinationTotal > 0)
                        {
                            ht.TotalAmount = Math.Round((roomCombinationTotal * ConversionRate), 2);
                            // ParseCount counts only the hotels actually added.
                            ParseCount += 1;
                            response.HotelStays.Add(ht);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure part-way keeps the stays already added to the response.
                Audit.Add(traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
            }
        }
        #endregion

        #region Room Privae Methods
        /// <summary>
        /// This method is used to frame room response
        /// </summary>
        /// <param name="pPriceRS"></param>
        /// <param name="hotelId"></param>
        /// <returns></returns>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            // Stays empty unless the requested hotel is found, so Price returns an empty string in
            // that case.
            string response = string.Empty;
            try
            {
                // Part 0 is the static-data id and part 1 the supplier hotel code; a third part,
                // when present, is the meal filter.
                string[] hotelIdParts = hotelId.Split('|');
                string meal = string.Empty;
                // Only a hotel id with three or more parts carries a meal filter. An empty third
                // part leaves the filter empty.
                if (hotelId.Split('|').Count() > 2)
                {
                    meal = !string.IsNullOrEmpty(hotelId.Split('|')[2]) ? hotelId.Split('|')[2] : "";
                }
                var result = new HotelRoomRS();
                List<RoomsType> roomList = new List<RoomsType>();
                BasicAmenity roomAmenities = new BasicAmenity();
                string otherFacilities = string.Empty;
                List<HotelBookingEngine.RoomsType> lstRoomInfo = new List<HotelBookingEngine.RoomsType>();
                List<HotelBookingEngine.RoomsType> lstRoomInfoMealType = new List<HotelBookingEngine.RoomsType>();
                List<HotelBookingEngine.Image> lstHotelPics = new List<HotelBookingEngine.Image>();
                // The saved XML was already stripped of the single-quoted declaration and default
                // namespace by GetSupplierRS, so only the double-quoted declaration is removed
                // here.
                pPriceRS = pPriceRS.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");
                //Load the XML Response into the XML Document   
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // Loading throws on an empty string, which is logged, and the method returns
                // empty.
                xmlDoc.LoadXml(pPriceRS);
                result.EchoToken = _searchRequest.EchoToken;
                result.TransactionIdentifier = traceid;
                result.TimeStamp = DateTime.Now;
                result.SourceId = (int)HotelSource.Olympia;

                Image HtlImage = new Image();
                Request HtlRq = _searchRequest.Request;
                DataTable dtRoomCancel = new DataTable();
                DataTable dtRoomOthers = new DataTable();
                // The conversion rate is set the same way as in GetSearchRS because Price can run
                // without a search on this instance.
                if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP" && _searchRequest.GeneralInfo.RequestedCurrency != "USD" && _searchRequest.GeneralInfo.RequestedCurrency != "EUR")
                    ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                // Requires the HotelResults root that Search and Price add before saving. A reply
                // without that wrapper makes this null and nothing is returned.
                XmlNode hotels = xmlDoc.SelectSingleNode("HotelResults/OTA_HotelAvailRS/Hotels");
                //When the Search is without Filter
                if (hotels != null)
                {
                    // The search runs from the document root ("//Hotel"), so hotels from every
                    // city block in a combined multi-city reply are compared.
                    foreach (XmlNode hotel in hotels.SelectNodes("//Hotel"))
                    {
                        // Compared with part 1 of the hotel id. If the same code appears more than
                        // once, rooms accumulate and the last match's serialization is returned.
                        if (hotel["Info"].Attributes["HotelCode"].InnerText == hotelIdParts[1])
                        {
                            result.HotelCode = hotel["Info"].Attributes["HotelCode"].Value;
                            HotelBookingEngine.HotelStaticData htlData = new HotelBookingEngine.HotelStaticData();
                            htlData.GTHotelId = hotelIdParts[0];
                            // Static data is reloaded by GT hotel id here and replaces whatever
                            // dataset Search had cached on the request.
                            _searchRequest.dsHotelData = htlData.GetHotelDetailByGTHotelId();
                            if (_searchRequest.dsHotelData != null)
                                HotelProperty.GetHotelData(ref result, _searchRequest.dsHotelData, ref roomAmenities, ref otherFacilities);
                            XmlNode node = hotel["Info"].Attributes["HotelName"];
                            if (node != null && string.IsNullOrEmpty(result.HotelName))
                                result.HotelName = hotel["Info"].Attributes["HotelName"].Value;
                            node = hotel["Info"].Attributes["Rating"];
                            if (node != null && string.IsNullOrEmpty(result.StarRating))
                                result.StarRating = HotelProperty.GetStarRating(hotel["Info"].Attributes["Rating"].Value.Replace("*", ""));
                            // The supplier name and rating then replace whatever static data or
                            // the two checks above had set. A missing HotelName attribute throws
                            // into the catch.
                            result.HotelName = hotel["Info"].Attributes["HotelName"].Value;
                            // With no Rating attribute, GetStarRating receives an empty string.
                            result.StarRating = HotelProperty.GetStarRating(hotel["Info"].Attributes["Rating"] !=null? hotel["Info"].Attributes["Rating"].Value.Replace("*", "") : "");
                            result.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                            result.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                            node = hotel.SelectSingleNode("Info/Address");
                            // Supplier address, city, country and postcode are read only when
                            // static data left the address empty.
                            if (node != null && string.IsNullOrEmpty(result.Address))
                            {
                                if (string.IsNullOrEmpty(result.Address) && node.SelectSingleNode("AddressLine") != null)
                                    result.Address = node.SelectSingleNode("AddressLine").InnerText;
                                if (string.IsNullOrEmpty(result.CityName) && node.SelectSingleNode("CityName") != null)
                                    result.CityName = node.SelectSingleNode("CityName").InnerText;
                                if (string.IsNullOrEmpty(result.CountryName) && node.SelectSingleNode("CountryName") != null)
                                    result.CountryName = node.SelectSingleNode("CountryName").InnerText;
                                if (node.SelectSingleNode("PostalCode") != null)
                                    result.PostCode = node.SelectSingleNode("PostalCode").InnerText;
                            }
                            // City information is then filled from the request's city, after the
                            // supplier address fields.
                            HotelProperty.GetCityInfo(ref result, _searchRequest.Request.HotelCity);
                            node = hotel.SelectSingleNode("Info/Contacts");
                            // Phone and fax are taken only when static data gave no phone number
                            // and the attributes are non-empty.
                            if (node != null && string.IsNullOrEmpty(result.PhoneNo))
                            {
                                if (node.Attributes["Phone"] != null && node.Attributes["Phone"].InnerText != "")
                                    result.PhoneNo = node.Attributes["Phone"].Value;
                                if (node.Attributes["Fax"] != null && node.Attributes["Fax"].InnerText != "")
                                    result.FaxNo = node.Attributes["Fax"].Value;
                            }
                            node = hotel.SelectSingleNode("Info/Policy");
                            if (node != null)
                            {
                                if (node.Attributes["CheckInTime"] != null && node.Attributes["CheckInTime"].InnerText != "")
                                    result.CheckInTime = node.Attributes["CheckInTime"].Value;
                                if (node.Attributes["CheckOutTime"] != null && node.Attributes["CheckOutTime"].InnerText != "")
                                    result.CheckOutTime = node.Attributes["CheckOutTime"].Value;
                            }

                            // Builds one RoomsType per room combination, already carrying the
                            // codes, prices and cancellation policy.
                            roomList.AddRange(GetRoomCombination(hotel, hotelIdParts[1], roomAmenities, otherFacilities, meal, result.SourceId));
                            // Keeps one combination per distinct total price, the first in each
                            // price group. Two combinations both costing 200 collapse into the
                            // first one.
                            roomList = roomList.GroupBy(o => new { o.TotalPrice }).Select(p => p.FirstOrDefault()).Distinct().ToList();
                            result.RoomTypes = roomList.ToArray();
                            response = Common.Serialize(result);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Room.ToString(), ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
            }
            return response;
        }
        /// <summary>
        /// This method is used to get room infoormation
        /// </summary>
        /// <param name="hotel"></param>
        /// <param name="hotelId"></param>
        /// <param name="OtherAmenities"></param>
        /// <param name="hotelName"></param>
        /// <param name="meal"></param>
        /// <param name="SourceId"></param>
        /// <returns></returns>
        private List<RoomsType> GetRoomCombination(XmlNode hotel, string hotelId, BasicAmenity RoomAmenities, string OtherAmenities, string meal, int SourceId)
        {
            // Deserializes the hotel node into typed classes and flattens every rate into one
            // entry per requested room it serves. It groups the entries by room, sorted by price,
            // builds every combination for one to four rooms, limited to 200, and turns each into
            // a RoomsType with joined names, codes, total price and a merged cancellation
            // schedule.
            List<string> roomInfolist = new List<string>();
            List<string> boardinfoList = new List<string>();
            List<RoomsType> roomList = new List<RoomsType>();
            #region REading Serialization
            SerializeDeserialize<Hotel> ser = new SerializeDeserialize<Hotel>();
            // Deserialization works on OuterXml of the hotel node, whose namespace was already
            // removed by GetSupplierRS.
            Hotel result = ser.DeserializeData(hotel.OuterXml);
            #endregion
            HotelBookingEngine.RoomStayCandidatesType[] RoomTypes = _searchRequest.Request.Rooms;
            var roomInfo = new List<RoomRate>();
            foreach (Room rInfo in result.Rooms.Room)
            {
                foreach (RoomRate rate in rInfo.RoomRates.RoomRate)
                {
                    // Rates on a room with an empty RPH are skipped.
                    if (!string.IsNullOrEmpty(rInfo.RPH))
                    {
                        // One copy per listed room: RPH "1,2" yields two copies, with RPH "1" and
                        // RPH "2", that share the same rate details.
                        for (int i = 0; i < rInfo.RPH.Split(',').Count(); i++)
                        {
                            RoomRate rm = new RoomRate();
                            rm.RPH = rInfo.RPH.Split(',')[i];
                            rm.Special = rInfo.RoomType.Special;
                            rm.Name = rInfo.RoomType.Name;
                            rm.BookingCode = rate.BookingCode;
                            rm.CancelPenalties = rate.CancelPenalties;
                            rm.MealPlan = rate.MealPlan;
                            rm.Total = rate.Total;
                            if (!string.IsNullOrEmpty(meal))
                            {
                                // The meal filter is upper-cased with "&" replaced by "AND" and
                                // must contain the rate's meal name in upper case, so "Bed &
                                // Breakfast" matches plan BB. An unknown plan gives "", which
                                // every filter contains.
                                if (meal.ToUpper().Replace("&", "AND").Contains(MealInfo(rate.MealPlan).ToUpper()))
                                    roomInfo.Add(rm);
                            }
                            else
                            {
                                roomInfo.Add(rm);
                            }
                        }
                    }
                }
            }
            int roomCount = 1;
            var SeparateRoomList = new List<List<RoomRate>>();
            foreach (RoomStayCandidatesType room in RoomTypes)
            {
                // For each requested room in order, takes the rates whose RPH equals the room's
                // index, cheapest first. A non-numeric RPH makes Convert.ToInt32 throw.
                var roomRates = roomInfo.OrderBy(o => Convert.ToDecimal(o.Total.Amount)).ToList().AsEnumerable().Where(y => Convert.ToInt32(y.RPH) == roomCount).ToList();
                roomCount++;
                SeparateRoomList.Add(roomRates);
            }
            // A single room needs no product: each rate becomes its own one-element combination.
            if (RoomTypes.Length == 1)
            {
                var combinations = from dt1 in SeparateRoomList[0].AsEnumerable()
                           select new { dt1 };

                var combinationList = combinations.ToList();
                SeparateRoomList.Clear();
                foreach (var item in combinationList)
                {
                    roomInfo = new List<RoomRate>();
                    roomInfo.Add(item.dt1);

                    SeparateRoomList.Add(roomInfo);
                }
            }
            // Two rooms: every pairing of room 1 and room 2 rates. Three rates times two rates
            // give six combinations, ordered by room 1's price first.
            if (RoomTypes.Length == 2)
            {
                var combinations = from dt1 in SeparateRoomList[0].AsEnumerable()
                            from dt2 in SeparateRoomList[1].AsEnumerable()
                            select new { dt1, dt2 };

                var combinationList = combinations.ToList();
                SeparateRoomList.Clear();
                foreach (var item in combinationList)
                {
                    roomInfo = new List<RoomRate>();
                    roomInfo.Add(item.dt1);
                    roomInfo.Add(item.dt2);

                    SeparateRoomList.Add(roomInfo);
                }


            }
            // Three rooms: the full product of the three cheapest-first lists, in nested order.
            if (RoomTypes.Length == 3)
            {
                var combinations = from dt1 in SeparateRoomList[0].AsEnumerable()
                            from dt2 in SeparateRoomList[1].AsEnumerable()
                            from dt3 in SeparateRoomList[2].AsEnumerable()
                            select new { dt1, dt2, dt3 };

                var combinationList = combinations.ToList();
                SeparateRoomList.Clear();
                foreach (var item in combinationList)
                {
                    roomInfo = new List<RoomRate>();
                    roomInfo.Add(item.dt1);
                    roomInfo.Add(item.dt2);
                    roomInfo.Add(item.dt3);

                    SeparateRoomList.Add(roomInfo);
                }

            }
            // Four rooms: the same product over four lists, which grows fastest and is limited
            // just below.
            if (RoomTypes.Length == 4)
            {
                var combinations = from RM1 in SeparateRoomList[0].AsEnumerable()
                            from RM2 in SeparateRoomList[1].AsEnumerable()
                            from RM3 in SeparateRoomList[2].AsEnumerable()
                            from RM4 in SeparateRoomList[3].AsEnumerable()
                            select new { RM1, RM2, RM3, RM4 };
                var combinationList = combinations.ToList();
                SeparateRoomList.Clear();
                foreach (var item in combinationList)
                {
                    roomInfo = new List<RoomRate>();
                    roomInfo.Add(item.RM1);
                    roomInfo.Add(item.RM2);
                    roomInfo.Add(item.RM3);
                    roomInfo.Add(item.RM4);

                    SeparateRoomList.Add(roomInfo);
                }
            }
            // Limits output to the first 200 combinations. Since the outer loop follows room 1's
            // cheapest-first order, the combinations built on room 1's cheapest rates are kept.
            SeparateRoomList = SeparateRoomList.Distinct().Take(200).ToList();
            foreach (var roominfo in SeparateRoomList)
            {
                HotelBookingEngine.RoomsType roomtype = new HotelBookingEngine.RoomsType();
                // Zero-based room index used in the room labels and in CommonCancelPolicy.Room.
                int room = 0;
                string DateInfo = string.Empty;
                List<CommonCancelPolicy> listCmnCP = new List<CommonCancelPolicy>();
                foreach (var rinfo in roominfo)
                {
                    // Room names are joined with '^' in room order, then condensed by
                    // GetHotelRoomInfo after the loop.
                    roomtype.RoomType += (string.IsNullOrEmpty(roomtype.RoomType) ? "" : "^") + rinfo.Name; ;
                    // Special-offer texts are joined with "<br/>" until the combined text contains
                    // "offer".
                    if (string.IsNullOrEmpty(roomtype.Offer) || !roomtype.Offer.Contains("offer"))
                        roomtype.Offer += (string.IsNullOrEmpty(roomtype.Offer) ? "" : "<br/>") + rinfo.Special;
                    roomtype.BoardBasis += (string.IsNullOrEmpty(roomtype.BoardBasis) ? "" : ",") + MealInfo(rinfo.MealPlan);
                    // Booking codes are joined with '^'. CheckRatesRQ and GetBookingRQ split on
                    // '^' and take the part before '|' for each room.
                    roomtype.RoomTypeCode += (!string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "^" : "") + rinfo.BookingCode;
                    // The price is summed in supplier currency and converted only after the
                    // encoded info is built. A missing amount counts as 12, and the division by 1
                    // leaves the value unchanged.
                    roomtype.TotalPrice += Math.Round(((rinfo.Total.Amount != null ? Convert.ToDecimal(rinfo.Total.Amount) : Convert.ToDecimal(12)) / Convert.ToInt16(1)), 2);

                    int x = 0;
                    var cancel = new List<HotelBookingEngine.CancelPenaltyType>();
                    var cp = new HotelBookingEngine.CancelPenaltiesType();
                    var DeadlinestartDate = string.Empty;
                    // Each supplier penalty becomes a converted flat charge plus a
                    // CommonCancelPolicy window; these windows are merged across rooms further
                    // down.
                    if (rinfo.CancelPenalties.CancelPenalty != null && rinfo.CancelPenalties.CancelPenalty.Count > 0)
                    {
                        int i = 0;

                        foreach (CancelPenalty CancelPenalty in rinfo.CancelPenalties.CancelPenalty)
                        {
                            CommonCancelPolicy comcan = new CommonCancelPolicy();
                            var cp1 = new HotelBookingEngine.CancelPenaltyType();
                            cp1.AmountPercent = new HotelBookingEngine.AmountPercentType();
                            cp1.AmountPercent.BasisType = AmountPercentTypeBasisType.FlatValue;
                            cp1.AmountPercent.Amount = Math.Round((Convert.ToDecimal(CancelPenalty.Charge.Amount.ToString()) * ConversionRate), 2);
                            comcan.Amount = Math.Round((Convert.ToDecimal(CancelPenalty.Charge.Amount.ToString()) * ConversionRate), 2);
                            var StartDate = _searchRequest.Request.StayDateRange.Start;
                            if (CancelPenalty.Deadline.Units != null)
                            {
                                // StartDate is one day before the deadline: with Units 5, the
                                // deadline is arrival minus 5 days and StartDate is arrival minus
                                // 6 days.
                                StartDate = _searchRequest.Request.StayDateRange.Start.AddDays(-Convert.ToInt32(CancelPenalty.Deadline.Units)).AddDays(-1);
                            }
                            if (string.IsNullOrEmpty(DeadlinestartDate))
                            {
                                // Records the first penalty's deadline for this room; later
                                // penalties leave it unchanged.
                                DeadlinestartDate = Convert.ToString(_searchRequest.Request.StayDateRange.Start.AddDays(-Convert.ToInt32(CancelPenalty.Deadline.Units)));
                            }
                            // Adds the penalty with its deadline dates to this room's cancel list.
                            HotelBookingEngine.CancelPolicy.getCancelPolicyDeadLine(ref cp1, _searchRequest.Agent, _searchRequest.Request.StayDateRange.Start.AddDays(-Convert.ToInt32(CancelPenalty.Deadline.Units)), StartDate, traceid, "Olympia", ref cancel);
                            // Each window ends the agent's PrePaymentDeadline days before arrival.
                            comcan.End = _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                            // The window starts Units plus PrePaymentDeadline days before arrival,
                            // but never before today: with Units 5 and PrePaymentDeadline 2, it
                            // starts seven days before arrival, or today if that day has passed.
                            comcan.Start = _searchRequest.Request.StayDateRange.Start.AddDays(-Convert.ToInt32(CancelPenalty.Deadline.Units)).AddDays(-_searchRequest.Agent.PrePaymentDeadline) < DateTime.Now.Date ? DateTime.Now.Date : _searchRequest.Request.StayDateRange.Start.AddDays(-Convert.ToInt32(CancelPenalty.Deadline.Units)).AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                            comcan.Room = room.ToString();
                            listCmnCP.Add(comcan);
                            // Only the first penalty of each room goes into DateInfo, and DateInfo
                            // is reset before it is built again below.
                            if (i == 0)
                            {
                                DateInfo += "Room" + room + " " + comcan.Start.ToString("dd/MM/yyyy") + " Amount " + comcan.Amount.ToString() + " ";
                                i++;
                            }
                            // The cancel list is copied into cp after each penalty, so cp ends up
                            // holding every penalty of this room.
                            cp.CancelPenalties = cancel.ToArray();
                            x++;
                        }
                    }
                    else
                    {
                        // With no penalties, the room's whole price is charged from now until
                        // arrival. A non-zero price therefore lands in the charged-now list and
                        // makes the combination non-refundable.
                        var comcan = new CommonCancelPolicy();
                        comcan.Amount = Math.Round((Convert.ToDecimal(rinfo.Total.Amount ?? (object)12) / Convert.ToInt16(1)) * ConversionRate, 2);
                        comcan.End = _searchRequest.Request.StayDateRange.Start;
                        comcan.Start = DateTime.Now;
                        comcan.Room = room.ToString();
                        listCmnCP.Add(comcan);
                        CancelPolicy.getDefaultCancelPolicy(ref cp, _searchRequest.Request.StayDateRange.End);
                    }
                    // Once an earlier room has set penalties, each later room's list replaces
                    // them, so the last room's penalties remain.
                    if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                        roomtype.CancelPolicies.CancelPenalties = cp.CancelPenalties.ToArray();
                    else
                        roomtype.CancelPolicies = cp;
                    room++;
                }
                // Holds for any request with rooms. FilterMealType is set only when every room's
                // board basis contains the first room's, and both lists are then condensed by
                // GetHotelRoomInfo.
                if (_searchRequest.Request.Rooms.Count() >= 1)
                {
                    var RoomTypeList = roomtype.RoomType.Split('^').ToList();
                    var BoardBasis = roomtype.BoardBasis.Split(',').ToList();
                    if (BoardBasis.All(x => x.Contains(roomtype.BoardBasis.Split(',')[0])))
                        roomtype.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(roomtype.BoardBasis.Split(',')[0].ToUpper());
                    roomtype.RoomType = HotelRoomsInfo.GetHotelRoomInfo(RoomTypeList);
                    roomtype.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(BoardBasis);
                }
                roomtype.RoomAmenities = RoomAmenities;
                roomtype.OtherFacilities = OtherAmenities;


                // Any window that has already started and carries a charge makes the whole
                // combination non-refundable further down.
                var chargedNowList = listCmnCP.Where(o => o.Start.Date <= DateTime.Now.Date && o.Amount != 0).ToList();
                List<CancelPenaltyType> lsCancel = new List<CancelPenaltyType>();
                List<CommonCancelPolicy> comcancellist = new List<CommonCancelPolicy>();
                List<string> DateList = new List<string>();

                // Each window becomes a "start_end" key, so identical windows from different rooms
                // collapse after Distinct.
                for (int i = 0; i < listCmnCP.Count(); i++)
                {
                    DateList.Add(listCmnCP[i].Start.Date + "_" + listCmnCP[i].End.Date);
                }
                // When nothing is charged yet and the earliest start is after today, a zero-charge
                // window runs from today to the day before that start. It is dropped again when
                // zero amounts are filtered out at the end.
                if (chargedNowList.Count == 0)
                {
                    var startDates = listCmnCP.OrderBy(i => i.Start).Select(o => o.Start).Distinct().ToList();
                    if (startDates[0].Date > DateTime.Now.Date)
                    {
                        var cs = new HotelBookingEngine.CancelPenaltyType();
                        var amtPer = new HotelBookingEngine.AmountPercentType();
                        amtPer.Amount = 0M;
                        amtPer.BasisType = AmountPercentTypeBasisType.FlatValue;
                        cs.AmountPercent = amtPer;
                        cs.Start = DateTime.Now.Date;
                        cs.End = startDates[0].Date.AddDays(-1);
                        lsCancel.Add(cs);
                    }
                }
                DateList = DateList.Distinct().ToList();
                for (int i = 0; i < DateList.Count(); i++)
                {
                    // A merged window is emitted only when the number of windows covering it
                    // equals the room count. Two rooms charging 50 and 70 over the same dates
                    // yield one window of 120.
                    var coveringPolicies = listCmnCP.Where(o => o.Start.Date <= Convert.ToDateTime(DateList[i].Split('_')[0]).Date && o.End.Date >= Convert.ToDateTime(DateList[i].Split('_')[1]).Date).ToList();
                    if (RoomTypes.Length == coveringPolicies.Count())
                    {
                        var cs = new HotelBookingEngine.CancelPenaltyType();
                        var amtPer = new HotelBookingEngine.AmountPercentType();
                        amtPer.Amount = coveringPolicies.Sum(o => o.Amount);
                        amtPer.BasisType = AmountPercentTypeBasisType.FlatValue;
                        cs.AmountPercent = amtPer;
                        cs.Start = Convert.ToDateTime(DateList[i].Split('_')[0]).Date;
                        cs.End = Convert.ToDateTime(DateList[i].Split('_')[1]).Date;
                        lsCancel.Add(cs);
                    }
                }
                if (lsCancel.Count > 0)
                    lsCancel = lsCancel.OrderBy(o => o.Start).Distinct().ToList();
                DateInfo = string.Empty;
                for (int i = 0; i < lsCancel.Count(); i++)
                {
                    // With something already charged and exactly one window, that window is
                    // rebuilt to start today with the same amount and end date.
                    if (chargedNowList.Count > 0 && lsCancel.Count() == 1)
                    {
                        var canpolicy = new HotelBookingEngine.CancelPenaltyType();
                        var amtPer1 = new HotelBookingEngine.AmountPercentType();
                        amtPer1.Amount = lsCancel[0].AmountPercent.Amount;
                        amtPer1.BasisType = AmountPercentTypeBasisType.FlatValue;
                        canpolicy.AmountPercent = amtPer1;
                        canpolicy.Start = DateTime.Now.Date;
                        canpolicy.End = Convert.ToDateTime(DateList[i].Split('_')[1]).Date;
                        lsCancel.Clear();
                        lsCancel.Add(canpolicy);
                    }
                    DateInfo += " " + lsCancel[i].Start.Date.ToString("dd/MM/yyyy") + " - " + lsCancel[i].End.Date.ToString("dd/MM/yyyy") +" - "+ lsCancel[i].AmountPercent.Amount + " ";
                }
                DateTime freeCanxDate = new DateTime();
                // Already charging: labelled non-refundable, with today as the free-cancellation
                // date.
                if (chargedNowList.Count() > 0)
                {
                    roomtype.CnxPolicy = "Non Refundable";
                    freeCanxDate = DateTime.Now.Date;
                }
                else
                {
                    // Otherwise the first start in list order, which comes from the first room's
                    // first penalty, is shown as the free-cancellation limit. The encoded date
                    // adds PrePaymentDeadline back, so a start seven days before arrival with
                    // PrePaymentDeadline 2 encodes five days before arrival.
                    var stdate = listCmnCP.Select(o => o.Start).Distinct().ToList();
                    freeCanxDate = stdate[0];
                    freeCanxDate = freeCanxDate.AddDays(_searchRequest.Agent.PrePaymentDeadline).Date;
                    roomtype.CnxPolicy = "Free CXL until " + stdate[0].ToString("dd/MM/yyyy");
                }
                // Appends the source id and the encoded "price|currency|date". The price is still
                // in supplier currency and the currency is taken from the first room's rate.
                // Splitting "A^B|src|info" on '^' and then '|' gives back A and B.
                roomtype.RoomTypeCode = roomtype.RoomTypeCode + "|" + SourceId + "|" + EncryptInfo(Convert.ToString(roomtype.TotalPrice), roominfo[0].Total.Currency, freeCanxDate);
                // The displayed price is converted only after the unconverted price has been
                // encoded above.
                roomtype.TotalPrice = Math.Round(roomtype.TotalPrice * ConversionRate, 2);
                var cpt = new HotelBookingEngine.CancelPenaltiesType();
                if (lsCancel != null && lsCancel.Count > 0)
                {
                    // Zero-charge windows are removed here, including the free window added when
                    // nothing was charged yet.
                    lsCancel = lsCancel.Where(o => o.AmountPercent.Amount != 0).ToList();
                    cpt.CancelPenalties = lsCancel.ToArray();
                }
                else
                    HotelBookingEngine.CancelPolicy.getDefaultCancelPolicy(ref cpt, _searchRequest.Request.StayDateRange.End);
                // Replaces the penalties kept from the room loop with the merged schedule.
                if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                    roomtype.CancelPolicies.CancelPenalties = cpt.CancelPenalties.ToArray();
                else
                    roomtype.CancelPolicies = cpt;

                roomList.Add(roomtype);
            }
            return roomList;
        }
        #endregion

        #region CheckRates
        /// <summary>
        /// This method is used to get final cancellation policy for selected hotel
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            // Returns the serialized prebooking status, an exception message from CheckRatesRS, or
            // an empty string when the supplier call or credentials fail.
            string result = string.Empty;
            string bookingrs = string.Empty;
            // Set before the credential check so that a credentials failure is logged under this
            // trace id.
            traceid = CheckRatesRequest.TraceId;
            try
            {
                if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
                {
                    string bookingrq = string.Empty;
                    try
                    {
                        // A failure here leaves bookingrq empty, and the empty request is still
                        // posted below.
                        bookingrq = CheckRatesRQ(CheckRatesRequest);
                        Audit.SaveXml("Olympia/Booking/CheckRates_RQ_" + traceid, bookingrq, "");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.PreBook.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
                    }
                    // Prebooking uses the reservation operation, with Transaction set inside the
                    // envelope.
                    if (GetSupplierRS(bookingrq, HotelActionURL + "hotelres", ref bookingrs))
                    {
                        try
                        {
                            Audit.SaveXml("Olympia/Booking/CheckRates_RS_" + traceid, bookingrs, "");
                            result = CheckRatesRS(bookingrs, CheckRatesRequest);
                            Audit.Add(traceid, EventType.PreBook.ToString(), "successfully done supplier prebooking", string.Empty, "Olympia", true, bookingrq, bookingrs, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.PreBook.ToString(), "exception while parsing prebooking response: Exception - " + ex.Message, ex.ToString(), "Olympia", false, bookingrq, "", 0, 0);
                        }

                    }
                    else
                        Audit.Add(traceid, EventType.PreBook.ToString(), "exception while supplier booking interation", string.Empty, "Olympia", false, bookingrq, bookingrs, 0, 0);
                }
                else
                    Audit.Add(traceid, EventType.PreBook.ToString(), "Credentials Not Found", string.Empty, "Olympia", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                // The outer catch still parses whatever bookingrs holds. CheckRatesRS catches its
                // own errors and returns the message instead of throwing.
                result = CheckRatesRS(bookingrs, CheckRatesRequest);
                Audit.Add(traceid, EventType.PreBook.ToString(), ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
            }
            return result;
        }
        /// <summary>
        /// This method is used to frame prebook rq xml
        /// </summary>
        /// <param name="CheckRequest"></param>
        /// <returns></returns>
        private string CheckRatesRQ(CheckRatesRQ CheckRequest)
        {
            // Builds a prebooking envelope with the same security header as the other requests.
            StringBuilder bookingRQ = new StringBuilder();
            bookingRQ.Append("<?xml version='1.0' encoding='utf-8'?>");
            bookingRQ.Append("<soap-env:Envelope xmlns:soap-env='http://schemas.xmlsoap.org/soap/envelope/'>");
            bookingRQ.Append("<soap-env:Header>");
            bookingRQ.Append("<wsse:Security xmlns:wsse='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd'>");
            bookingRQ.Append("<wsse:Username>" + SecurityElement.Escape(_userName) + "</wsse:Username>");
            bookingRQ.Append("<wsse:Password>" + SecurityElement.Escape(_password) + "</wsse:Password>");
            bookingRQ.Append("<Context>" + SecurityElement.Escape(_OlympiaContext) + "</Context>");
            bookingRQ.Append("</wsse:Security>");
            bookingRQ.Append("</soap-env:Header>");
            bookingRQ.Append("<soap-env:Body>");
            // Transaction PreBooking marks this request as a check rather than a reservation.
            bookingRQ.Append("<OTA_HotelResRQ xmlns='http://parsec.es/hotelapi/OTA2014Compact' Transaction='PreBooking' DetailLevel='2' RateDetails='1'>");
            bookingRQ.Append("<HotelRes>");
            bookingRQ.Append("<Rooms>");
            // One Room per requested room, using the i-th '^' segment of RoomTypeCode up to its
            // first '|'. Fewer segments than rooms throws an index error.
            for (int i = 0; i < CheckRequest.Rooms.Count(); i++)
            {
                bookingRQ.Append("<Room>");
                bookingRQ.Append("<RoomRate BookingCode='" + SecurityElement.Escape(CheckRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[0]) + "'/>");
                bookingRQ.Append("</Room>");
            }
            bookingRQ.Append("</Rooms>");
            bookingRQ.Append("</HotelRes>");
            bookingRQ.Append("</OTA_HotelResRQ>");
            bookingRQ.Append("</soap-env:Body>");
            bookingRQ.Append("</soap-env:Envelope>");
            return bookingRQ.ToString();
        }
        /// <summary>
        /// This method is used to get final cancellation policy and get it into our response schemas
        /// </summary>
        /// <param name="PreBookingRS"></param>
        /// <param name="ts"></param>
        /// <returns></returns>
        private string CheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            // Holds either the serialized status or, when parsing fails, the exception message.
            string result = string.Empty;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // The default namespace is removed so that OTA_BookingInfoRS matches without a
                // namespace manager.
                xmlDoc.LoadXml(PreBookingRS.Replace("xmlns=\"http://parsec.es/hotelapi/OTA2014Compact\"", ""));
                CheckRatesRS response = new CheckRatesRS();
                // A missing root or Success element throws here, and the exception message becomes
                // the result.
                XmlNode hotelResponse = xmlDoc.SelectSingleNode("OTA_BookingInfoRS");
                response.TraceId = traceid;
                response.Status = "Fail";
                // Success needs this exact text; any other text leaves the status Fail.
                if (hotelResponse.SelectSingleNode("Success").InnerText == "Successful operation")
                    response.Status = "Success";

                result = Common.Serialize(response);
            }
            catch (Exception ex)
            {
                result = ex.Message;
                Audit.Add(traceid, EventType.PreBook.ToString(), ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
            }
            return result;
        }
        #endregion

        #region Book

        /// <summary>
        /// This method is used to do final booking
        /// </summary>
        /// <param name="BookRequest"></param>
        /// <returns></returns>
        public string Book(HotelBookRQ BookRequest)
        {
            // Returns the serialized booking response, or an empty string when credentials,
            // request building or the supplier call fails.
            string result = string.Empty;
            // Set to true by GetBookingRS only when the reservation was fully parsed, and stored
            // with the booking detail.
            bool status = false;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string bookingrq = string.Empty;
                string bookingrs = string.Empty;
                traceid = BookRequest.TraceId;
                try
                {
                    bookingrq = GetBookingRQ(BookRequest);
                    Audit.SaveXml("Olympia/Booking/RQ_" + traceid, bookingrq, "");
                }
                catch (Exception ex)
                {
                    Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "Olympia Book:- error while generating book request: Exception- " + ex.Message, "", "", false);
                }
                // The supplier is contacted only when the request was built and the IsBookingLive
                // setting is exactly "1". In every other case the attempt is logged as a failed
                // supplier interaction.
                if (bookingrq != string.Empty && ConfigurationManager.AppSettings["IsBookingLive"] == "1" && GetSupplierRS(bookingrq, HotelActionURL + "hotelres", ref bookingrs))
                {
                    try
                    {
                        result = GetBookingRS(bookingrs, BookRequest, ref status);
                        Audit.Add(traceid, EventType.HotelBook.ToString(), "successfull supplier interation", string.Empty, "Olympia", true, bookingrq, bookingrs, 0, 0);
                        // Stores both XML documents, the serialized request and the result under
                        // the file booking id, so the booking can be traced later.
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "Olympia", BookRequest.Agent.UserName, status.ToString(), bookingrq, bookingrs, Core.Common.Serialize(BookRequest), result, "Olympia");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.HotelBook.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "Olympia", false, bookingrq, "", 0, 0);
                        Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "exception while parsing booking response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + bookingrq, "Olympia", false);
                    }
                }
                else
                {
                    Audit.Add(traceid, EventType.HotelBook.ToString(), "exception while supplier booking interation", string.Empty, "Olympia", false, bookingrq, bookingrs, 0, 0);
                    Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "exception while supplier booking interation", "Request:-" + bookingrq + " Response:-" + bookingrs, "Olympia", false);
                }
                // The reply is saved whatever the outcome, even when it is empty.
                Audit.SaveXml("Olympia/Booking/RS_" + traceid, bookingrs, "");

            }
            else
                Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "Credentials Not Found", "", "Olympia", false);
            return result;
        }
        /// <summary>
        /// This method is used to framed booking rq xml
        /// </summary>
        /// <param name="BookRequest"></param>
        /// <returns></returns>
        private string GetBookingRQ(HotelBookRQ BookRequest)
        {
            // ClientReference is a number from 1 to 999998, since the upper bound of Random.Next
            // is exclusive.
            Random random = new Random();
            StringBuilder bookingRQ = new StringBuilder();
            bookingRQ.Append("<?xml version='1.0' encoding='utf-8'?>");
            bookingRQ.Append("<soap-env:Envelope xmlns:soap-env='http://schemas.xmlsoap.org/soap/envelope/'>");
            bookingRQ.Append("<soap-env:Header>");
            bookingRQ.Append("<wsse:Security xmlns:wsse='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd'>");
            bookingRQ.Append("<wsse:Username>" + SecurityElement.Escape(_userName) + "</wsse:Username>");
            bookingRQ.Append("<wsse:Password>" + SecurityElement.Escape(_password) + "</wsse:Password>");
            bookingRQ.Append("<Context>" + SecurityElement.Escape(_OlympiaContext) + "</Context>");
            bookingRQ.Append("</wsse:Security>");
            bookingRQ.Append("</soap-env:Header>");
            bookingRQ.Append("<soap-env:Body>");
            bookingRQ.Append("<OTA_HotelResRQ xmlns='http://parsec.es/hotelapi/OTA2014Compact' Transaction='Booking' DetailLevel='2' RateDetails='1' >");
            bookingRQ.Append("<UniqueID Type='ClientReference' ID='" + random.Next(1, 999999) + "'/>");
            bookingRQ.Append("<HotelRes>");
            bookingRQ.Append("<Rooms>");
            // Rooms and booking codes are paired by index, so the '^' segments of RoomTypeCode
            // must follow the order of BookRequest.Rooms.
            for (int i = 0; i <= BookRequest.Rooms.Length - 1; i++)
            {
                bookingRQ.Append("<Room>");
                bookingRQ.Append("<RoomRate BookingCode='" + SecurityElement.Escape(BookRequest.Accommodation.RoomTypeCode.Split('^')[i].Split('|')[0]) + "'/>");
                #region GuestInformation
                bookingRQ.Append("<Guests>");
                for (int j = 0; j <= BookRequest.Rooms[i].Adults.Length - 1; j++)
                {
                    // Only the first adult of the first room is marked as lead guest.
                    if (i == 0 && j == 0)
                    {
                        bookingRQ.Append("<Guest AgeCode='A' LeadGuest='1'>");
                        bookingRQ.Append("<PersonName>");
                        // Titles are normalized through getsalution, which falls back to "Mr." for
                        // anything it does not know.
                        bookingRQ.Append("<NamePrefix>" + getsalution(BookRequest.Rooms[i].Adults[j].Title) + "</NamePrefix>");
                        bookingRQ.Append("<GivenName>" + SecurityElement.Escape(BookRequest.Rooms[i].Adults[j].FirstName) + "</GivenName>");
                        bookingRQ.Append("<Surname>" + SecurityElement.Escape(BookRequest.Rooms[i].Adults[j].LastName) + "</Surname>");
                        bookingRQ.Append("</PersonName>");
                        bookingRQ.Append("</Guest>");
                    }
                    else
                    {
                        bookingRQ.Append("<Guest AgeCode='A'>");
                        bookingRQ.Append("<PersonName>");
                        bookingRQ.Append("<NamePrefix>" + getsalution(BookRequest.Rooms[i].Adults[j].Title) + "</NamePrefix>");
                        bookingRQ.Append("<GivenName>" + SecurityElement.Escape(BookRequest.Rooms[i].Adults[j].FirstName) + "</GivenName>");
                        bookingRQ.Append("<Surname>" + SecurityElement.Escape(BookRequest.Rooms[i].Adults[j].LastName) + "</Surname>");
                        bookingRQ.Append("</PersonName>");
                        bookingRQ.Append("</Guest>");
                    }
                }
                // Children are optional and are sent with their age as an attribute, after the
                // adults.
                if (BookRequest.Rooms[i].Childs != null && BookRequest.Rooms[i].Childs.Length > 0)
                {
                    for (int j = 0; j <= BookRequest.Rooms[i].Childs.Length - 1; j++)
                    {
                        bookingRQ.Append("<Guest AgeCode='C' Age='" + SecurityElement.Escape(BookRequest.Rooms[i].Childs[j].Age) + "'>");
                        bookingRQ.Append("<PersonName>");
                        bookingRQ.Append("<NamePrefix>" + getsalution(BookRequest.Rooms[i].Childs[j].Title) + "</NamePrefix>");
                        bookingRQ.Append("<GivenName>" + SecurityElement.Escape(BookRequest.Rooms[i].Childs[j].FirstName) + "</GivenName>");
                        bookingRQ.Append("<Surname>" + SecurityElement.Escape(BookRequest.Rooms[i].Childs[j].LastName) + "</Surname>");
                        bookingRQ.Append("</PersonName>");
                        bookingRQ.Append("</Guest>");
                    }
                }
                bookingRQ.Append("</Guests>");
                #endregion
                bookingRQ.Append("</Room>");
            }
            bookingRQ.Append("</Rooms>");
            bookingRQ.Append("</HotelRes>");
            bookingRQ.Append("</OTA_HotelResRQ>");
            bookingRQ.Append("</soap-env:Body>");
            bookingRQ.Append("</soap-env:Envelope>");
            return bookingRQ.ToString();
        }

        /// <summary>
        /// This method is get fnal booking response
        /// </summary>
        /// <param name="BookingRS"></param>
        /// <param name="BookingRQ"></param>
        /// <returns></returns>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            // Stays empty only when serialization itself fails; otherwise a response with Status
            // Fail or Success is returned.
            string result = string.Empty;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                // An empty reply leaves the document empty, the selection below finds nothing, and
                // a Fail response is serialized.
                if (!string.IsNullOrEmpty(BookingRS))
                    xmlDoc.LoadXml(BookingRS);
                HotelBookRS response = new HotelBookRS();
                // The conversion rate is taken from the booking request here, since Book does not
                // go through Search on this instance.
                if (BookingRQ.GeneralInfo.RequestedCurrency != "GBP" && BookingRQ.GeneralInfo.RequestedCurrency != "USD" && BookingRQ.GeneralInfo.RequestedCurrency != "EUR")
                    ConversionRate = BookingRQ.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                XmlNode hotelbookingResponse = xmlDoc.SelectSingleNode("OTA_BookingInfoRS/HotelResList/HotelRes");
                // Starts as Fail so that any failure in the inner block still returns a Fail
                // response with the file booking id.
                response.Status = "Fail";
                response.FileBookingId = BookingRQ.FileBookingId;
                if (hotelbookingResponse != null)
                {
                    try
                    {
                        XmlNodeList book = xmlDoc.SelectNodes("OTA_BookingInfoRS/ResGlobalInfo/ResIDs/ResID");
                        foreach (XmlNode node in book)
                        {
                            // Every ResID is joined with '|'. The cancel calls later send only the
                            // first part.
                            response.SupplierRef += (string.IsNullOrEmpty(response.SupplierRef) ? "" : "|") + node.Attributes["ID"].InnerText;
                        }
                        var cps = new CancelPenaltiesType();
                        XmlNodeList cancellation = hotelbookingResponse.SelectNodes("Rooms/Room");
                        if (cancellation != null && cancellation.Count > 0)
                        {
                            List<CancelPenaltyType> cpList = new List<CancelPenaltyType>();
                            foreach (XmlNode item in cancellation)
                            {
                                foreach (XmlNode cancelPenalty in item.SelectNodes("RoomRate/CancelPenalties/CancelPenalty"))
                                {
                                    #region Cancellation
                                    var cp = new HotelBookingEngine.CancelPenaltyType();
                                    cp.AmountPercent = new HotelBookingEngine.AmountPercentType();
                                    cp.AmountPercent.BasisType = AmountPercentTypeBasisType.FlatValue;
                                    decimal amount = Convert.ToDecimal(cancelPenalty["Charge"].Attributes["Amount"].InnerText);
                                    cp.AmountPercent.Amount = Math.Round((amount) * ConversionRate, 2);

                                    // The deadline is arrival minus Units days; unlike
                                    // GetSearchRS, penalties with Units "0" are also kept.
                                    HotelBookingEngine.CancelPolicy.getCancelPolicyDeadLine(ref cp, BookingRQ.Agent, BookingRQ.StayDateRange.Start.AddDays(Convert.ToDouble("-"+cancelPenalty["Deadline"].Attributes["Units"].InnerText)), BookingRQ.StayDateRange.Start, traceid, "Olympia", ref cpList);
                                    #endregion
                                }
                            }
                            cps.CancelPenalties = cpList.ToArray();
                        }
                        else
                            CancelPolicy.getDefaultCancelPolicy(ref cps, BookingRQ.StayDateRange.End);
                        response.CancelPolicies = cps;
                        #region hotelInfo

                        if (hotelbookingResponse.SelectSingleNode("Info/Address") != null)
                        {
                            response.HotelAddress = new HotelBookingEngine.AddressType();
                            if (hotelbookingResponse.SelectSingleNode("Info/Address/AddressLine") != null)
                            {
                                response.HotelAddress.AddressLines = new string[1];
                                response.HotelAddress.AddressLines[0] = hotelbookingResponse.SelectSingleNode("Info/Address/AddressLine").InnerText;
                            }
                            if (hotelbookingResponse.SelectSingleNode("Info/Address/PostalCode") != null)
                                response.HotelAddress.PostalCode = hotelbookingResponse.SelectSingleNode("Info/Address/PostalCode").InnerText;

                            if (hotelbookingResponse.SelectSingleNode("Info/Address/CityName") != null)
                                response.HotelAddress.CityName = hotelbookingResponse.SelectSingleNode("Info/Address/CityName").InnerText;

                            if (hotelbookingResponse.SelectSingleNode("Info/Address/CountryName") != null)
                                response.HotelAddress.Country = hotelbookingResponse.SelectSingleNode("Info/Address/CountryName").InnerText;
                            // The phone number is read only when the Contacts element has
                            // non-empty inner text and a non-empty Phone attribute.
                            if (hotelbookingResponse.SelectSingleNode("Info/Contacts")!=null && hotelbookingResponse.SelectSingleNode("Info/Contacts").InnerText != "")
                            {
                                if (hotelbookingResponse.SelectSingleNode("Info/Contacts/@Phone") != null && hotelbookingResponse.SelectSingleNode("Info/Contacts/@Phone").InnerText != "")
                                    response.PhoneNo = hotelbookingResponse.SelectSingleNode("Info/Contacts/@Phone").InnerText;
                            }
                        }
                        // Room messages and room specials are merged into ImportantInfo with
                        // "<br/>" between them. A text already contained in the merged string is
                        // skipped.
                        XmlNodeList importantInfo = hotelbookingResponse.SelectNodes("Rooms/Room/RoomType/ExtraInfo/Msg");
                        if (importantInfo != null && importantInfo.Count > 0)
                        {
                            foreach (XmlNode info in importantInfo)
                            {
                                if (response.ImportantInfo == null || !response.ImportantInfo.Contains(info.InnerText))
                                    response.ImportantInfo += (!string.IsNullOrEmpty(response.ImportantInfo) ? "<br/>" : "") + info.InnerText;
                            }
                        }

                        XmlNodeList inclusion = hotelbookingResponse.SelectNodes("Rooms/Room/RoomType/Special");
                        if (inclusion != null && inclusion.Count > 0)
                        {
                            foreach (XmlNode info in inclusion)
                            {
                                if (response.ImportantInfo == null || !response.ImportantInfo.Contains(info.InnerText))
                                    response.ImportantInfo += (!string.IsNullOrEmpty(response.ImportantInfo) ? "<br/>" : "") + info.InnerText;
                            }


                        }
                        // Success is set only after every step above, so a failure in any of them
                        // leaves the status Fail.
                        status = true;
                        response.Status = "Success";
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // The inner failure is logged and the Fail response is still serialized
                        // below.
                        Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), ex.Message, ex.ToString(), "Olympia", false);
                    }
                }
                result = Core.Common.Serialize(response);
            }
            catch (Exception ex)
            {
                Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), ex.Message, ex.ToString(), "Olympia", false);
            }
            return result;
        }
        #endregion

        #region CancelBooking
        /// <summary>
        /// This method is used to process cancellation request
        /// </summary>
        /// <param name="CancelRequest"></param>
        /// <returns></returns>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            // Stays empty when credentials are missing or parsing fails. It holds the exception
            // message when an unexpected error occurs.
            string result = string.Empty;
            if (getCredentials(CancelRequest.AgentSupplierMapping))
            {
                string cancelbookingrs = string.Empty;
                traceid = CancelRequest.TraceId;
                try
                {
                    StringBuilder cancelbookingrq = new StringBuilder();
                    cancelbookingrq.Append("<?xml version='1.0' encoding='utf-8'?>");
                    cancelbookingrq.Append("<soap-env:Envelope xmlns:soap-env='http://schemas.xmlsoap.org/soap/envelope/'>");
                    cancelbookingrq.Append("<soap-env:Header>");
                    cancelbookingrq.Append("<wsse:Security xmlns:wsse='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd'>");
                    cancelbookingrq.Append("<wsse:Username>" + SecurityElement.Escape(_userName) + "</wsse:Username>");
                    cancelbookingrq.Append("<wsse:Password>" + SecurityElement.Escape(_password) + "</wsse:Password>");
                    cancelbookingrq.Append("<Context>" + SecurityElement.Escape(_OlympiaContext) + "</Context>");
                    cancelbookingrq.Append("</wsse:Security>");
                    cancelbookingrq.Append("</soap-env:Header>");
                    cancelbookingrq.Append("<soap-env:Body>");
                    cancelbookingrq.Append("<OTA_CancelRQ xmlns='http://parsec.es/hotelapi/OTA2014Compact' Transaction='Cancel'>");
                    // Only the first '|' part of SupplierRef is sent, which is the first ResID
                    // that GetBookingRS joined.
                    cancelbookingrq.Append("<UniqueID Type='Reservation' ID='" + SecurityElement.Escape(CancelRequest.SupplierRef.Split('|')[0]) + "'/>");
                    cancelbookingrq.Append("</OTA_CancelRQ>");
                    cancelbookingrq.Append("</soap-env:Body>");
                    cancelbookingrq.Append("</soap-env:Envelope>");
                    Audit.SaveXml("Olympia/Cancel/RQ_" + traceid, cancelbookingrq.ToString(), "");
                    // Posted to the cancel operation; GetSupplierRS also treats a NotProcessed
                    // status as failure.
                    if (GetSupplierRS(cancelbookingrq.ToString(), HotelActionURL + "hotelcancel", ref cancelbookingrs))
                    {
                        try
                        {
                            Audit.SaveXml("Olympia/Cancel/RS_" + traceid, cancelbookingrs, "");
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.XmlResolver = null;
                            // Both the declaration and the default namespace are removed again so
                            // the unprefixed paths below match.
                            xmlDoc.LoadXml(cancelbookingrs.Replace("<?xml version='1.0' encoding='utf-8'?>", "").Replace("xmlns=\"http://parsec.es/hotelapi/OTA2014Compact\"", ""));
                            HotelCancelRQRS response = new HotelCancelRQRS();
                            XmlNode node = xmlDoc.SelectSingleNode("OTA_BookingInfoRS");
                            if (node != null)
                            {
                                // CancelId joins the hotel reservation id and the global
                                // reservation id with '|'. Any missing node throws into the catch,
                                // and result then stays empty.
                                response.CancelId = node.SelectSingleNode("HotelResList/HotelRes/HotelResInfo/HotelResIDs/HotelResID/@ID").InnerText + '|' + xmlDoc.SelectSingleNode("OTA_BookingInfoRS/ResGlobalInfo/ResIDs/ResID/@ID").InnerText;
                                // The substring "CA" in the status is replaced with "Confirmed";
                                // other status text passes through as it is.
                                response.CancelStatus = node.SelectSingleNode("HotelResList/HotelRes/@ResStatus").InnerText.Replace("CA", "Confirmed");
                                // The cancellation charge is the Amount of the global Total, kept
                                // as a string without currency conversion.
                                response.CancellationCharge = node.SelectSingleNode("ResGlobalInfo/Total/@Amount").InnerText;
                            }
                            result = Core.Common.Serialize(response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
                        }
                    }

                    else
                    {
                        // A failed supplier call returns this fixed message without logging; the
                        // GetSupplierRS error text is not passed on.
                        return "No Reference Found!";
                    }
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "Olympia", false, "", "", 0, 0);
                }
            }
            else
                Audit.Add(traceid, EventType.Cancel.ToString(), "Credentials Not Found", "", "Olympia", false, "", "", 0, 0);
            return result;
        }
        /// <summary>
        /// This method is used to process precancellation request
        /// </summary>
        /// <param name="PreCancelRequest"></param>
        /// <returns></returns>
        public string PreCancel(HotelCancelRQRS PreCancelRequest)
        {
            // Returns the supplier's pre-cancel reply as text, or an empty string when the call
            // fails.
            string result = string.Empty;
            string precancelbookingRS = string.Empty;
            // The credential result is ignored, so the request is built and posted even with empty
            // credentials.
            getCredentials(PreCancelRequest.AgentSupplierMapping);
            StringBuilder cancelbookingrq = new StringBuilder();
            cancelbookingrq.Append("<?xml version='1.0' encoding='utf-8'?>");
            cancelbookingrq.Append("<soap-env:Envelope xmlns:soap-env='http://schemas.xmlsoap.org/soap/envelope/'>");
            cancelbookingrq.Append("<soap-env:Header>");
            cancelbookingrq.Append("<wsse:Security xmlns:wsse='http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd'>");
            cancelbookingrq.Append("<wsse:Username>" + SecurityElement.Escape(_userName) + "</wsse:Username>");
            cancelbookingrq.Append("<wsse:Password>" + SecurityElement.Escape(_password) + "</wsse:Password>");
            cancelbookingrq.Append("<Context>" + SecurityElement.Escape(_OlympiaContext) + "</Context>");
            cancelbookingrq.Append("</wsse:Security>");
            cancelbookingrq.Append("</soap-env:Header>");
            cancelbookingrq.Append("<soap-env:Body>");
            // The trace id goes out as EchoToken, and Transaction PreCancel marks this request as
            // a query that cancels nothing.
            cancelbookingrq.Append("<OTA_CancelRQ xmlns='http://parsec.es/hotelapi/OTA2014Compact' EchoToken='" + SecurityElement.Escape(PreCancelRequest.TraceId) + "' Transaction='PreCancel'>");
            cancelbookingrq.Append("<UniqueID Type='Reservation' ID='" + SecurityElement.Escape(PreCancelRequest.SupplierRef.Split('|')[0]) + "'/>");
            cancelbookingrq.Append("</OTA_CancelRQ>");
            cancelbookingrq.Append("</soap-env:Body>");
            cancelbookingrq.Append("</soap-env:Envelope>");
            string pSearchRS = string.Empty;
            // Any error text GetSupplierRS writes into pSearchRS is dropped, because the result is
            // copied only on success.
            if (GetSupplierRS(cancelbookingrq.ToString(), HotelActionURL + "hotelcancel", ref pSearchRS))
            {
                precancelbookingRS =pSearchRS;
            }
            return precancelbookingRS.ToString(); 
        }
        #endregion



        #region Common Private Methods

        /// <summary>
        /// This method is used to get supplier response
        /// </summary>
        /// <param name="pRequest"></param>
        /// <param name="HotelActionURL"></param>
        /// <param name="pSearchRS"></param>
        /// <returns></returns>
        private bool GetSupplierRS(string pRequest, string HotelActionURL, ref string pSearchRS)
        {
            // Posts the envelope and returns true with the reply text. It returns false either
            // with a serialized error or when the reply reports zero hotels or NotProcessed, in
            // which case pSearchRS still holds that reply for the caller to log.
            try
            {
                // Addresses containing "hotelinfo" get their own suffix and all others get
                // HotelActionEndPoint, so base plus "hotelavail" ends in
                // "hotelavail/OTA2014Compact".
                HttpWebRequest _httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(HotelActionURL.Contains("hotelinfo") ? HotelActionURL + "/OTA2014A" : HotelActionURL + HotelActionEndPoint));
                _httpWebRequest.ContentType = "text/xml;charset=utf-8";
                _httpWebRequest.Method = "POST";
                // Compressed replies are accepted here, and the Content-Encoding header below
                // chooses the matching decompression stream.
                _httpWebRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                // The body is encoded as UTF-8 to match the declared content type and the
                // declaration inside the envelope.
                byte[] requestData = UTF8Encoding.UTF8.GetBytes(pRequest);
                using (Stream requestStream = _httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(requestData, 0, requestData.Length);
                    requestStream.Close();
                }
                using (HttpWebResponse _httpWebResponse = (HttpWebResponse)_httpWebRequest.GetResponse())
                {
                    StreamReader respStreamReader;
                    if (_httpWebResponse.Headers.Get("Content-Encoding") != null && _httpWebResponse.Headers.Get("Content-Encoding").ToLower() == "gzip")
                        respStreamReader = new StreamReader(new System.IO.Compression.GZipStream(_httpWebResponse.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress));
                    else if (_httpWebResponse.Headers.Get("Content-Encoding") != null && _httpWebResponse.Headers.Get("Content-Encoding").ToLower() == "deflate")
                        respStreamReader = new StreamReader(new System.IO.Compression.DeflateStream(_httpWebResponse.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress));
                    else
                        respStreamReader = new StreamReader((_httpWebResponse.GetResponseStream()));
                    {
                        // Removes the single-quoted declaration and the default namespace so every
                        // parser can use plain XPath without a namespace manager.
                        pSearchRS = respStreamReader.ReadToEnd().Replace("<?xml version='1.0' encoding='utf-8'?>", "").Replace("xmlns=\"http://parsec.es/hotelapi/OTA2014Compact\"", "");
                        // These exact attribute texts mark an empty or rejected reply. Callers
                        // treat them like a transport failure but can still log the reply.
                        if (pSearchRS.Contains("<Hotels HotelCount=\"0\">") || pSearchRS.Contains("Status=\"NotProcessed\""))
                            return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // HTTP error statuses make GetResponse throw a WebException, which ends here; the
                // serialized error replaces the reply text.
                pSearchRS = Audit.SerializeError(ex.Message, traceid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns a meal-plan code into its words. Matching is case-sensitive, which is why
        /// GetSearchRS upper-cases the code first, and any other code returns an empty string.
        /// </summary>
        public string MealInfo(string id)
        {
            switch (id)
            {
                case "RO":
                    return "Room Only";
                case "BB":
                    return "Bed And Breakfast";
                case "HB":
                    return "Half Board";
                case "FB":
                    return "Full Board";
                case "AI":
                    return "All Inclusive";
            }
            return "";
        }

        /// <summary>
        /// Case and dots are ignored, so "Mrs." and "MRS" both give "Mrs.". Any other title gives
        /// "Mr.", and a null title throws.
        /// </summary>
        public string getsalution(string code)
        {
            switch (code.ToLower().Replace(".", ""))
            {
                case "mr": return "Mr.";
                case "mrs": return "Mrs.";
                case "master": return "Mstr.";
                case "ms": return "Ms.";
            }
            return "Mr.";
        }

        /// <summary>
        /// Fills the three credential fields by reference from the agent-supplier mappings under
        /// the key "OLM" and reports whether they were found.
        /// </summary>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            return HotelBookingEngine.Credentials.getCredentials(AgentSupplierMapping,ref _userName, ref _password, ref _OlympiaContext, traceid,"OLM", true);
        }

        #endregion

        #region EncryptInfo

        /// <summary>
        /// This method is used for replacing sensetive info for display
        /// </summary>
        /// <param name="total"></param>
        /// <param name="currency"></param>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        private string GetInfo(decimal total, string currency, XmlNodeList cancellation)
        {
            // Builds "total|currency|yyyy-MM-dd" and encodes it. The date is arrival minus the
            // first penalty's Units when Units is not "0" and the result is later than now;
            // otherwise it is today. For arrival A with Units 5 the date is A minus 5 days, or
            // today once that has passed.
            string Infostring = string.Empty;
            if (cancellation.Count > 0 && cancellation[0]["Deadline"].Attributes["Units"].InnerText != "0" && _searchRequest.Request.StayDateRange.Start.AddDays(Convert.ToDouble("-" + cancellation[0]["Deadline"].Attributes["Units"].InnerText)) > DateTime.Now)
            {
                Infostring = total + "|" + currency + "|" + _searchRequest.Request.StayDateRange.Start.AddDays(Convert.ToDouble("-" + cancellation[0]["Deadline"].Attributes["Units"].InnerText)).ToString("yyyy-MM-dd");
            }
            else
            {
                Infostring = total + "|" + currency + "|" + DateTime.Now.ToString("yyyy-MM-dd");
            }
            return EncryptDecryptData.Encode(Infostring);
        }

        /// <summary>
        /// Same rule as the XmlNodeList overload, reading the first penalty's Units from the
        /// deserialized CancelPenalties instead of from XML.
        /// </summary>
        private string GetInfo(decimal total, string currency, CancelPenalties cancellation)
        {
            string Infostring = string.Empty;
            if (cancellation.CancelPenalty.Count > 0 && cancellation.CancelPenalty[0].Deadline.Units != "0" && _searchRequest.Request.StayDateRange.Start.AddDays(Convert.ToDouble("-" + cancellation.CancelPenalty[0].Deadline.Units)) > DateTime.Now)
            {
                Infostring = total + "|" + currency + "|" + _searchRequest.Request.StayDateRange.Start.AddDays(Convert.ToDouble("-" + cancellation.CancelPenalty[0].Deadline.Units)).ToString("yyyy-MM-dd");
            }
            else
            {
                Infostring = total + "|" + currency + "|" + DateTime.Now.ToString("yyyy-MM-dd");
            }
            return EncryptDecryptData.Encode(Infostring);
        }

        /// <summary>
        /// Encodes "total|currency|yyyy-MM-dd" with the caller's date; GetRoomCombination appends
        /// the result after the source id in RoomTypeCode.
        /// </summary>
        private string EncryptInfo(string total, string currency, DateTime dateTime)
        {
            return EncryptDecryptData.Encode(total + "|" + currency + "|" + dateTime.ToString("yyyy-MM-dd"));
        }

        #endregion
    }
}
