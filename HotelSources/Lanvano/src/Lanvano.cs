/*
 * Connects the booking engine to one hotel supplier's SOAP 1.2 XML interface for search, room
 * pricing, booking and cancellation. Each public entry point loads the agent's credentials, builds
 * a request by string concatenation, posts it through GetSupplierRS, and parses the reply with
 * XmlDocument or typed deserialization into the engine's response objects. The instance fields are
 * shared state: credentials, the current search request, the trace id and the currency factor are
 * set by an entry point and read by the private builders and parsers, so those helpers only work
 * after that setup. Search saves the raw supplier response under the trace id, and Search_Filter
 * and Price read it back from Audit. Price packs room, rate and price details into a RoomTypeCode
 * layout that GetBookingRQ reads back positionally.
 */
#region NameSpace

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using System.IO;
using System.Net;
using System.Security;
using System.Xml;
using System.Xml.Serialization;
using Core;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.IO.Compression;
using HotelBookingEngine;

#endregion

namespace HotelSources
{
    /// <summary>
    /// Each public entry point overwrites the fields below before calling the private builders and
    /// parsers, which read those fields rather than taking parameters, so the helpers rely on the
    /// calling entry point having set them first.
    /// </summary>
    public class Lanvano : IHotel
    {
        #region Members
        /// <summary>
        /// The agent's credentials, set by getCredentials on each call of this instance and read
        /// by the request builders.
        /// </summary>
        public string clientCode = string.Empty, _password = string.Empty;
        /// <summary>
        /// Endpoint for every post made by GetSupplierRS. It comes from the LanvanoUrl app setting
        /// and falls back to the built-in address when the setting is absent; being a static
        /// initializer, it is read once per process.
        /// </summary>
        public static string HotelActionURL = ConfigurationManager.AppSettings["LanvanoUrl"] ?? "https://www.mikinet.co.uk/interfaceWL/ws/7.0/MSIv7.wsdl";
        /// <summary>
        /// Set by Search and Price. GetSearchRQ, GetSearchRS and GetRoomRS read rooms, dates,
        /// currency and static hotel data from it, and GetSearchRS and GetRoomRS may replace its
        /// dsHotelData.
        /// </summary>
        private HotelSearchRQ _searchRequest;
        /// <summary>
        /// Source of the requestID in search and cancel requests. Next's upper bound is exclusive,
        /// so ids run from 10000000 to 99999998.
        /// </summary>
        Random rnd = new Random();
        /// <summary>
        /// Correlation key for every audit write and part of the saved-XML keys, such as
        /// "Lanvano/Search/RS_" + traceid, that later calls look up.
        /// </summary>
        string traceid = string.Empty;
        #endregion

        /// <summary>
        /// Multiplier from supplier prices to the requested currency. It stays 1 for GBP, USD and
        /// EUR, which are requested as they are; for any other currency GetSearchRS and GetRoomRS
        /// set it from the GBP entry of CurrencyConversion. Example: a factor of 1.2 turns 100.00
        /// into 120.00.
        /// </summary>
        decimal ConversionRate = 1;

        /// <summary>
        /// No setup is needed; all state is filled per call by the entry points.
        /// </summary>
        public Lanvano()
        {
        }

        /// <summary>
        /// Runs the availability search and adds the parsed hotels to the caller's response. Three
        /// paths exist: with MealType set it only re-parses the saved response through
        /// Search_Filter; with a comma-separated LanvanoCode it searches each city in parallel;
        /// otherwise it sends one request. Failures are written to Audit rather than thrown, so
        /// response keeps whatever was added before a failure.
        /// </summary>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {
                // Credentials must be loaded before any request is built, because every builder
                // writes clientCode and _password into the XML.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    #region Start
                    // The request is stored in the field before anything is built, since
                    // GetSearchRQ and GetSearchRS read it from there.
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;

                    // Running totals for the audit record: SupplierCount counts hotel elements
                    // received, ParseCount counts hotels that passed the per-room price checks and
                    // were added.
                    int SupplierCount = 0;
                    int ParseCount = 0;
                    // An empty MealType means a fresh supplier search; a set MealType means
                    // filtering the results already saved for this traceid.
                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType))
                    {

                        string availRQ = string.Empty;
                        string searchRS = string.Empty;

                        #region Generating & Executing Search Request
                        try
                        {
                            // Multi-city path. Example: LanvanoCode "12,34" produces two requests,
                            // each with a single cityNumber, 12 and then 34.
                            if (pSearchRequest.Request.HotelCity.LanvanoCode.Contains(","))
                            {
                                string ResponseXml = string.Empty;
                                string RequestXml = string.Empty;
                                // Hotels from all cities are collected in a separate response that
                                // starts from the caller's Filter, and are copied into the
                                // caller's response only after every city has finished.
                                HotelSearchRS response_multi = new HotelSearchRS();
                                response_multi.HotelStays = new List<HotelStay>();
                                response_multi.Filter = response.Filter;
                                // Lock object for the merge step: the concatenated XML strings,
                                // the collecting response and both counters are touched only
                                // inside the lock, because the per-city bodies run concurrently.
                                object syncRoot = new object();
                                string[] CityGroup = pSearchRequest.Request.HotelCity.LanvanoCode.Split(',');
                                // Each city's request is built and posted outside the lock, and
                                // only the merge is serialized, so the order of cities in the
                                // saved XML follows completion order rather than the order in
                                // LanvanoCode.
                                Parallel.ForEach(CityGroup, CityCode =>
                                 {
                                     string cityRQ = GetSearchRQ(CityCode);
                                     string cityRS = string.Empty;
                                     if (GetSupplierRS(cityRQ, "hotelSearch", ref cityRS))
                                     {
                                         lock (syncRoot)
                                         {
                                             RequestXml += cityRQ;
                                             ResponseXml += cityRS;
                                             GetSearchRS(cityRS, ref response_multi, ref SupplierCount, ref ParseCount);
                                         }
                                     }
                                     else
                                     {
                                         // A failed city is audited on its own, with the city code
                                         // in the key, and does not stop the other cities; its
                                         // hotels are simply absent from the result.
                                         Audit.SaveXml("Lanvano/Search/RQ_" + CityCode + traceid, MaskCredentials(cityRQ));
                                         Audit.SaveXml("Lanvano/Search/RS_" + CityCode + traceid, cityRS);
                                         Audit.Add(traceid, Core.EventType.SearchRQRS.ToString(), "supplier interation failed", string.Empty, "Lanvano", false, MaskCredentials(cityRQ), cityRS, 0, 0);
                                     }
                                 });

                                // Saving and auditing happen only when at least one hotel came
                                // back. The saved RS key is the one Search_Filter and Price fetch
                                // later, and wrapping all city responses in one HotelResults root
                                // lets the combined text load as a single XML document.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    Audit.SaveXml("Lanvano/Search/RQ_" + traceid, "<HotelRequests>" + MaskCredentials(RequestXml) + "</HotelRequests>");
                                    Audit.SaveXml("Lanvano/Search/RS_" + traceid, "<HotelResults>" + ResponseXml + "</HotelResults>");
                                    // Appends to the stays already in the caller's response
                                    // instead of replacing them.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();
                                    Audit.Add(traceid, Core.EventType.SearchRQRS.ToString(), "successfull supplier interation", string.Empty, "Lanvano", true, "<HotelRequests>" + MaskCredentials(RequestXml) + "</HotelRequests>", "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, ParseCount);
                                }
                            }
                            else
                            {
                                // Single-city path: the request is only built and saved here, and
                                // is sent below, so build errors are caught apart from send and
                                // parse errors.
                                availRQ = GetSearchRQ();
                                Audit.SaveXml("Lanvano/Search/RQ_" + traceid, MaskCredentials(availRQ));
                            }
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, Core.EventType.SearchRQRS.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), "Lanvano", false, "", "", 0, 0);
                        }
                        #endregion
                        // The comma test is repeated because availRQ is still empty on the
                        // multi-city path; the short circuit keeps a second, single-city request
                        // from being sent there.
                        if (!pSearchRequest.Request.HotelCity.LanvanoCode.Contains(",") && GetSupplierRS(availRQ, "hotelSearch", ref searchRS))
                        {
                            #region Parsing & Deserializing Search Response
                            try
                            {
                                // The response is wrapped in a HotelResults root before saving,
                                // matching the multi-city form so later readers load one shape;
                                // parsing here uses the unwrapped text.
                                Audit.SaveXml("Lanvano/Search/RS_" + traceid, "<HotelResults>" + searchRS + "</HotelResults>");
                                GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                                Audit.Add(traceid, Core.EventType.SearchRQRS.ToString(), "successfull supplier interation", string.Empty, "Lanvano", true, MaskCredentials(availRQ), searchRS, SupplierCount, ParseCount);

                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, Core.EventType.SearchRQRS.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "Lanvano", false, MaskCredentials(availRQ), "", 0, 0);
                            }
                            #endregion
                        }
                        else
                        {
                            // This else branch is also reached on the multi-city path, so the
                            // failure is audited only for a single city; multi-city failures were
                            // already audited per city above.
                            if (!pSearchRequest.Request.HotelCity.LanvanoCode.Contains(","))
                            {
                                Audit.SaveXml("Lanvano/Search/RS_" + traceid, searchRS);
                                Audit.Add(traceid, Core.EventType.SearchRQRS.ToString(), "supplier interation failed", string.Empty, "Lanvano", false, MaskCredentials(availRQ), searchRS, 0, 0);
                            }
                        }

                    }
                    else
                        Search_Filter(ref response);
                    #endregion

                }
                else
                    Audit.Add(traceid, EventType.SearchRQRS.ToString(), "Credentials Not Found", string.Empty, "Lanvano", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, Core.EventType.SearchRQRS.ToString(), ex.Message, ex.ToString(), "Lanvano", false, "", "", 0, 0);
            }
        }


        /// <summary>
        /// Re-parses the supplier response saved by an earlier Search instead of calling the
        /// supplier again. GetSearchRS then keeps only room options whose mapped board basis is in
        /// the request's MealType list and appends the matching hotels to response. traceid and
        /// _searchRequest must already hold the values Search stored.
        /// </summary>
        public void Search_Filter(ref HotelSearchRS response)
        {
            try
            {
                string filterhtl = string.Empty;

                #region Generating & Executing Search Request
                try
                {
                    int SupplierCount = 0;
                    int ParseCount = 0;
                    // This depends on an earlier Search with the same traceid having saved
                    // "Lanvano/Search/RS_". If nothing is found, parsing fails and the exception is
                    // logged.
                    filterhtl = Audit.FetchHotelXml("Lanvano/Search/RS_" + traceid, "");
                    GetSearchRS(filterhtl, ref response, ref SupplierCount, ref ParseCount);
                }
                catch (Exception ex)
                {
                    // No supplier XML exists on this path, so the stored search request is
                    // serialized into the audit record in its place.
                    Audit.Add(traceid, Core.EventType.SearchRQRS.ToString(), "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), "Lanvano", false, Core.Common.Serialize(_searchRequest), "", 0, 0);
                }
                #endregion
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, Core.EventType.SearchRQRS.ToString(), ex.Message, ex.ToString(), "Lanvano", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Returns the serialized room offers for one hotel. It prefers the search response saved
        /// under this traceid; only when none is found does it build and send a fresh search, wrap
        /// and save that reply, and then parse it. GetRoomRS splits HotelId on '|', using part 1 as
        /// the supplier productCode and part 0 for the static-data lookup, with an optional meal
        /// filter in part 2. It returns an empty string when credentials or the supplier call fail,
        /// and a serialized error when parsing throws.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            string response = string.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                #region Start
                string availRQ = string.Empty;
                string priceRS = string.Empty;

                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;


                #region Generating Search RQ
                try
                {
                    priceRS = Audit.FetchHotelXml("Lanvano/Search/RS_" + traceid, "");
                    // An empty fetch result means nothing was saved for this traceid; only then is
                    // a request built, so a non-empty availRQ later marks the freshly fetched
                    // path.
                    if (priceRS == string.Empty)
                    {
                        availRQ = GetSearchRQ();
                    }
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, Core.EventType.PriceRQRS.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), "Lanvano", false, "", "", 0, 0);
                }
                #endregion
                // Short circuit: when saved XML exists the supplier is not called at all.
                if ((priceRS != string.Empty) || (GetSupplierRS(availRQ, "hotelSearch", ref priceRS)))
                {
                    #region Parsing & Filtering Price Response
                    try
                    {
                        // Only a fresh reply is wrapped and saved; saved XML already carries its
                        // HotelResults root, and either way GetRoomRS receives text with a single
                        // root.
                        if (!string.IsNullOrEmpty(availRQ))
                        {
                            priceRS = "<HotelResults>" + priceRS + "</HotelResults>";
                            Audit.SaveXml("Lanvano/Search/RS_" + traceid, priceRS);
                        }
                        response = GetRoomRS(priceRS, HotelId);
                        // The parsed room result is saved per traceid and source, next to the raw
                        // search XML.
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.Lanvano, response);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, Core.EventType.PriceRQRS.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "Lanvano", false, MaskCredentials(availRQ), "", 0, 0);
                    }
                    #endregion
                }
                else
                    Audit.Add(traceid, Core.EventType.PriceRQRS.ToString(), "exception while supplier interation", string.Empty, "Lanvano", false, MaskCredentials(availRQ), priceRS, 0, 0);
                #endregion
            }
            else
                Audit.Add(traceid, EventType.PriceRQRS.ToString(), "Credentials Not Found", string.Empty, "Lanvano", false, "", "", 0, 0);
            return response;
        }

        /// <summary>
        /// Builds the hotelSearchRequest text from _searchRequest and the loaded credentials.
        /// CityCode is used only when LanvanoCode holds a comma list and is ignored for a single
        /// code. Free-text values taken from the request go through SecurityElement.Escape, which
        /// replaces XML special characters; dates and counts are formatted and appended directly.
        /// </summary>
        private string GetSearchRQ(string CityCode = "")
        {
            Request request = _searchRequest.Request;
            StringBuilder sb = new StringBuilder();
            #region Generating Search Request

            sb.Append("<soap:Envelope xmlns:soap='http://www.w3.org/2003/05/soap-envelope'>");
            sb.Append("<soap:Header/>");
            sb.Append("<soap:Body>");

            sb.Append("<hotelSearchRequest versionNumber='7.0'>");
            sb.Append("<requestAuditInfo>");
            sb.Append("<agentCode>" + clientCode + "</agentCode>");
            sb.Append("<requestPassword>" + _password + "</requestPassword>");
            // The lock is needed because System.Random is not thread-safe and the multi-city
            // search calls this method from parallel threads on the same instance.
            lock (rnd) sb.Append("<requestID>" + rnd.Next(10000000, 99999999) + "</requestID>");
            sb.Append("<requestDateTime>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</requestDateTime>");
            sb.Append("</requestAuditInfo>");

            // Only GBP, USD and EUR are requested from the supplier; any other currency is
            // requested in GBP and converted afterwards with ConversionRate. A nationality of UK
            // is sent as GB, the ISO 3166 alpha-2 code.
            sb.Append("<hotelSearchCriteria currencyCode='" + ((_searchRequest.GeneralInfo.RequestedCurrency == "GBP" || _searchRequest.GeneralInfo.RequestedCurrency == "USD" || _searchRequest.GeneralInfo.RequestedCurrency == "EUR") ? _searchRequest.GeneralInfo.RequestedCurrency : "GBP") + "' paxNationality='" + SecurityElement.Escape((_searchRequest.GeneralInfo.ClientNationality.ToUpper() == "UK" ? "GB" : _searchRequest.GeneralInfo.ClientNationality)) + "' languageCode='EN'>");
            sb.Append("<destination>");
            // Product codes are sent only when a HotelRef is given. If HotelRef is set but LanvanoHC
            // is empty, destination is sent empty. Empty entries in LanvanoHC, such as from a
            // trailing comma, are skipped.
            if (request.HotelRef != null && !(string.IsNullOrEmpty(request.HotelRef.HotelId)))
            {
                if (!(string.IsNullOrEmpty(request.HotelCity.LanvanoHC)))
                {
                    sb.Append("<hotelRefs>");
                    sb.Append("<productCodes>");
                    // LanvanoHC is split again on every pass and codes keep their order. Example:
                    // "A1,,B2" splits into three parts, of which A1 and B2 become productCode
                    // elements.
                    for (int i = 0; i < request.HotelCity.LanvanoHC.Split(',').Length; i++)
                    {
                        if (!(string.IsNullOrEmpty(request.HotelCity.LanvanoHC.Split(',')[i])))
                            sb.Append("<productCode>" + SecurityElement.Escape(request.HotelCity.LanvanoHC.Split(',')[i]) + "</productCode>");
                    }
                    sb.Append("</productCodes>");
                    sb.Append("</hotelRefs>");
                }
            }
            else
            {
                sb.Append("<cityNumbers>");
                // For multi-city searches, the single CityCode passed in is used. Otherwise the
                // whole LanvanoCode is the city number.
                sb.Append("<cityNumber>" + SecurityElement.Escape(_searchRequest.Request.HotelCity.LanvanoCode.Contains(",") ? CityCode : _searchRequest.Request.HotelCity.LanvanoCode) + "</cityNumber>");
                sb.Append("</cityNumbers>");
            }
            sb.Append("</destination>");

            sb.Append("<stayPeriod>");
            sb.Append("<checkinDate>" + request.StayDateRange.Start.ToString("yyyy-MM-dd") + "</checkinDate>");
            // Nights are the whole days between the two dates, so the 10th to the 13th sends 3;
            // TimeSpan.Days drops any partial day.
            sb.Append("<numberOfNights>" + (request.StayDateRange.End.Subtract(request.StayDateRange.Start)).Days + "</numberOfNights>");
            sb.Append("</stayPeriod>");
            // Room numbers start at 1 and follow the order of request.Rooms; GetSearchRS and
            // GetRoomRS match the supplier's roomNumber values against these same numbers.
            int RoomNo = 1;
            sb.Append("<rooms>");
            foreach (RoomStayCandidatesType _room in request.Rooms)
            {
                sb.Append("<room>");
                sb.Append("<roomNo>" + RoomNo++ + "</roomNo>");
                sb.Append("<guests>");
                foreach (GuestCountType _guest in _room.GuestCounts)
                {
                    // PaxCode "10" adds ADT guests and "8" adds CHD guests, Count times each; any
                    // other code adds no guest.
                    if (_guest.PaxCode == "10")
                    {
                        for (int j = 0; j < Convert.ToInt32(_guest.Count); j++)
                        {
                            sb.Append("<guest>");
                            sb.Append("<type>ADT</type>");
                            sb.Append("</guest>");
                        }
                    }
                    if (_guest.PaxCode == "8")
                    {
                        for (int k = 0; k < Convert.ToInt32(_guest.Count); k++)
                        {
                            sb.Append("<guest>");
                            sb.Append("<type>CHD</type>");
                            // Child ages come from the comma list in Age, one per child in order.
                            // Example: Count 2 with Age "5,9" sends ages 5 and then 9.
                            sb.Append("<age>" + SecurityElement.Escape(_guest.Age.Split(',')[k]) + "</age>");
                            sb.Append("</guest>");
                        }
                    }
                }
                sb.Append("</guests>");
                sb.Append("</room>");
            }
            sb.Append("</rooms>");
            sb.Append("<availabilityCriteria>");
            sb.Append("<availabilityIndicator>2</availabilityIndicator>");
            sb.Append("</availabilityCriteria>");
            sb.Append("<resultDetails>");
            // Daily prices are turned off; parsing uses only each room option's roomTotalPrice.
            sb.Append("<returnDailyPrices>false</returnDailyPrices>");
            sb.Append("<returnHotelInfo>1</returnHotelInfo>");
            sb.Append("<returnSpecialOfferDetails>1</returnSpecialOfferDetails>");
            sb.Append("</resultDetails>");
            sb.Append("</hotelSearchCriteria>");
            sb.Append("</hotelSearchRequest>");

            sb.Append("</soap:Body>");
            sb.Append("</soap:Envelope>");
            #endregion
            return sb.ToString();
        }

        /// <summary>
        /// Turns one supplier search response into HotelStay entries appended to response, adding
        /// to both counters. For each hotel it finds, per requested room number up to four, the
        /// cheapest room option whose mapped meal basis passes the MealType filter, and keeps the
        /// hotel only if every requested room got a price. The stay total is the sum of those
        /// cheapest prices times ConversionRate. It also extends the response-level rating and meal
        /// filter lists. Exceptions are logged, and hotels added before the exception remain in
        /// response.
        /// </summary>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {
            try
            {
                bool Status = true;

                #region Parsing Search Response
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(searchRS);
                string meals = string.Empty;
                // XmlDocument.GetElementsByTagName returns a list even when nothing matches, so
                // this check always passes; the variable is reused below for alerts.
                XmlNodeList hotelList = doc.GetElementsByTagName("hotelSearchResponse");
                XmlNode infoNode = null;
                if (hotelList != null)
                {
                    List<string> Images = new List<string>();
                    // Supplier prices are in GBP whenever GetSearchRQ swapped the requested
                    // currency for GBP, so the GBP conversion entry gives the factor.
                    if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP" && _searchRequest.GeneralInfo.RequestedCurrency != "USD" && _searchRequest.GeneralInfo.RequestedCurrency != "EUR")
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                    // Country-wide static hotel data is loaded once and cached on the request, so
                    // later parses for the same request, such as the other cities, reuse it.
                    if (_searchRequest.dsHotelData == null)
                    {
                        HotelStaticData hsd = new HotelStaticData();
                        hsd.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                        _searchRequest.dsHotelData = hsd.GetHotelDetail();
                    }
                    // Every hotel element is counted here, including hotels later skipped for
                    // missing room prices.
                    SupplierCount += doc.GetElementsByTagName("hotel").Count;
                    foreach (XmlNode node in doc.GetElementsByTagName("hotel"))
                    {
                        HotelStay stay = new HotelStay();
                        stay.SourceId = (int)HotelSource.Lanvano;
                        stay.BasicPropertyInfo = new BasicPropertyInfoType();
                        if (node.SelectSingleNode("productCode") != null)
                            stay.BasicPropertyInfo.HotelCode = node.SelectSingleNode("productCode").InnerText;
                        // Name, rating and other details come from static data first; the supplier
                        // values below only fill fields the static data left empty.
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, "Lanvano", ref response, ref stay);
                        // With a meal filter active the hotel code carries it after a '|'.
                        // Example: code P123 with MealType "X" becomes "P123|X".
                        stay.BasicPropertyInfo.HotelCode += !string.IsNullOrEmpty(_searchRequest.Request.MealType) ? "|" + _searchRequest.Request.MealType : "";
                        infoNode = node["hotelInfo"]["hotelName"];
                        if (infoNode != null && string.IsNullOrEmpty(stay.BasicPropertyInfo.HotelName))
                            stay.BasicPropertyInfo.HotelName = infoNode.InnerText;
                        infoNode = node["hotelInfo"]["starRating"];
                        if (infoNode != null && string.IsNullOrEmpty(stay.BasicPropertyInfo.StarRating))
                        {
                            stay.BasicPropertyInfo.StarRating = HotelProperty.GetStarRating(infoNode.InnerText.Replace("*", "").Replace("+", "").Trim());
                            // The rating is added to the comma list once. Contains is a substring
                            // test, so a rating that appears inside an existing entry is not added
                            // again.
                            if (response.Filter.HotelRating == null || !response.Filter.HotelRating.Contains(stay.BasicPropertyInfo.StarRating))
                                response.Filter.HotelRating = response.Filter.HotelRating + (!string.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + stay.BasicPropertyInfo.StarRating;
                        }
                        // Each alert's title, optional from and to dates and description are
                        // appended to the hotel description as HTML, separated by <br/>.
                        hotelList = node.SelectNodes("alerts/alert");
                        if (hotelList != null && hotelList.Count > 0)
                        {
                            foreach (XmlNode alert in hotelList)
                            {
                                stay.BasicPropertyInfo.HotelDescription += (!string.IsNullOrEmpty(stay.BasicPropertyInfo.HotelDescription) ? "<br/>" : "") + "<b>" + alert.SelectSingleNode("title").InnerText + (alert.SelectSingleNode("fromDate") != null ? " from " + alert.SelectSingleNode("fromDate").InnerText + " to " + alert.SelectSingleNode("toDate").InnerText : "") + "<b>:-" + alert.SelectSingleNode("description").InnerText;
                            }
                        }

                        decimal Total = 0;
                        XmlNodeList roomList = node.SelectNodes("roomOptions/roomOption");
                        string price = string.Empty;
                        Decimal strRoomPrice1 = 0;
                        Decimal strRoomPrice2 = 0;
                        Decimal strRoomPrice3 = 0;
                        Decimal strRoomPrice4 = 0;
                        string meals1 = string.Empty;
                        string meals2 = string.Empty;
                        string meals3 = string.Empty;
                        string meals4 = string.Empty;
                        // One cancellation start date per requested room, indexed by room number
                        // minus one; a slot that is never filled keeps DateTime.MinValue.
                        DateTime[] appliesFrom = new DateTime[_searchRequest.Request.Rooms.Count()];
                        foreach (XmlNode rate in roomList)
                        {
                            // Mapped board basis of this option; it decides the MealType filter
                            // and feeds the filter lists below.
                            meals = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(rate.SelectSingleNode("mealBasis/@mealBasisCode").Value);
                            // MealType is upper-cased and split on commas, then compared with the
                            // mapped code exactly as returned.
                            if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(meals))
                            {
                                // An option may list several room numbers and competes for every
                                // requested room it names.
                                if (rate.SelectNodes("roomNumbers/roomNumber").Cast<XmlNode>().Where(n => n.InnerText == "1").FirstOrDefault() != null)
                                {
                                    // Commas become dots before Convert.ToDecimal, which uses the
                                    // current culture, so "120,50" reads as 120.50 under a
                                    // dot-decimal culture.
                                    price = rate.SelectSingleNode("roomTotalPrice/price").InnerText.Replace(",", ".");
                                    // Keeps the cheapest option for room 1, where zero means no
                                    // price yet. Example: prices 150, 120 and 130 leave 120,
                                    // together with that option's meal basis and first
                                    // cancellation appliesFrom.
                                    if (strRoomPrice1 == 0 || strRoomPrice1 > Convert.ToDecimal(price))
                                    {
                                        meals1 = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(rate.SelectSingleNode("mealBasis/@mealBasisCode").Value);
                                        strRoomPrice1 = Convert.ToDecimal(price);
                                        if (rate != null && rate.SelectSingleNode("cancellationPolicies/cancellationPolicy/appliesFrom") != null)
                                            appliesFrom[0] = Convert.ToDateTime(rate.SelectSingleNode("cancellationPolicies/cancellationPolicy/appliesFrom").InnerText);
                                    }
                                }
                                // Rooms 3 and 4 sit inside this block, so they are looked at only
                                // when more than one room was requested; each follows the same
                                // cheapest-price rule.
                                if (_searchRequest.Request.Rooms.Count() > 1)
                                {
                                    if (rate.SelectNodes("roomNumbers/roomNumber").Cast<XmlNode>().Where(n => n.InnerText == "2").FirstOrDefault() != null)
                                    {
                                        price = rate.SelectSingleNode("roomTotalPrice/price").InnerText.Replace(",", ".");
                                        if (strRoomPrice2 == 0 || strRoomPrice2 > Convert.ToDecimal(price))
                                        {
                                            meals2 = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(rate.SelectSingleNode("mealBasis/@mealBasisCode").Value);
                                            strRoomPrice2 = Convert.ToDecimal(price);
                                            if (rate != null && rate.SelectSingleNode("cancellationPolicies/cancellationPolicy/appliesFrom") != null)
                                                appliesFrom[1] = Convert.ToDateTime(rate.SelectSingleNode("cancellationPolicies/cancellationPolicy/appliesFrom").InnerText);
                                        }
                                    }
                                    if (_searchRequest.Request.Rooms.Count() > 2)
                                    {
                                        if (rate.SelectNodes("roomNumbers/roomNumber").Cast<XmlNode>().Where(n => n.InnerText == "3").FirstOrDefault() != null)
                                        {
                                            price = rate.SelectSingleNode("roomTotalPrice/price").InnerText.Replace(",", ".");
                                            if (strRoomPrice3 == 0 || strRoomPrice3 > Convert.ToDecimal(price))
                                            {
                                                meals3 = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(rate.SelectSingleNode("mealBasis/@mealBasisCode").Value);
                                                strRoomPrice3 = Convert.ToDecimal(price);
                                                if (rate != null && rate.SelectSingleNode("cancellationPolicies/cancellationPolicy/appliesFrom") != null)
                                                    appliesFrom[2] = Convert.ToDateTime(rate.SelectSingleNode("cancellationPolicies/cancellationPolicy/appliesFrom").InnerText);
                                            }
                                        }
                                    }
                                    if (_searchRequest.Request.Rooms.Count() > 3)
                                    {
                                        if (rate.SelectNodes("roomNumbers/roomNumber").Cast<XmlNode>().Where(n => n.InnerText == "4").FirstOrDefault() != null)
                                        {
                                            price = rate.SelectSingleNode("roomTotalPrice/price").InnerText.Replace(",", ".");
                                            if (strRoomPrice4 == 0 || strRoomPrice4 > Convert.ToDecimal(price))
                                            {
                                                meals4 = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(rate.SelectSingleNode("mealBasis/@mealBasisCode").Value);
                                                strRoomPrice4 = Convert.ToDecimal(price);
                                                if (rate != null && rate.SelectSingleNode("cancellationPolicies/cancellationPolicy/appliesFrom") != null)
                                                    appliesFrom[3] = Convert.ToDateTime(rate.SelectSingleNode("cancellationPolicies/cancellationPolicy/appliesFrom").InnerText);
                                            }
                                        }
                                    }
                                }

                                // Only master board bases go into the response-level meal filter,
                                // while the stay's own list below takes every mapped meal that
                                // passed the filter.
                                if (response.Filter == null || !response.Filter.Meals.Contains(meals))
                                {
                                    if (HotelBookingEngine.MapHotelBoardBasis.IsMasterBoardBasis(meals))
                                    {
                                        response.Filter.Meals = response.Filter.Meals + (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + meals;
                                    }
                                }
                                if (stay.BasicPropertyInfo.Meals == null || !stay.BasicPropertyInfo.Meals.Contains(meals))
                                    stay.BasicPropertyInfo.Meals = stay.BasicPropertyInfo.Meals + (!string.IsNullOrEmpty(stay.BasicPropertyInfo.Meals) ? "," : "") + meals;
                            }
                        }
                        // A hotel is dropped when a requested room found no priced option; it
                        // still counted in SupplierCount but not in ParseCount.
                        Status = true;
                        if (_searchRequest.Request.Rooms.Count() == 1 && strRoomPrice1 == 0)
                            Status = false;
                        if (_searchRequest.Request.Rooms.Count() == 2 && (strRoomPrice1 == 0 || strRoomPrice2 == 0))
                            Status = false;
                        if (_searchRequest.Request.Rooms.Count() == 3 && (strRoomPrice1 == 0 || strRoomPrice2 == 0 || strRoomPrice3 == 0))
                            Status = false;
                        if (_searchRequest.Request.Rooms.Count() == 4 && (strRoomPrice1 == 0 || strRoomPrice2 == 0 || strRoomPrice3 == 0 || strRoomPrice4 == 0))
                            Status = false;

                        if (!Status)
                            continue;

                        // The earliest appliesFrom across rooms feeds the policy text; a room
                        // without one leaves its slot at DateTime.MinValue, which is then the
                        // minimum.
                        stay.BasicPropertyInfo.CnxPolicy = CancelPolicy.getCnxPolicy(appliesFrom.Min(d => d), _searchRequest.Agent.PrePaymentDeadline);
                        // Collects the meal basis of each chosen cheapest option in room order and
                        // stores the distinct ones in BedType. Example: two rooms with meal X each
                        // give BedType "X".
                        string _meals = (!string.IsNullOrEmpty(meals1) ? meals1 + "," : string.Empty) + (!string.IsNullOrEmpty(meals2) ? meals2 + "," : string.Empty) + (!string.IsNullOrEmpty(meals3) ? meals3 + "," : string.Empty) + (!string.IsNullOrEmpty(meals4) ? meals4 + "," : string.Empty);
                        for (int m = 0; m < _meals.Split(',').Length; m++)
                        {
                            if (_meals.Split(',')[m] != string.Empty)
                            {
                                string md = _meals.Split(',')[m];
                                if (stay.BasicPropertyInfo.BedType == null || !stay.BasicPropertyInfo.BedType.Contains(md))
                                    stay.BasicPropertyInfo.BedType = stay.BasicPropertyInfo.BedType + (!string.IsNullOrEmpty(stay.BasicPropertyInfo.BedType) ? "," : "") + md;
                            }
                        }

                        // Rooms that were not requested add zero. Example: 100.00 plus 80.50 at a
                        // factor of 1.1 gives 198.55.
                        Total = strRoomPrice1 + strRoomPrice2 + strRoomPrice3 + strRoomPrice4;
                        stay.TotalAmount = Math.Round(Total * ConversionRate, 2);
                        ParseCount++;
                        response.HotelStays.Add(stay);
                    }

                }
                #endregion
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, Core.EventType.SearchRQRS.ToString(), ex.Message, ex.ToString(), "Lanvano", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Builds the room offers for one hotel from a saved or fresh search response. hotelId is
        /// split on '|': part 1 is matched against each hotel's productCode, part 0 keys the
        /// static-data lookup, and a non-empty part 2 is a comma list of meal names. For the
        /// matching hotel it forms combinations of one option per requested room, caps them at 200,
        /// and turns each into a RoomsType with a combined code, total price and merged
        /// cancellation schedule. It returns the serialized HotelRoomRS, empty text when no hotel
        /// matches, the input unchanged when no hotels element exists, or a serialized error.
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            string result = string.Empty;
            try
            {
                #region Initialization
                string[] hotelIdParts = hotelId.Split('|');
                string meal = string.Empty;
                // Example: "H1|P9|Half board" sets meal to "Half board", while "H1|P9" leaves it
                // empty so every option passes.
                if (hotelId.Split('|').Count() > 2)
                {
                    meal = !string.IsNullOrEmpty(hotelId.Split('|')[2]) ? hotelId.Split('|')[2] : "";
                }
                string strHotelResult = string.Empty, Category = string.Empty;

                HotelRoomRS GTAHotelRoom = new HotelRoomRS();
                List<RoomsType> arrRoomDetails = new List<RoomsType>();

                List<RoomsType> lstRoom = null;



                BasicAmenity roomAmenity = new BasicAmenity();
                string otherFacilities = string.Empty;

                XmlDocument puXMLDoc = new XmlDocument();
                puXMLDoc.LoadXml(pPriceRS);

                Image image = new Image();

                #endregion
                GTAHotelRoom.EchoToken = _searchRequest.EchoToken;
                GTAHotelRoom.TransactionIdentifier = traceid;
                GTAHotelRoom.TimeStamp = DateTime.Now;
                GTAHotelRoom.SourceId = (int)HotelSource.Lanvano;

                Request request = _searchRequest.Request;
                if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP" && _searchRequest.GeneralInfo.RequestedCurrency != "USD" && _searchRequest.GeneralInfo.RequestedCurrency != "EUR")
                    ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;

                // The // path searches the whole document, so the wrapped HotelResults form loads
                // and matches the same way as a bare response.
                XmlNode priceRSNode = puXMLDoc.SelectSingleNode("//hotels");
                if (priceRSNode != null)
                {
                    #region Room Details
                    // Every hotel element anywhere is scanned; if several saved city responses
                    // hold the same productCode, each match builds a result and the last one is
                    // returned.
                    foreach (XmlNode node in puXMLDoc.SelectNodes("//hotel"))
                    {
                        Category = string.Empty;
                        if (node.SelectSingleNode("productCode").InnerText == hotelIdParts[1])
                        {
                            SerializeDeserialize<Hotel> hoteldetail = new SerializeDeserialize<Hotel>();
                            // The matching hotel element is deserialized into typed objects for
                            // choosing options, while name, rating and city are read straight from
                            // the XML.
                            Hotel hoteldata = hoteldetail.DeserializeData(node.OuterXml);

                            Category = node["hotelInfo"]["category"].InnerText;
                            GTAHotelRoom.HotelCode = node.SelectSingleNode("productCode").InnerText;

                            HotelStaticData _hsd = new HotelStaticData();
                            _hsd.GTHotelId = hotelIdParts[0];
                            // Static data is reloaded for this one hotel, replacing the
                            // country-wide data GetSearchRS may have cached on the request.
                            _searchRequest.dsHotelData = _hsd.GetHotelDetailByGTHotelId();

                            if (_searchRequest.dsHotelData != null)
                                HotelProperty.GetHotelData(ref GTAHotelRoom, _searchRequest.dsHotelData, ref roomAmenity, ref otherFacilities);
                            priceRSNode = node.SelectSingleNode("hotelInfo/hotelName");
                            if (priceRSNode != null && string.IsNullOrEmpty(GTAHotelRoom.HotelName)) GTAHotelRoom.HotelName = priceRSNode.InnerText;
                            priceRSNode = node.SelectSingleNode("hotelInfo/starRating");
                            if (priceRSNode != null && string.IsNullOrEmpty(GTAHotelRoom.StarRating)) GTAHotelRoom.StarRating = HotelBookingEngine.HotelProperty.GetStarRating(priceRSNode.InnerText);

                            GTAHotelRoom.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                            GTAHotelRoom.CountryCode = _searchRequest.Request.HotelCity.CountryCode;

                            priceRSNode = node.SelectSingleNode("hotelInfo/cityName");
                            if (string.IsNullOrEmpty(GTAHotelRoom.CityName) && priceRSNode != null)
                                GTAHotelRoom.CityName = priceRSNode.InnerText;

                            HotelProperty.GetCityInfo(ref GTAHotelRoom, _searchRequest.Request.HotelCity);

                            List<string> RoomType = new List<string>();
                            List<string> BoardBasis = new List<string>();
                            RoomsType tmpRoomType = new RoomsType();
                            lstRoom = new List<RoomsType>();
                            List<List<RoomOption>> TotalRoomOptions = new List<List<RoomOption>>();
                            #region Mapping Room Options
                            if (_searchRequest.Request.Rooms.Count() == 1)
                            {
                                // Options per room are filtered by room number and sorted by
                                // ascending price, so combinations are later enumerated with room
                                // 1's cheapest option first and the last room varying fastest.
                                List<RoomOption> R1 = hoteldata.RoomOptions.RoomOption.Where(o => o.RoomNumbers.RoomNumber.ToList().Contains("1")).OrderBy(o => Convert.ToDecimal(o.RoomTotalPrice.Price)).ToList();
                                if (!string.IsNullOrEmpty(meal))
                                {
                                    // Meal names are compared after upper-casing and turning '&'
                                    // into AND, against the names GetBoardBasis returns. Example:
                                    // meal "half board" keeps options with code HB.
                                    R1 = R1.Where(o => meal.ToUpper().Replace("&", "AND").Split(',').Contains(GetBoardBasis(o.MealBasis.MealBasisCode).ToUpper().Replace("&", "AND"))).ToList();
                                }
                                foreach (var combo in R1.AsEnumerable().Select(RM1 => new { RM1 }))
                                {
                                    List<RoomOption> RO = new List<RoomOption>();

                                    RO.Add(combo.RM1);

                                    TotalRoomOptions.Add(RO);
                                }
                            }
                            if (_searchRequest.Request.Rooms.Count() == 2)
                            {
                                List<RoomOption> R1 = hoteldata.RoomOptions.RoomOption.Where(o => o.RoomNumbers.RoomNumber.ToList().Contains("1")).OrderBy(o => Convert.ToDecimal(o.RoomTotalPrice.Price)).ToList();
                                List<RoomOption> R2 = hoteldata.RoomOptions.RoomOption.Where(o => o.RoomNumbers.RoomNumber.ToList().Contains("2")).OrderBy(o => Convert.ToDecimal(o.RoomTotalPrice.Price)).ToList();
                                if (!string.IsNullOrEmpty(meal))
                                {
                                    R1 = R1.Where(o => meal.ToUpper().Replace("&", "AND").Split(',').Contains(GetBoardBasis(o.MealBasis.MealBasisCode).ToUpper().Replace("&", "AND"))).ToList();
                                    R2 = R2.Where(o => meal.ToUpper().Replace("&", "AND").Split(',').Contains(GetBoardBasis(o.MealBasis.MealBasisCode).ToUpper().Replace("&", "AND"))).ToList();
                                }

                                // Cartesian product of the two rooms' options: 3 options for room
                                // 1 and 4 for room 2 give 12 combinations.
                                foreach (var combo in R1.AsEnumerable().SelectMany(RM1 => R2.AsEnumerable(), (RM1, RM2) => new { RM1, RM2 }))
                                {
                                    List<RoomOption> RO = new List<RoomOption>();

                                    RO.Add(combo.RM1);
                                    RO.Add(combo.RM2);


                                    TotalRoomOptions.Add(RO);
                                }

                            }
                            if (_searchRequest.Request.Rooms.Count() == 3)
                            {
                                List<RoomOption> R1 = hoteldata.RoomOptions.RoomOption.Where(o => o.RoomNumbers.RoomNumber.ToList().Contains("1")).OrderBy(o => Convert.ToDecimal(o.RoomTotalPrice.Price)).ToList();
                                List<RoomOption> R2 = hoteldata.RoomOptions.RoomOption.Where(o => o.RoomNumbers.RoomNumber.ToList().Contains("2")).OrderBy(o => Convert.ToDecimal(o.RoomTotalPrice.Price)).ToList();
                                List<RoomOption> R3 = hoteldata.RoomOptions.RoomOption.Where(o => o.RoomNumbers.RoomNumber.ToList().Contains("3")).OrderBy(o => Convert.ToDecimal(o.RoomTotalPrice.Price)).ToList();
                                if (!string.IsNullOrEmpty(meal))
                                {
                                    R1 = R1.Where(o => meal.ToUpper().Replace("&", "AND").Split(',').Contains(GetBoardBasis(o.MealBasis.MealBasisCode).ToUpper().Replace("&", "AND"))).ToList();
                                    R2 = R2.Where(o => meal.ToUpper().Replace("&", "AND").Split(',').Contains(GetBoardBasis(o.MealBasis.MealBasisCode).ToUpper().Replace("&", "AND"))).ToList();
                                    R3 = R3.Where(o => meal.ToUpper().Replace("&", "AND").Split(',').Contains(GetBoardBasis(o.MealBasis.MealBasisCode).ToUpper().Replace("&", "AND"))).ToList();
                                }

                                // Three-room product: 2, 3 and 4 options give 24 combinations,
                                // each a list in room order.
                                foreach (var combo in R1.AsEnumerable().SelectMany(RM1 => R2.AsEnumerable(), (RM1, RM2) => new { RM1, RM2 }).SelectMany(d => R3.AsEnumerable(), (d, RM3) => new { d.RM1, d.RM2, RM3 }))
                                {
                                    List<RoomOption> RO = new List<RoomOption>();

                                    RO.Add(combo.RM1);
                                    RO.Add(combo.RM2);
                                    RO.Add(combo.RM3);

                                    TotalRoomOptions.Add(RO);
                                }
                            }
                            if (_searchRequest.Request.Rooms.Count() == 4)
                            {
                                List<RoomOption> R1 = hoteldata.RoomOptions.RoomOption.Where(o => o.RoomNumbers.RoomNumber.ToList().Contains("1")).OrderBy(o => Convert.ToDecimal(o.RoomTotalPrice.Price)).ToList();
                                List<RoomOption> R2 = hoteldata.RoomOptions.RoomOption.Where(o => o.RoomNumbers.RoomNumber.ToList().Contains("2")).OrderBy(o => Convert.ToDecimal(o.RoomTotalPrice.Price)).ToList();
                                List<RoomOption> R3 = hoteldata.RoomOptions.RoomOption.Where(o => o.RoomNumbers.RoomNumber.ToList().Contains("3")).OrderBy(o => Convert.ToDecimal(o.RoomTotalPrice.Price)).ToList();
                                List<RoomOption> R4 = hoteldata.RoomOptions.RoomOption.Where(o => o.RoomNumbers.RoomNumber.ToList().Contains("4")).OrderBy(o => Convert.ToDecimal(o.RoomTotalPrice.Price)).ToList();
                                if (!string.IsNullOrEmpty(meal))
                                {
                                    R1 = R1.Where(o => meal.ToUpper().Replace("&", "AND").Split(',').Contains(GetBoardBasis(o.MealBasis.MealBasisCode).ToUpper().Replace("&", "AND"))).ToList();
                                    R2 = R2.Where(o => meal.ToUpper().Replace("&", "AND").Split(',').Contains(GetBoardBasis(o.MealBasis.MealBasisCode).ToUpper().Replace("&", "AND"))).ToList();
                                    R3 = R3.Where(o => meal.ToUpper().Replace("&", "AND").Split(',').Contains(GetBoardBasis(o.MealBasis.MealBasisCode).ToUpper().Replace("&", "AND"))).ToList();
                                    R4 = R4.Where(o => meal.ToUpper().Replace("&", "AND").Split(',').Contains(GetBoardBasis(o.MealBasis.MealBasisCode).ToUpper().Replace("&", "AND"))).ToList();
                                }

                                // Four-room product: 5 options for each room give 625 combinations
                                // before the cap below.
                                foreach (var combo in R1.AsEnumerable()
                                  .SelectMany(RM1 => R2.AsEnumerable(), (RM1, RM2) => new { RM1, RM2 })
                                  .SelectMany(d => R3.AsEnumerable(), (d, RM3) => new { d.RM1, d.RM2, RM3 })
                                  .SelectMany(d => R4.AsEnumerable(), (d, RM4) => new { d.RM1, d.RM2, d.RM3, RM4 }))
                                {
                                    List<RoomOption> RO = new List<RoomOption>();

                                    RO.Add(combo.RM1);
                                    RO.Add(combo.RM2);
                                    RO.Add(combo.RM3);
                                    RO.Add(combo.RM4);

                                    TotalRoomOptions.Add(RO);
                                }
                            }
                            #endregion
                            // Take(200) keeps the first 200 combinations in the order built above,
                            // so with 625 possible only those starting from room 1's cheaper
                            // options survive.
                            TotalRoomOptions = TotalRoomOptions.Distinct().Take(200).ToList();
                            foreach (List<RoomOption> RoomObject in TotalRoomOptions)
                            {
                                RoomsType roomtype = new RoomsType();
                                decimal fixedChargeTotal = 0;
                                // Zero-based room index written on each policy entry; the merge
                                // below groups entries per room by it.
                                int strRoomno = 0;

                                string strCanxvar = string.Empty;
                                List<CommonCancelPolicy> lstComnCnxPol = new List<CommonCancelPolicy>();
                                #region Filling Room Data for Combinations of Room Options
                                foreach (RoomOption RO in RoomObject)
                                {
                                    string strRoomPrice1 = RO.RoomTotalPrice.Price.ToString();
                                    // Each room's code is roomTypeCode|rateIdentifier|price, rooms
                                    // joined by '^'; '|' inside the rate identifier becomes '$' so
                                    // positions stay fixed. GetBookingRQ reads these three parts
                                    // back and restores '|'. Example: two rooms give
                                    // "DBL|r1|100^TWN|r2|90".
                                    roomtype.RoomTypeCode += (string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "" : "^") + RO.RoomTypeCode + "|" + RO.RateIdentifier.Replace("|", "$") + "|" + strRoomPrice1;
                                    roomtype.RoomType += (string.IsNullOrEmpty(roomtype.RoomType) ? "" : "^") + RO.RoomDescription;
                                    string meals = string.Empty;
                                    meals = GetBoardBasis(RO.MealBasis.MealBasisCode);
                                    // Board text is the mapped meal name, a '-', then the
                                    // included-meal description.
                                    meals = meals + "-" + RO.MealBasis.IncludedMeals.IncludedMeal.Description;
                                    roomtype.BoardBasis += (string.IsNullOrEmpty(roomtype.BoardBasis) ? "" : ",") + meals;
                                    // perRoomPrice starts at zero for each room, so it always
                                    // takes this option's price, which TotalPrice adds rounded to
                                    // two places.
                                    decimal perRoomPrice = 0;
                                    if (perRoomPrice == 0 || perRoomPrice > Convert.ToDecimal(strRoomPrice1))
                                        perRoomPrice = Convert.ToDecimal(strRoomPrice1);
                                    roomtype.TotalPrice = roomtype.TotalPrice + Math.Round(perRoomPrice, 2);

                                    RoomType = roomtype.RoomType.Split('^').ToList();
                                    BoardBasis = roomtype.BoardBasis.Split(',').ToList();
                                    roomtype.RoomAmenities = roomAmenity;
                                    roomtype.OtherFacilities = otherFacilities;

                                    CancelPenaltiesType strCanxStpbl = new CancelPenaltiesType();

                                    if (RO.CancellationPolicies != null && RO.CancellationPolicies.CancellationPolicy != null)
                                    {
                                        #region Cancellation Policy
                                        List<CancelPenaltyType> cancelPenaltyLst = new List<CancelPenaltyType>();
                                        int count = 0;
                                        foreach (CancellationPolicy policy in RO.CancellationPolicies.CancellationPolicy)
                                        {
                                            CommonCancelPolicy chkCommonObj = new CommonCancelPolicy();
                                            CancelPenaltyType cnxStpbl = new CancelPenaltyType();
                                            cnxStpbl.AmountPercent = new AmountPercentType();
                                            cnxStpbl.AmountPercent.BasisType = AmountPercentTypeBasisType.Cancellation;
                                            // A percentage charge is stored as a full-stay
                                            // percent, and its money amount for the merged
                                            // schedule is the converted room price times the
                                            // percent. Example: price 200, factor 1 and 25 percent
                                            // give 50.
                                            if (policy.FullStay != null && policy.FullStay == "true" && policy.CancellationCharge.Amount == null || policy.CancellationCharge.Percentage != null)
                                            {
                                                cnxStpbl.AmountPercent.BasisType = AmountPercentTypeBasisType.FullStayCost;
                                                cnxStpbl.AmountPercent.Percent = Math.Round(Convert.ToDecimal(policy.CancellationCharge.Percentage.Replace(",", ".")), 2);
                                                chkCommonObj.Amount = Math.Round(perRoomPrice * ConversionRate, 2) * Math.Round(Convert.ToDecimal(policy.CancellationCharge.Percentage.Replace(",", ".")), 2) / Math.Round(Convert.ToDecimal(100));
                                            }
                                            else if (policy.CancellationCharge.Amount != null)
                                            {
                                                cnxStpbl.AmountPercent.BasisType = AmountPercentTypeBasisType.Cancellation;
                                                // fixedChargeTotal keeps adding fixed amounts across this
                                                // combination's policies and rooms. The penalty
                                                // shows the running sum, while chkCommonObj holds
                                                // just this policy's amount.
                                                fixedChargeTotal += Math.Round(Convert.ToDecimal(policy.CancellationCharge.Amount.Replace(",", ".")), 2);
                                                cnxStpbl.AmountPercent.Amount = fixedChargeTotal;
                                                chkCommonObj.Amount = Math.Round(Convert.ToDecimal(policy.CancellationCharge.Amount.Replace(",", ".")) * ConversionRate, 2);
                                            }
                                            // Each window is moved earlier by the agent's
                                            // prepayment deadline: it ends that many days before
                                            // check-in and starts that many days before
                                            // appliesFrom, but never before today. Example:
                                            // deadline 2, check-in on the 20th and appliesFrom on
                                            // the 15th give the 13th to the 18th.
                                            chkCommonObj.End = _searchRequest.Request.StayDateRange.Start.AddDays(-_searchRequest.Agent.PrePaymentDeadline);//expriy date
                                            chkCommonObj.Start = Convert.ToDateTime(policy.AppliesFrom).AddDays(-_searchRequest.Agent.PrePaymentDeadline).Date >= DateTime.Now.Date ? Convert.ToDateTime(policy.AppliesFrom).AddDays(-_searchRequest.Agent.PrePaymentDeadline) : DateTime.Now.Date;
                                            chkCommonObj.Room = strRoomno.ToString();
                                            lstComnCnxPol.Add(chkCommonObj);
                                            // Only the first policy of each room goes into this
                                            // text, which is cleared and rebuilt from the merged
                                            // periods further down.
                                            if (count == 0)
                                            {
                                                strCanxvar = strCanxvar + "Room" + strRoomno + " " + chkCommonObj.Start.ToString("dd/MM/yyyy") + " Amount " + chkCommonObj.Amount.ToString() + " ";
                                                count++;
                                            }
                                            // CancelPolicy appends this policy's penalties to
                                            // cancelPenaltyLst, using check-in or the later
                                            // appliesFrom as the second date, and the room's array
                                            // is refreshed after each policy.
                                            CancelPolicy.getCancelPolicyDeadLine(ref cnxStpbl, _searchRequest.Agent, Convert.ToDateTime(policy.AppliesFrom), _searchRequest.Request.StayDateRange.Start < Convert.ToDateTime(policy.AppliesFrom) ? Convert.ToDateTime(policy.AppliesFrom) : _searchRequest.Request.StayDateRange.Start, traceid, "Lanvano", ref cancelPenaltyLst);
                                            strCanxStpbl.CancelPenalties = cancelPenaltyLst.ToArray();
                                        }
                                        #endregion Cancellation Policy
                                    }
                                    else
                                    {
                                        // Without supplier policies the room counts as charged its
                                        // full converted price from now until check-in, and a
                                        // default penalty based on check-out is set.
                                        CommonCancelPolicy chkCommonObj = new CommonCancelPolicy();
                                        chkCommonObj.Amount = Math.Round(Convert.ToDecimal(RO.RoomTotalPrice.Price.ToString()) * ConversionRate, 2);
                                        chkCommonObj.End = _searchRequest.Request.StayDateRange.Start;
                                        chkCommonObj.Start = DateTime.Now;
                                        chkCommonObj.Room = strRoomno.ToString();
                                        lstComnCnxPol.Add(chkCommonObj);
                                        CancelPolicy.getDefaultCancelPolicy(ref strCanxStpbl, _searchRequest.Request.StayDateRange.End);
                                    }
                                    roomtype.CancelPolicies = strCanxStpbl;
                                    // Per-room policy text; it is overwritten below once the
                                    // merged schedule is known.
                                    roomtype.CnxPolicy = CancelPolicy.getCnxPolicy(roomtype.CancelPolicies.CancelPenalties);
                                    strRoomno++;
                                }
                                if (_searchRequest.Request.Rooms.Count() >= 1)
                                {
                                    RoomType = roomtype.RoomType.Split('^').ToList();
                                    BoardBasis = roomtype.BoardBasis.Split(',').ToList();
                                    // FilterMealType is set only when every room's board text
                                    // contains the first room's text, meaning all rooms share one
                                    // board; it holds the mapped code of that upper-cased text.
                                    if (BoardBasis.All(x => x.Contains(roomtype.BoardBasis.Split(',')[0])))
                                        roomtype.FilterMealType = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(roomtype.BoardBasis.Split(',')[0].ToUpper());
                                    // Room and board lists are collapsed into display text by
                                    // HotelRoomsInfo.
                                    roomtype.RoomType = HotelBookingEngine.HotelRoomsInfo.GetHotelRoomInfo(RoomType);
                                    roomtype.BoardBasis = HotelBookingEngine.HotelRoomsInfo.GetHotelRoomInfo(BoardBasis);
                                }

                                roomtype.RoomAmenities = roomAmenity;
                                roomtype.OtherFacilities = otherFacilities;

                                // Entries whose window has already started and carry a charge mean
                                // cancelling today costs money; any such entry makes the offer Non
                                // Refundable below.
                                List<CommonCancelPolicy> chargedNowList = lstComnCnxPol.Where(o => o.Start.Date <= DateTime.Now.Date && o.Amount != 0).ToList();
                                // Windows are sorted by start and reduced to distinct start_end
                                // keys; each key is then checked for which rooms' entries cover
                                // it.
                                lstComnCnxPol = lstComnCnxPol.OrderBy(o => o.Start).ToList();
                                List<string> DateList = new List<string>();
                                for (int i = 0; i < lstComnCnxPol.Count(); i++)
                                {
                                    DateList.Add(lstComnCnxPol[i].Start.Date + "_" + lstComnCnxPol[i].End.Date);
                                }
                                DateList = DateList.Distinct().ToList();
                                List<CancelPenaltyType> CancelList = new List<CancelPenaltyType>();
                                List<CommonCancelPolicy> LSTcCnx = new List<CommonCancelPolicy>();
                                for (int i = 0; i < (DateList.Count()); i++)
                                {
                                    // This collects, for each room, its last-starting policy whose
                                    // window covers this window (the tier then in force). Their
                                    // amounts add up to the charge for the period.
                                    List<CommonCancelPolicy> tmpCnxPeri = lstComnCnxPol.Where(o => o.Start.Date <= Convert.ToDateTime(DateList[i].Split('_')[0]).Date && o.End.Date >= Convert.ToDateTime(DateList[i].Split('_')[1]).Date).GroupBy(o => o.Room).Select(g => g.Last()).ToList();
                                    // When some rooms are already chargeable and not all rooms
                                    // cover this window, the period ends the day before the next
                                    // window's start, or on the last window at its own end.
                                    if (chargedNowList.Count > 0 && _searchRequest.Request.Rooms.Count() != tmpCnxPeri.Count())
                                    {
                                        CancelPenaltyType strCanxStpbl = new CancelPenaltyType();
                                        AmountPercentType percentTypeNonRefund = new AmountPercentType();
                                        percentTypeNonRefund.Amount = tmpCnxPeri.Sum(o => o.Amount);
                                        percentTypeNonRefund.BasisType = AmountPercentTypeBasisType.Cancellation;
                                        strCanxStpbl.AmountPercent = percentTypeNonRefund;
                                        strCanxStpbl.Start = Convert.ToDateTime(DateList[i].Split('_')[0]).Date;
                                        strCanxStpbl.End = i + 1 < DateList.Count() ? Convert.ToDateTime(DateList[i + 1].Split('_')[0]).Date.AddDays(-1) : Convert.ToDateTime(DateList[i].Split('_')[1]).Date;

                                        CancelList.Add(strCanxStpbl);
                                    }
                                    else if (_searchRequest.Request.Rooms.Count() == tmpCnxPeri.Count())
                                    {
                                        // When every room has an entry covering the window, the
                                        // period spans exactly that window and charges the sum for
                                        // all rooms. Example: rooms charging 50 and 70 give 120.
                                        CancelPenaltyType strCanxStpbl = new CancelPenaltyType();
                                        AmountPercentType percentTypeNonRefund = new AmountPercentType();
                                        percentTypeNonRefund.Amount = tmpCnxPeri.Sum(o => o.Amount);
                                        percentTypeNonRefund.BasisType = AmountPercentTypeBasisType.Cancellation;
                                        strCanxStpbl.AmountPercent = percentTypeNonRefund;
                                        strCanxStpbl.Start = Convert.ToDateTime(DateList[i].Split('_')[0]).Date;
                                        strCanxStpbl.End = Convert.ToDateTime(DateList[i].Split('_')[1]).Date;

                                        CancelList.Add(strCanxStpbl);
                                    }
                                }
                                // A single window that starts in the future gets a zero-charge
                                // period from today to the day before it. The penalties are stored without
                                // zero-amount entries, so this period is only seen in strCanxvar.
                                if (DateList.Count() == 1 && CancelList.Count() == 1 && CancelList[0].Start.Date > DateTime.Now.Date)
                                {
                                    CancelPenaltyType strCanxStpbl = new CancelPenaltyType();
                                    AmountPercentType percentTypeNonRefund = new AmountPercentType();
                                    percentTypeNonRefund.Amount = 0;
                                    percentTypeNonRefund.BasisType = AmountPercentTypeBasisType.Cancellation;
                                    strCanxStpbl.AmountPercent = percentTypeNonRefund;
                                    strCanxStpbl.Start = DateTime.Now.Date;
                                    strCanxStpbl.End = CancelList[0].Start.Date.AddDays(-1);
                                    CancelList.Add(strCanxStpbl);
                                }
                                // Periods are sorted by start and written into strCanxvar as
                                // "start - end - amount" entries in dd/MM/yyyy form.
                                CancelList = CancelList.OrderBy(o => o.Start).ToList();
                                strCanxvar = string.Empty;
                                for (int i = 0; i < CancelList.Count(); i++)
                                {
                                    strCanxvar += " " + CancelList[i].Start.Date.ToString("dd/MM/yyyy") + " - " + CancelList[i].End.Date.ToString("dd/MM/yyyy") + " - " + CancelList[i].AmountPercent.Amount + " ";
                                }
                                DateTime freeCanxDate = new DateTime();

                                // Non Refundable when anything is chargeable today; otherwise free
                                // cancellation is shown until the earliest shifted window start.
                                if (chargedNowList.Count() > 0)
                                {
                                    roomtype.CnxPolicy = "Non Refundable"; freeCanxDate = DateTime.Now.Date;
                                }
                                else
                                {
                                    List<DateTime> startDates = lstComnCnxPol.Select(o => o.Start).Distinct().ToList();
                                    // The free-cancellation date sent in the encoded info is the
                                    // earliest window start plus the prepayment deadline, undoing
                                    // the shift applied to each window's start.
                                    freeCanxDate = startDates[0]; freeCanxDate = freeCanxDate.AddDays(_searchRequest.Agent.PrePaymentDeadline).Date;
                                    roomtype.CnxPolicy = "Free CXL until " + startDates[0].ToString("dd/MM/yyyy");
                                }
                                // The total is encoded in supplier currency, before conversion,
                                // together with the hotel's currencyCode and the free-cancellation
                                // date. Order matters: TotalPrice is converted only on the next
                                // lines.
                                string hoteldatainfo = "|" + EncryptInfo(Convert.ToString(roomtype.TotalPrice), node.SelectSingleNode("currencyCode").InnerText, freeCanxDate);
                                // The final code is the room parts, then hotel code, source id and
                                // encoded info, each after '|'. Example:
                                // "DBL|r1|100^TWN|r2|90|P9|" followed by the source id and info.
                                roomtype.RoomTypeCode += "|" + GTAHotelRoom.HotelCode + "|" + GTAHotelRoom.SourceId + hoteldatainfo;
                                roomtype.TotalPrice = Math.Round(roomtype.TotalPrice * ConversionRate, 2);
                                CancelPenaltiesType cnxpolicy = new CancelPenaltiesType();
                                if (CancelList != null && CancelList.Count > 0)
                                {
                                    CancelList = CancelList.Where(o => o.AmountPercent.Amount != 0).ToList();
                                    cnxpolicy.CancelPenalties = CancelList.ToArray();
                                }
                                else
                                    CancelPolicy.getDefaultCancelPolicy(ref cnxpolicy, _searchRequest.Request.StayDateRange.End);
                                // The per-room policy object keeps its place and only its
                                // penalties are replaced when it has any; otherwise the merged
                                // object is used whole.
                                if (roomtype.CancelPolicies != null && roomtype.CancelPolicies.CancelPenalties.Length > 0)
                                    roomtype.CancelPolicies.CancelPenalties = cnxpolicy.CancelPenalties;
                                else
                                    roomtype.CancelPolicies = cnxpolicy;
                                lstRoom.Add(roomtype);
                                #endregion
                            }

                            // Offers with equal TotalPrice collapse to the first with that price,
                            // leaving one offer per distinct price. Example: totals 200, 210 and
                            // 200 leave two offers.
                            lstRoom = lstRoom.Select(p => lstRoom.FirstOrDefault(f => p.TotalPrice == f.TotalPrice)).ToList().Distinct().ToList();
                            GTAHotelRoom.RoomTypes = lstRoom.ToArray();
                            result = Core.Common.Serialize<HotelRoomRS>(GTAHotelRoom);
                        }
                    }
                    #endregion
                }
                else
                {
                    // No hotels element: the input text is returned unchanged.
                    result = pPriceRS;
                }
            }
            catch (Exception ex)
            {
                result = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, Core.EventType.PriceRQRS.ToString(), ex.Message, ex.ToString(), "Lanvano", false, "", "", 0, 0);
            }
            return result;
        }

        /// <summary>
        /// Appends one room option read straight from XML to roomtype, in the '^'-joined code
        /// layout GetRoomRS uses but with GETINFO as a fourth part. The room description is added
        /// only if not already present, every included meal is appended to the board text after a
        /// '-', and the option's price is added to TotalPrice.
        /// </summary>
        private void GetRoomType(ref RoomsType roomtype, XmlNode roomData, int RoomNo, string currency)
        {
            string price = roomData.SelectSingleNode("roomTotalPrice/price").InnerText;
            //Code and description
            roomtype.RoomTypeCode += (string.IsNullOrEmpty(roomtype.RoomTypeCode) ? "" : "^") + roomData.Attributes["roomTypeCode"].InnerText + "|" + roomData.SelectSingleNode("rateIdentifier").InnerText.Replace("|", "$") + "|" + price + "|GETINFO";
            if (string.IsNullOrEmpty(roomtype.RoomType) || (!string.IsNullOrEmpty(roomtype.RoomType) && !roomtype.RoomType.Contains(roomData.SelectSingleNode("roomDescription").InnerText)))
            {
                roomtype.RoomType += (string.IsNullOrEmpty(roomtype.RoomType) ? "" : "^") + roomData.SelectSingleNode("roomDescription").InnerText;
            }

            string meals = string.Empty;
            meals = GetBoardBasis(roomData.SelectSingleNode("mealBasis/@mealBasisCode").Value);
            XmlNodeList nn = roomData.SelectNodes("mealBasis/includedMeals/includedMeal");
            foreach (XmlNode node in nn)
            {
                meals = meals + "-" + node.SelectSingleNode("description").InnerText;
            }
            roomtype.BoardBasis += (string.IsNullOrEmpty(roomtype.BoardBasis) ? "" : ",") + meals;

            decimal perRoomPrice = 0;

            if (perRoomPrice == 0 || perRoomPrice > Convert.ToDecimal(price))
                perRoomPrice = Convert.ToDecimal(price);
            roomtype.TotalPrice = roomtype.TotalPrice + Math.Round(perRoomPrice, 2);
        }

        /// <summary>
        /// Maps supplier meal codes to display names; any code not listed, null included, falls to
        /// Room only. GetRoomRS compares meal filters against these names.
        /// </summary>
        private string GetBoardBasis(string id)
        {
            switch (id)
            {
                case "AI": return "all inclusive";
                case "FB": return "Full board";
                case "HB": return "Half board";
                case "RB": return "Bed and breakfast";
                case "RD": return "See room description";
                case "RG": return "Room and gala dinner";
                case "RO": return "Room only";
                default: return "Room only";
            }
        }

        /// <summary>
        /// Sends a booking only when the IsBookingLive setting is "1"; otherwise the request is
        /// still built and saved and the interaction is audited as failed, returning an empty
        /// string. On a live success it returns the serialized HotelBookRS from GetBookingRS and
        /// records the booking detail with its status. Whenever credentials load, the raw reply is
        /// saved under the booking traceid, empty if nothing was sent.
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {
            string response = string.Empty;
            bool status = false;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                #region Start
                string bookRQ = string.Empty;
                string bookRS = string.Empty;

                traceid = BookRequest.TraceId;
                #region Generating Booking Request

                try
                {
                    bookRQ = GetBookingRQ(BookRequest);
                    Audit.SaveXml("Lanvano/Booking/RQ_" + traceid, MaskCredentials(bookRQ));
                }
                catch (Exception ex)
                {
                    Audit.HotelBookingLog(traceid, Core.EventType.HotelBook.ToString(), "Lanvano:- error while generating book request: Exception- " + ex.Message, "", "", false);
                }
                #endregion
                if (ConfigurationManager.AppSettings["IsBookingLive"] == "1" && GetSupplierRS(bookRQ, "hotelBooking", ref bookRS))
                {
                    #region Parsing & Deserializing Booking Response
                    try
                    {
                        response = GetBookingRS(bookRS, BookRequest, ref status);
                        Audit.Add(traceid, Core.EventType.HotelBook.ToString(), "successfull supplier interation", string.Empty, "Lanvano", true, MaskCredentials(bookRQ), bookRS, 0, 0);
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "Lanvano", BookRequest.Agent.UserName, status.ToString(), MaskCredentials(bookRQ), bookRS, Core.Common.Serialize(BookRequest), response, "Lanvano");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, Core.EventType.HotelBook.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "Lanvano", false, MaskCredentials(bookRQ), "", 0, 0);
                        Audit.HotelBookingLog(traceid, Core.EventType.HotelBook.ToString(), "exception while parsing booking response: Exception- " + ex.Message, ex.ToString() + " | Request:-" + MaskCredentials(bookRQ), "Lanvano", false);
                    }
                    #endregion
                }
                else
                {
                    Audit.Add(traceid, Core.EventType.HotelBook.ToString(), "exception while supplier booking interation", string.Empty, "Lanvano", false, MaskCredentials(bookRQ), bookRS, 0, 0);
                    Audit.HotelBookingLog(traceid, Core.EventType.HotelBook.ToString(), "exception while supplier booking interation", "Request:-" + MaskCredentials(bookRQ) + " Response:-" + bookRS, "Lanvano", false);
                }
                Audit.SaveXml("Lanvano/Booking/RS_" + traceid, bookRS);

                #endregion
            }
            else
                Audit.HotelBookingLog(traceid, EventType.HotelBook.ToString(), "Credentials Not Found", string.Empty, "Lanvano", false);
            return response;
        }

        /// <summary>
        /// Builds the hotelBookingRequest from the chosen RoomTypeCode: segments split on '^' are
        /// read positionally as roomTypeCode, rate identifier and price. The number of rooms
        /// written follows BookRequest.Rooms, so RoomTypeCode needs at least that many segments.
        /// Every adult is named, children also carry an age, and the first adult of room 1 is the
        /// lead passenger.
        /// </summary>
        private string GetBookingRQ(HotelBookRQ BookRequest)
        {
            StringBuilder sb = new StringBuilder();

            #region Generating Book Request
            sb.Append("<soap:Envelope xmlns:soap='http://www.w3.org/2003/05/soap-envelope'>");
            sb.Append("<soap:Header/>");
            sb.Append("<soap:Body>");

            sb.Append("<hotelBookingRequest versionNumber='7.0'>");
            sb.Append("<requestAuditInfo>");
            sb.Append("<agentCode>" + clientCode + "</agentCode>");
            sb.Append("<requestPassword>" + _password + "</requestPassword>");
            // requestID is FileBookingId with everything except digits and dots removed. Example:
            // "AB-1234" gives "1234".
            sb.Append("<requestID>" + System.Text.RegularExpressions.Regex.Replace(BookRequest.FileBookingId, "[^0-9.]", "").Split(',')[0] + "</requestID>");
            sb.Append("<requestDateTime>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</requestDateTime>");
            sb.Append("</requestAuditInfo>");

            sb.Append("<booking currencyCode='" + ((BookRequest.GeneralInfo.RequestedCurrency == "GBP" || BookRequest.GeneralInfo.RequestedCurrency == "USD" || BookRequest.GeneralInfo.RequestedCurrency == "EUR") ? BookRequest.GeneralInfo.RequestedCurrency : "GBP") + "' paxNationality='" + SecurityElement.Escape((BookRequest.GeneralInfo.ClientNationality.ToUpper() == "UK" ? "GB" : BookRequest.GeneralInfo.ClientNationality)) + "' >");
            sb.Append("<items>");

            // The item number is the first room's roomTypeCode, the first part of the first
            // segment.
            sb.Append("<item itemNumber='" + SecurityElement.Escape(BookRequest.Accommodation.RoomTypeCode.Split('^')[0].Split('|')[0]) + "'>");
            sb.Append("<immediateConfirmationRequired>0</immediateConfirmationRequired>");
            // productCode is the third-from-last '|' part of the last '^' segment, where GetRoomRS
            // puts the hotel code.
            sb.Append("<productCode>" + SecurityElement.Escape(BookRequest.Accommodation.RoomTypeCode.Split('^').Last().Split('|')[BookRequest.Accommodation.RoomTypeCode.Split('^').Last().Split('|').Length - 3]) + "</productCode>");

            sb.Append("<leadPaxName>");
            sb.Append("<firstName>" + SecurityElement.Escape(BookRequest.Rooms[0].Adults[0].FirstName) + "</firstName>");
            sb.Append("<lastName>" + SecurityElement.Escape(BookRequest.Rooms[0].Adults[0].LastName) + "</lastName>");
            sb.Append("</leadPaxName>");

            sb.Append("<hotel>");
            sb.Append("<stayPeriod>");
            sb.Append("<checkinDate>" + BookRequest.StayDateRange.Start.ToString("yyyy-MM-dd") + "</checkinDate>");
            // Nights are counted as whole days between the dates, as in the search request.
            sb.Append("<numberOfNights>" + (BookRequest.StayDateRange.End - BookRequest.StayDateRange.Start).Days + "</numberOfNights>");
            sb.Append("</stayPeriod>");
            sb.Append("<rooms>");
            for (int x = 0; x <= BookRequest.Rooms.Length - 1; x++)
            {
                sb.Append("<room roomTypeCode='" + SecurityElement.Escape(BookRequest.Accommodation.RoomTypeCode.Split('^')[x].Split('|')[0]) + "' roomNo='" + (x + 1) + "'>");
                // '$' is turned back into '|', undoing the substitution GetRoomRS made so the rate
                // identifier could sit inside the '|'-separated code.
                sb.Append("<rateIdentifier>" + SecurityElement.Escape(BookRequest.Accommodation.RoomTypeCode.Split('^')[x].Split('|')[1].Replace("$", "|")) + "</rateIdentifier>");
                sb.Append("<roomTotalPrice>" + SecurityElement.Escape(BookRequest.Accommodation.RoomTypeCode.Split('^')[x].Split('|')[2]) + "</roomTotalPrice>");
                sb.Append("<guests>");
                for (int y = 0; y <= BookRequest.Rooms[x].Adults.Length - 1; y++)
                {
                    sb.Append("<guest>");
                    sb.Append("<type>ADT</type>");
                    sb.Append("<paxName>");
                    sb.Append("<firstName>" + SecurityElement.Escape(BookRequest.Rooms[x].Adults[y].FirstName) + "</firstName>");
                    sb.Append("<lastName>" + SecurityElement.Escape(BookRequest.Rooms[x].Adults[y].LastName) + "</lastName>");
                    sb.Append("</paxName>");
                    sb.Append("</guest>");
                }
                if (BookRequest.Rooms[x].Childs != null && BookRequest.Rooms[x].Childs.Length > 0)
                {
                    for (int y = 0; y <= BookRequest.Rooms[x].Childs.Length - 1; y++)
                    {
                        sb.Append("<guest>");
                        sb.Append("<type>CHD</type>");
                        sb.Append("<age>" + SecurityElement.Escape(BookRequest.Rooms[x].Childs[y].Age) + "</age>");
                        sb.Append("<paxName>");
                        sb.Append("<firstName>" + SecurityElement.Escape(BookRequest.Rooms[x].Childs[y].FirstName) + "</firstName>");
                        sb.Append("<lastName>" + SecurityElement.Escape(BookRequest.Rooms[x].Childs[y].LastName) + "</lastName>");
                        sb.Append("</paxName>");
                        sb.Append("</guest>");
                    }
                }
                sb.Append("</guests>");
                sb.Append("</room>");
            }
            sb.Append("</rooms>");
            sb.Append("</hotel>");
            sb.Append("</item>");
            sb.Append("</items>");
            sb.Append("</booking>");

            sb.Append("</hotelBookingRequest>");
            sb.Append("</soap:Body>");
            sb.Append("</soap:Envelope>");
            #endregion
            return sb.ToString();
        }


        /// <summary>
        /// Reads the booking reference from the booking element. Status becomes Success, and status
        /// is set true for the caller, only when that attribute is read; a missing booking element
        /// leaves Fail, and a read failure puts the exception message in Status. Returns the
        /// serialized HotelBookRS, or the exception message if loading or serializing throws.
        /// </summary>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {

            string result = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                // LoadXml throws on an empty string; skipping it leaves an empty document whose
                // query finds nothing, so an empty reply ends as Fail.
                if (!string.IsNullOrEmpty(BookingRS)) doc.LoadXml(BookingRS);
                HotelBookRS response = new HotelBookRS();
                XmlNode tmpBookingSearch = doc.SelectSingleNode("//hotelBookingResponse/booking");
                response.FileBookingId = BookingRQ.FileBookingId;
                response.Status = "Fail";
                if (tmpBookingSearch != null)
                {
                    try
                    {
                        response.SupplierRef = tmpBookingSearch.Attributes["bookingReference"].Value;
                        status = true;
                        response.Status = "Success";
                    }
                    catch (Exception ex)
                    {
                        response.Status = ex.Message;
                        Audit.HotelBookingLog(traceid, Core.EventType.HotelBook.ToString(), ex.Message, ex.ToString(), "Lanvano", false);
                    }
                }
                result = Core.Common.Serialize(response);

            }
            catch (Exception ex)
            {
                result = ex.Message;
                Audit.HotelBookingLog(traceid, Core.EventType.HotelBook.ToString(), ex.Message, ex.ToString(), "Lanvano", false);
            }
            return result;
        }

        /// <summary>
        /// Builds and sends a cancellationRequest for SupplierRef and returns the serialized
        /// HotelCancelRQRS holding the reference and status of the first cancelledTour. Returns
        /// empty text when credentials are missing, the supplier call fails or the reply cannot be
        /// read, and the exception message if building throws. traceid is set first so even the
        /// credentials audit carries this cancel's id.
        /// </summary>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string result = string.Empty;
            string response = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<soap:Envelope xmlns:soap='http://www.w3.org/2003/05/soap-envelope'>");
                    sb.Append("<soap:Header/>");
                    sb.Append("<soap:Body>");

                    sb.Append("<cancellationRequest versionNumber='7.0'><requestAuditInfo>");
                    sb.Append("<agentCode>" + clientCode + "</agentCode>");
                    sb.Append("<requestPassword>" + _password + "</requestPassword>");
                    sb.Append("<requestID>" + rnd.Next(10000000, 99999999) + "</requestID>");
                    sb.Append("<requestDateTime>" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "</requestDateTime>");
                    sb.Append("</requestAuditInfo>");

                    // Sent as bookingReference, the attribute name GetBookingRS reads SupplierRef
                    // from.
                    sb.Append("<bookingReference>" + SecurityElement.Escape(CancelRequest.SupplierRef) + "</bookingReference>");
                    sb.Append("</cancellationRequest>");

                    sb.Append("</soap:Body>");
                    sb.Append("</soap:Envelope>");
                    Audit.SaveXml("Lanvano/Cancel/RQ_" + traceid, MaskCredentials(sb.ToString()));
                    if (GetSupplierRS(sb.ToString(), "cancellation", ref response))
                    {
                        try
                        {
                            Audit.SaveXml("Lanvano/Cancel/RS_" + traceid, response);

                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(response);

                            HotelCancelRQRS hotelCancel = new HotelCancelRQRS();
                            XmlNode tmpNode = doc.SelectSingleNode("//cancellationResponse");
                            if (tmpNode != null)
                            {
                                // A reply without these nodes throws here, and after the audit the
                                // method returns empty text.
                                hotelCancel.CancelId = tmpNode.SelectSingleNode("cancelledTours/cancelledTour/cancellationReference").InnerText;
                                hotelCancel.CancelStatus = tmpNode.SelectSingleNode("cancelledTours/cancelledTour/status").InnerText;
                            }
                            result = Core.Common.Serialize(hotelCancel);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, Core.EventType.CancelRQRS.ToString(), ex.Message, ex.ToString(), "Lanvano", false, "", "", 0, 0);
                        }
                    }
                }
                else
                    Audit.Add(traceid, Core.EventType.CancelRQRS.ToString(), "Credentials Not Found", "", "Lanvano", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                result = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Posts the SOAP body to HotelActionURL, reads the reply into pSearchRS, and returns false
        /// if the text contains an errors element or any exception occurs. A non-success HTTP
        /// status makes GetResponse throw WebException, handled the same way. On an exception
        /// pSearchRS holds a serialized error instead, so callers that save it on failure store
        /// that error.
        /// </summary>
        private bool GetSupplierRS(string pRequest, string actionmethod, ref string pSearchRS)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(HotelActionURL));
                // SOAP 1.2 carries the action as a parameter of the application/soap+xml content
                // type rather than in a SOAPAction header.
                request.ContentType = "application/soap+xml;charset=utf-8;action=\"" + actionmethod + "\"";
                request.Method = "POST";
                // Compressed encodings are offered, but only gzip is decoded below; any other
                // Content-Encoding is read as plain text.
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, q=0,deflate,sdch");
                byte[] btRequest = Encoding.UTF8.GetBytes(pRequest);
                using (Stream stRequest = request.GetRequestStream())
                {
                    stRequest.Write(btRequest, 0, btRequest.Length);
                    stRequest.Close();
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    StreamReader reader;

                    if (response.Headers.Get("Content-Encoding") != null && response.Headers.Get("Content-Encoding").ToLower() == "gzip")
                        reader = new StreamReader(new System.IO.Compression.GZipStream(response.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress));
                    else
                        reader = new StreamReader(response.GetResponseStream());

                    pSearchRS = reader.ReadToEnd();

                    // The test is case-insensitive, and any occurrence counts as failure even when
                    // the rest of the body holds data; the caller still receives the text.
                    if (pSearchRS.ToLower().Contains("<errors>"))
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
        /// Returns whether credentials were found; every caller skips all supplier work when it is
        /// false.
        /// </summary>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            string randomkey = string.Empty;
            // Loads the "MIK" supplier credentials for the agent into clientCode and _password.
            return Credentials.getCredentials(AgentSupplierMapping, ref clientCode, ref _password, ref randomkey, traceid, "MIK", true);
        }

        private string MaskCredentials(string xml)
        {
            // Null or empty input passes through, so callers may mask a request that was never
            // built.
            if (string.IsNullOrEmpty(xml))
                return xml;
            // Masking matches only the exact element built from this instance's password. If the
            // element is written differently, the text passes through unmasked. Every audit write
            // of a request goes through here.
            return xml.Replace("<requestPassword>" + _password + "</requestPassword>", "<requestPassword>****</requestPassword>");
        }

        /// <summary>
        /// Encodes total|currency|date with EncryptDecryptData.Encode; the date is the policy's
        /// appliesFrom text when fullStay is "true", otherwise today as yyyy-MM-dd.
        /// </summary>
        private string GetInfo(string total, string currency, XmlNode Cancelpolicy)
        {
            string result = string.Empty;

            result = total + "|" + currency;

            if (Cancelpolicy != null && Cancelpolicy.SelectSingleNode("fullStay").InnerText == "true")
                result = result + "|" + Cancelpolicy.SelectSingleNode("appliesFrom").InnerText;
            else
                result = result + "|" + DateTime.Now.ToString("yyyy-MM-dd");

            return (EncryptDecryptData.Encode(result));
        }
        /// <summary>
        /// Same layout from a typed policy, but the appliesFrom date is written with DateTime's
        /// default, culture-dependent format rather than yyyy-MM-dd.
        /// </summary>
        private string GetInfo(string total, string currency, CancellationPolicy Cancelpolicy)
        {
            string result = string.Empty;

            result = total + "|" + currency;

            if (Cancelpolicy != null && Cancelpolicy.FullStay.ToString() == "true")
                result = result + "|" + Convert.ToDateTime(Cancelpolicy.AppliesFrom);
            else
                result = result + "|" + DateTime.Now.ToString("yyyy-MM-dd");

            return (EncryptDecryptData.Encode(result));
        }
        /// <summary>
        /// The form GetRoomRS uses: total in supplier currency, currency code and free-cancellation
        /// date as yyyy-MM-dd, joined by '|'. Example: total "190.50" and currency "GBP" give
        /// "190.50|GBP|" followed by the date, before encoding.
        /// </summary>
        private string EncryptInfo(string total, string currency, DateTime dateTime)
        {
            return EncryptDecryptData.Encode(total + "|" + currency + "|" + dateTime.ToString("yyyy-MM-dd"));
        }
    }
}
