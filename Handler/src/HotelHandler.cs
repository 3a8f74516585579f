/*
 * Serves an XML hotel booking API. ProcessRequest parses a raw request string, picks a handler by
 * the root element's name, and returns a serialized response or error document. It authenticates
 * the search, rate check, booking, cancel and city requests. Search, CheckRates, Book and Cancel
 * add the agent's supplier mapping, markup and currency rates to the request, then pass it to a
 * Coordinator. A MyHubServiceClient records bookings, hold bookings, supplier references and
 * cancellations, and sends e-mails. The trace id links the steps: it keys the audit entries and a
 * cached room response under Rooms/ParseRS_<traceId>_<source name>, which SaveBooking, the hold
 * path of Book, IUHoldBooking and BookingConfirmation read back, so a booking needs that entry
 * cached under the same trace id and source. Supplier references are stored as SourceId^name^ref
 * when booking and split on '^' again when cancelling.
 */
namespace Handler
{
    using System;
    using System.Linq;
    using System.Xml;
    using Handler.MyHubService;
    using HotelBookingEngine;
    using HotelCoordinator;
    using System.Web;
    using System.Threading.Tasks;
    using System.Text;
    using System.Globalization;
    using System.ServiceModel;

    /// <summary>
    /// Summary description for HotelHandler
    /// </summary>
    public class HotelHandler
    {
        /// <summary>
        /// ProcessRequest
        /// </summary>
        public string ProcessRequest(string pRequest)
        {
            // Holds the string returned to the caller. A root element that matches none of the
            // switch cases leaves it empty, so the method then returns an empty string, not an
            // error document.
            string data = string.Empty;

            // A null or empty request skips parsing and goes to the else branch. That branch logs
            // it under a fresh trace id and returns a 'Request is blank' error.
            if (!string.IsNullOrEmpty(pRequest))
            {
                XmlDocument xDoc = new XmlDocument();
                string RqName = string.Empty;
                // Fallback trace id. It is used for audit entries and error documents raised
                // before a client trace id is known, and it is given to a search request that
                // arrives without one.
                string _traceId = Guid.NewGuid().ToString();
                try
                {
                    // Escapes an ampersand only when it stands between two spaces, so text such as
                    // 'Bed & Breakfast' parses. An ampersand without spaces around it is left
                    // alone, and LoadXml then throws an XmlException. The trimmed, escaped string
                    // is what every deserializer below receives.
                    pRequest = pRequest.Trim().Replace(" & ", " &amp; ");

                    // The utf-16 declaration and the CRLF pairs are removed only from the copy
                    // given to LoadXml; pRequest keeps them. xDoc is used to find the root name,
                    // and for the Delete and HotelList requests to read values directly.
                    xDoc.LoadXml(pRequest.Replace(@"<?xml version=""1.0"" encoding=""utf-16""?>", "").Replace("\r\n", ""));
                    // The first child node picks the handler. If the text begins with any other
                    // XML declaration, that declaration is the first child and its name is 'xml'.
                    // No case then matches, and the empty result is returned.
                    RqName = xDoc.ChildNodes[0].Name;

                    switch (RqName)
                    {
                        case "HotelSearchRQ":
                            // The whole request is deserialized into its typed form. Validation
                            // runs before authentication and before SaveClient or SaveXml, so an
                            // invalid search is never stored under its trace id.
                            HotelSearchRQ searchRequest = Core.Common.Deserialize<HotelSearchRQ>(pRequest);
                            // On failure, ValidateSearchRequest writes its reason into data
                            // through the ref parameter. The else branch logs that reason and then
                            // prefixes it with 'Invalid Request.' in the error document.
                            if (ValidateSearchRequest(searchRequest, ref data))
                            {
                                // CheckAuthentication's result is assigned as the agent. It is
                                // tested for null only after the request has been saved, so
                                // requests with bad credentials are still stored.
                                searchRequest.Agent = Helper.CheckAuthentication(searchRequest.GeneralInfo.UserName, searchRequest.GeneralInfo.Password);
                                // Path.GetFileName keeps only the last path segment, so
                                // 'logs/run/abc' becomes 'abc'. The trace id is therefore a single
                                // file-name segment in the audit keys built below. An empty or
                                // missing id is replaced by the generated one.
                                searchRequest.TraceId = !string.IsNullOrEmpty(searchRequest.TraceId) ? System.IO.Path.GetFileName(searchRequest.TraceId) : _traceId;

                                // Saves the raw request against the client trace id, labelled with
                                // the echo token plus 'RQ'. The matching 'RS' entry is written
                                // once the response, or the credential error, has been built.
                                Core.Audit.SaveClient(searchRequest.TraceId, pRequest, searchRequest.EchoToken + "RQ");
                                // Stored under CommonRQ/<traceId>_HotelSearchRQ. CheckRQ reads a
                                // search request back from this same key to compare room counts.
                                Core.Audit.SaveXml("CommonRQ/" + searchRequest.TraceId + "_" + "HotelSearchRQ", pRequest, "");

                                if (searchRequest.Agent == null)
                                {
                                    // The audit entry uses the generated trace id, while the error
                                    // document carries the client trace id set just above.
                                    Core.Audit.Add(_traceId, Core.EventType.Exception.ToString(), "Invalid Credential", pRequest, "", false, "", "", 0, 0);
                                    data = Helper.SerializeError("Invalid Credential.", searchRequest.TraceId);
                                }
                                else
                                {
                                    // Search catches failures inside its own try block and returns
                                    // them as error documents, so the response is still saved as
                                    // 'RS' below.
                                    data = this.Search(searchRequest);
                                }

                                Core.Audit.SaveClient(searchRequest.TraceId, data, searchRequest.EchoToken + "RS");
                            }
                            else
                            {
                                // data still holds the validation message at this point, so it is
                                // logged before being replaced by the error document.
                                Core.Audit.Add(_traceId, Core.EventType.Exception.ToString(), "Exception while validating request", data + " | Request:-" + pRequest, "", false, "", "", 0, 0);
                                data = Helper.SerializeError("Invalid Request. " + data, searchRequest.TraceId);
                            }

                            break;
                        case "CheckRatesRQ":
                            CheckRatesRQ checkRequest = Core.Common.Deserialize<CheckRatesRQ>(pRequest);
                            // Unlike the search case there is no fallback here. A missing TraceId
                            // stays null through GetFileName and forms part of the audit keys
                            // below.
                            checkRequest.TraceId = System.IO.Path.GetFileName(checkRequest.TraceId);
                            // The rate check request is saved before authentication and currency
                            // defaulting. The stored copy is what the client sent, apart from the
                            // trimming and ampersand escaping.
                            Core.Audit.SaveXml("CommonRQ/" + checkRequest.TraceId + "_" + "CheckRatesRQ", pRequest, "");
                            Core.Audit.SaveClient(checkRequest.TraceId, pRequest, "CheckRatesRQ");

                            // An empty requested currency defaults to GBP here. A search without a
                            // currency instead takes the default for the loaded city's country.
                            checkRequest.GeneralInfo.RequestedCurrency = string.IsNullOrEmpty(checkRequest.GeneralInfo.RequestedCurrency) ? "GBP" : checkRequest.GeneralInfo.RequestedCurrency;
                            // This case has no null check on the agent. CheckRates reads Agent
                            // inside its try block, so failed credentials come back as an error
                            // document built from the exception message.
                            checkRequest.Agent = Helper.CheckAuthentication(checkRequest.GeneralInfo.UserName, checkRequest.GeneralInfo.Password);
                            data = this.CheckRates(checkRequest);
                            Core.Audit.SaveClient(checkRequest.TraceId, data, "CheckRatesRS");
                            break;
                        case "HotelBookRQ":
                            HotelBookRQ bookRequest = Core.Common.Deserialize<HotelBookRQ>(pRequest);
                            bookRequest.TraceId = System.IO.Path.GetFileName(bookRequest.TraceId);
                            Core.Audit.SaveClient(bookRequest.TraceId, pRequest, "BookingRQ");
                            // This key joins its parts with underscores after 'CommonRQ', not a
                            // folder separator. It therefore does not share the CommonRQ/ prefix
                            // used for searches and rate checks, and CheckRQ does not read it.
                            Core.Audit.SaveXml("CommonRQ_" + bookRequest.TraceId + "_" + "HotelBookRQ", pRequest, "");

                            // Defaulted before Book runs because SaveBooking compares the
                            // requested currency with the supplier currency and uses it as the
                            // sales currency.
                            bookRequest.GeneralInfo.RequestedCurrency = string.IsNullOrEmpty(bookRequest.GeneralInfo.RequestedCurrency) ? "GBP" : bookRequest.GeneralInfo.RequestedCurrency;
                            
                            bookRequest.Agent = Helper.CheckAuthentication(bookRequest.GeneralInfo.UserName, bookRequest.GeneralInfo.Password);
                            // Any e-mail the client sent in EmailId is replaced with a fixed
                            // mailbox before the booking is processed.
                            bookRequest.EmailId = "xml.bookings@globetrot.example";
                            // Book catches only FaultException. Any other exception, such as the
                            // one raised by a null Agent from failed credentials, reaches the
                            // general catch at the end of this method.
                            data = this.Book(bookRequest);
                           
                            
                            Core.Audit.SaveClient(bookRequest.TraceId, data, "BookingRS");
                            break;
                        case "HotelCancelRQRS":
                            HotelCancelRQRS cancelRequest = Core.Common.Deserialize<HotelCancelRQRS>(pRequest);
                            // This one type serves as both request and response: Cancel fills in
                            // its status and error fields and returns the same object serialized.
                            cancelRequest.TraceId = System.IO.Path.GetFileName(cancelRequest.TraceId);

                            cancelRequest.GeneralInfo.RequestedCurrency = string.IsNullOrEmpty(cancelRequest.GeneralInfo.RequestedCurrency) ? "GBP" : cancelRequest.GeneralInfo.RequestedCurrency;

                            // Authentication comes before the raw request is saved. When it fails,
                            // Cancel is skipped and an error document is returned instead.
                            cancelRequest.Agent = Helper.CheckAuthentication(cancelRequest.GeneralInfo.UserName, cancelRequest.GeneralInfo.Password);
                            Core.Audit.SaveClient(cancelRequest.TraceId, pRequest, "CancelRQ");

                            // The 'CancelRS' audit entry below records whichever of the two
                            // results was produced.
                            data = cancelRequest.Agent != null ? this.Cancel(cancelRequest) : Helper.SerializeError("Credentials Not Matched", new Guid().ToString());
                         
                            Core.Audit.SaveClient(cancelRequest.TraceId, data, "CancelRS");

                            break;
                        case "GetHotelCityRQ":
                            GetHotelCityRQ cityRequest = Core.Common.Deserialize<GetHotelCityRQ>(pRequest);
                            // The city request has no trace id handling of its own. Both the
                            // credential error and the audit entry use the generated id.
                            cityRequest.Agent = Helper.CheckAuthentication(cityRequest.GeneralInfo.UserName, cityRequest.GeneralInfo.Password);
                            if (cityRequest.Agent == null)
                            {
                                Core.Audit.Add(_traceId, Core.EventType.Exception.ToString(), "Invalid Credential", "Request:-" + pRequest, "", false, "", "", 0, 0);
                                data = Helper.SerializeError("Invalid Credential.", _traceId);
                            }
                            else
                            {
                                // The city lookup needs the agent's supplier mapping, so the
                                // mapping is loaded only once authentication has succeeded.
                                cityRequest.AgentSupplierMapping = Helper.GetAgentSupplierMapping(cityRequest.Agent.AgentId);
                                data = this.GetCityDetail(cityRequest);
                            }

                            break;
                        case "Delete":
                            // Reads Type directly from the parsed document instead of
                            // deserializing. A missing Delete/Type node makes SelectSingleNode
                            // return null, and the InnerText access throws into the general catch.
                            data = DeleteSupplierFiles(xDoc.SelectSingleNode("Delete/Type").InnerText);
                            break;
                        case "GetHotelLandmarkRQ":
                            CityDetail cityDetail = new CityDetail();
                            // The landmark, hotel list and supplier list requests are answered
                            // without any credential check.
                            data = cityDetail.GetLandmarks();
                            break;
                        case "HotelList":
                            HotelCity cityHotel = new HotelCity();
                            // InnerText of the whole document joins every text node under the
                            // root. With a single text element, the argument is just that
                            // element's value.
                            data = cityHotel.GetHotelList(xDoc.InnerText);
                            break;
                        case "GetSupplierList":
                            SupplierList supplier = new SupplierList();
                            data = supplier.GetSupplier();
                            break;
                        case "GetSupplierIdBySourceId":
                            GetSupplierIdBySourceId gs = Core.Common.Deserialize<GetSupplierIdBySourceId>(pRequest);
                            // Takes the first mapping whose upper-cased supplier code equals the
                            // HotelSource1 name for the given source id, and returns its
                            // SupplierId as text. When nothing matches, FirstOrDefault gives null
                            // and the SupplierId access throws, which the general catch turns into
                            // an error document.
                            data = Helper.GetAgentSupplierMapping(gs.AgentId).Where(x => x.SupplierCode.ToUpper() == ((HotelSource1)gs.SourceId).ToString())
                                   .FirstOrDefault().SupplierId.ToString();
                            break;
                    }
                }
                catch (XmlException ex)
                {
                    // Malformed XML from LoadXml or a deserializer is logged with the full
                    // exception and the raw request. Only the exception message goes back to the
                    // client.
                    Core.Audit.Add(_traceId, Core.EventType.Exception.ToString(), "Exception while deserilize request", ex.ToString() + " | Request:- " + pRequest, "", false, "", "", 0, 0);
                    data = Helper.SerializeError(ex.Message, _traceId);
                }
                catch (Exception ex)
                {
                    // Any other failure inside the try is handled the same way, so it reaches the
                    // caller as an error document rather than as an exception.
                    Core.Audit.Add(_traceId, Core.EventType.Exception.ToString(), "Exception while deserilize request", ex.ToString() + " | Request:- " + pRequest, "", false, "", "", 0, 0);
                    data = Helper.SerializeError(ex.Message, _traceId);
                }
            }
            else
            {
                // A separate trace id is generated here because the blank request never reaches
                // the branch that creates one.
                string _traceId = Guid.NewGuid().ToString();
                Core.Audit.Add(_traceId, Core.EventType.Exception.ToString(), "Request is blank", "", "", false, "", "", 0, 0);
                data = Helper.SerializeError("Request is blank", _traceId);
            }

            return data;
        }

        /// <summary>
        /// Search
        /// </summary>
        private string Search(HotelSearchRQ pRequest)
        {
            // Holds the coordinator's response or an error document. The audit call at the end
            // logs whichever value it ends up with.
            string data = string.Empty;
            try
            {
                // HttpContext.Current is tied to the request thread, so it is read here and
                // carried on the request object for code that runs on other threads.
                pRequest.context = HttpContext.Current;
                // Any echo token other than SEARCH, in any letter case, is logged as a price
                // request. The same rule picks the response event type at the end.
                Core.Audit.Add(pRequest.TraceId, pRequest.EchoToken.ToUpper() == "SEARCH" ? Core.EventType.SearchRequest.ToString() : Core.EventType.PriceRequest.ToString(), pRequest.EchoToken.ToUpper() == "SEARCH" ? "SearchRequest" : "PriceRequest", Core.Common.Serialize<HotelSearchRQ>(pRequest), "", true, "", "", 0, 0);
                // A city id of zero or less gets an error document here. ProcessRequest has
                // already rejected such ids in ValidateSearchRequest before calling Search.
                if (pRequest.Request.HotelCity.GTCityId <= 0)
                {
                    Core.Audit.Add(pRequest.TraceId, Core.EventType.Exception.ToString(), "Exception while validating HotelCityCode", "Request:- " + Core.Common.Serialize<HotelSearchRQ>(pRequest), "", false, "", "", 0, 0);
                    data = Helper.SerializeError("CityId is blank. Please provide cityId.", pRequest.TraceId);
                }
                else
                {
                    // City loading has its own try. A failure returns at once with its own log
                    // message and skips markup, currency and the coordinator call.
                    try
                    {

                        HotelCity city = new HotelCity();
                        // Replaces the client's HotelCity with the loaded one. The hotel id
                        // argument is 0 when there is no HotelRef or its HotelId is empty. If
                        // HotelId contains '|', it is the text before the first '|' for a PRICE
                        // token ('123|xyz' gives 123, '|xyz' gives 0), and 0 for any other token.
                        // Otherwise the whole HotelId is converted, so '456' gives 456, and
                        // non-numeric text throws into the catch below.
                        pRequest.Request.HotelCity = city.Load(pRequest.Request.HotelCity.GTCityId, pRequest.Request.HotelCity.DestinationId, pRequest.Request.HotelRef != null && !string.IsNullOrEmpty(pRequest.Request.HotelRef.HotelId) ? pRequest.Request.HotelRef.HotelId.ToString().Contains('|') ? pRequest.EchoToken.ToString().ToUpper() == "PRICE" ? Convert.ToInt32(pRequest.Request.HotelRef.HotelId.ToString().Split('|')[0] == "" ? "0" : pRequest.Request.HotelRef.HotelId.ToString().Split('|')[0]) : 0 : Convert.ToInt32(pRequest.Request.HotelRef.HotelId) : 0, "");
                    }
                    catch (Exception ex)
                    {
                        Core.Audit.Add(pRequest.TraceId, Core.EventType.Exception.ToString(), "Exception while loading city data", ex.ToString() + " | Request:-" + Core.Common.Serialize<HotelSearchRQ>(pRequest), "", false, "", "", 0, 0);
                        data = Helper.SerializeError(ex.Message, pRequest.TraceId);
                        return data;
                    }

                    // Must run after Load, because the default currency comes from the loaded
                    // city's country code. A currency the client sent is kept.
                    pRequest.GeneralInfo.RequestedCurrency = string.IsNullOrEmpty(pRequest.GeneralInfo.RequestedCurrency) ? Helper.GetCurrency(pRequest.Request.HotelCity.CountryCode) : pRequest.GeneralInfo.RequestedCurrency;
                    // Agent is not null here, because ProcessRequest calls Search only after
                    // authentication has succeeded.
                    pRequest.AgentSupplierMapping = Helper.GetAgentSupplierMapping(pRequest.Agent.AgentId);
                    // When the client names a supplier through HotelRef.SourceId, the mapping is
                    // cut down to that supplier, so later steps see only it. The token comparison
                    // here is exact: only 'Price' in that casing skips the filter, while the other
                    // token checks upper-case it first.
                    if (pRequest.Request.HotelRef != null && !string.IsNullOrEmpty(pRequest.Request.HotelRef.SourceId.ToString()) && pRequest.Request.HotelRef.SourceId != 0 && pRequest.EchoToken != "Price")
                    {
                        pRequest.AgentSupplierMapping = pRequest.AgentSupplierMapping.Where(m => m.SupplierCode == ((HotelSource1)pRequest.Request.HotelRef.SourceId).ToString()).ToList();
                    }

                    // Markup is chosen by the agent's markup level, and the conversion rates by
                    // the requested currency. Both travel on the request into the coordinator.
                    pRequest.Markup = Helper.GetMarkup(pRequest.Agent.MarkupLevel);
                    pRequest.CurrencyConversion = Helper.GetConversionRate(pRequest.GeneralInfo.RequestedCurrency);
                }

                // For searches, static hotel data for the city's country is loaded on a
                // thread-pool task. The task is not awaited: ThreadSearch starts at once, and
                // dsHotelData is assigned whenever the task finishes.
                if (pRequest.EchoToken.ToUpper() == "SEARCH")
                {
                    Task.Run(() =>
                    {
                        HotelStaticData hotelService = new HotelStaticData();
                        hotelService.CountryCode = pRequest.Request.HotelCity.CountryCode;
                        pRequest.dsHotelData = hotelService.GetHotelDetail();
                    });
                }

                // The coordinator receives the enriched request and produces the response XML that
                // this method returns.
                Coordinator coordinator = new Coordinator();
                data = coordinator.ThreadSearch(pRequest);
            }
            catch (Exception ex)
            {
                // Catches failures from the coordinator and from the enrichment steps. The
                // serialized request is logged alongside the exception for diagnosis.
                Core.Audit.Add(pRequest.TraceId, Core.EventType.Exception.ToString(), "Exception while hotel search", ex.ToString() + " | Request:-" + Core.Common.Serialize<HotelSearchRQ>(pRequest), "", false, "", "", 0, 0);
                data = Helper.SerializeError(ex.Message, pRequest.TraceId);
            }

            // Logs the final response, success or error, as a search or price response, using the
            // same rule as the request log above.
            Core.Audit.Add(pRequest.TraceId, pRequest.EchoToken.ToUpper() == "SEARCH" ? Core.EventType.SearchResponse.ToString() : Core.EventType.PriceResponse.ToString(), pRequest.EchoToken.ToUpper() == "SEARCH" ? "SearchResponse" : "PriceResponse", data, "", true, "", "", 0, 0);

            return data;
        }

        /// <summary>
        /// CheckRates
        /// </summary>
        public string CheckRates(CheckRatesRQ checkRequest)
        {
            // Derives SourceId from RoomTypeCode before the try, so a malformed code throws to
            // ProcessRequest's general catch. '{' becomes '|', the code is split on '^', and the
            // last part is split on '|'. The second-to-last piece is converted: 'A|B^C|7|X' gives
            // last part 'C|7|X', pieces C, 7, X, and SourceId 7.
            checkRequest.Accommodation.SourceId = Convert.ToInt32(checkRequest.Accommodation.RoomTypeCode.Replace("{", "|").Split('^')[checkRequest.Accommodation.RoomTypeCode.Replace("{", "|").Split('^').Length - 1].Split('|')[checkRequest.Accommodation.RoomTypeCode.Replace("{", "|").Split('^')[checkRequest.Accommodation.RoomTypeCode.Replace("{", "|").Split('^').Length - 1].Split('|').Length - 2].ToString());
            string data = string.Empty;
            try
            {
                // The request is logged after SourceId has been set, so the audit copy already
                // carries the derived supplier.
                Core.Audit.Add(checkRequest.TraceId, Core.EventType.CheckRateRequest.ToString(), "CheckRateRequest", Core.Common.Serialize<CheckRatesRQ>(checkRequest), "", true, "", "", 0, 0);
                // A null Agent, left by failed credentials, throws here and the catch returns an
                // error document built from the exception message.
                checkRequest.AgentSupplierMapping = Helper.GetAgentSupplierMapping(checkRequest.Agent.AgentId);
                checkRequest.Markup = Helper.GetMarkup(checkRequest.Agent.MarkupLevel);
                checkRequest.CurrencyConversion = Helper.GetConversionRate(checkRequest.GeneralInfo.RequestedCurrency);
                Coordinator coordinator = new Coordinator();
                // The coordinator gets the request with mapping, markup and conversion rates
                // attached and returns the rate response XML.
                data = coordinator.CheckRates(checkRequest);
            }
            catch (Exception ex)
            {
                Core.Audit.Add(checkRequest.TraceId, Core.EventType.Exception.ToString(), "exception while hotel booking", ex.ToString() + " | Request:-" + Core.Common.Serialize<CheckRatesRQ>(checkRequest), "", false, "", "", 0, 0);
                data = Helper.SerializeError(ex.Message, checkRequest.TraceId);
            }

            // Logged whether data holds the coordinator's response or an error document.
            Core.Audit.Add(checkRequest.TraceId, Core.EventType.CheckRateResponse.ToString(), "CheckRateResponse", data, "", true, "", "", 0, 0);

            return data;
        }

        /// <summary>
        /// Book
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {
            
            // Derives SourceId before the try: '{' becomes '|', the code is split on '|', and the
            // second-to-last piece is converted. For example, 'R1|12|tok' gives 12. A code with
            // fewer than two pieces, or a non-numeric piece, throws to ProcessRequest's general
            // catch.
            BookRequest.Accommodation.SourceId = Convert.ToInt32(BookRequest.Accommodation.RoomTypeCode.Replace("{","|").Split('|')[BookRequest.Accommodation.RoomTypeCode.Replace("{", "|").Split('|').Length - 2].ToString());
            // Ends up as the booking response XML or an error document. The audit call at the end
            // logs it either way.
            string data = string.Empty;
            try
            {
                // Agents without booking rights get an error document at once. No cached data is
                // read and the hub service is not called.
                if (BookRequest.Agent.IsAllowBooking)
                {
                    // Mapping and markup must be set before SaveBooking, which reads both to find
                    // the supplier id and the markup percentage.
                    BookRequest.AgentSupplierMapping = Helper.GetAgentSupplierMapping(BookRequest.Agent.AgentId);
                    BookRequest.Markup = Helper.GetMarkup(BookRequest.Agent.MarkupLevel);
                    BookRequest.Accommodation.SourceId = BookRequest.Accommodation.SourceId;
                    Core.Audit.Add(BookRequest.TraceId, Core.EventType.BookRequest.ToString(), "BookRequest", "Request:-" + Core.Common.Serialize<HotelBookRQ>(BookRequest), "", true, "", "", 0, 0);
                    // SaveBooking looks up the conversion factor from the supplier currency in
                    // this list.
                    BookRequest.CurrencyConversion = Helper.GetConversionRate(BookRequest.GeneralInfo.RequestedCurrency);
                    string BookingId;
                    // A normal booking is recorded in the hub database by SaveBooking, which
                    // returns a file booking id or one of the markers ERROR and NOTALLOWED. A hold
                    // booking skips that step. It keeps the client's FileBookingId if the cached
                    // room response exists for this trace id and source, and otherwise becomes
                    // ERROR.
                    if (!BookRequest.Accommodation.IsHoldBooking)
                        BookingId = SaveBooking(BookRequest);
                    else
                        BookingId = !string.IsNullOrEmpty(Core.Audit.FetchHotelXml("Rooms/ParseRS_" + BookRequest.TraceId + "_" + ((HotelSource)BookRequest.Accommodation.SourceId).ToString(), "")) ? BookRequest.FileBookingId : "ERROR";

                    // NOTALLOWED comes only from SaveBooking, when the booking falls inside its
                    // cancellation charge period and neither the agent's rights nor the credit
                    // check allow it.
                    if (BookingId != "NOTALLOWED")
                    {
                        // Proceeds only with a non-empty id of more than one character that does
                        // not contain 'error' in any case, and only if the request's FileBookingId
                        // contains no letters. After a successful SaveBooking, that field already
                        // holds the id returned by the hub.
                        if (!string.IsNullOrEmpty(BookingId) && !BookingId.ToLower().Contains("error") && BookingId.Length > 1 && !(System.Text.RegularExpressions.Regex.Matches(BookRequest.FileBookingId, "[a-zA-Z]").Count > 0))
                        {
                            // Makes sure the coordinator and the booking log both see the id the
                            // hub assigned.
                            BookRequest.FileBookingId = BookingId;

                            Coordinator coordinator = new Coordinator();
                            // A fixed demo user name and password get a canned success response
                            // with a test supplier reference, and no supplier call is made. The
                            // hub and e-mail steps below still run with it.
                            if (BookRequest.GeneralInfo.UserName == "Demo" && BookRequest.GeneralInfo.Password == "008")
                            {
                                data = "<HotelBookRS>   <FileBookingId>" + BookingId + "</FileBookingId>   <Status>Success</Status>   <ImportantInfo />   <SupplierRef>Test-148-1946844</SupplierRef> </HotelBookRS>";
                            }
                            else {
                                data = coordinator.Book(BookRequest);
                            }

                            // A response that does not mention HotelBookRS is treated as a
                            // failure. A Fail response carrying the file booking id and requested
                            // currency is built and serialized in its place.
                            HotelBookRS BookResponse = new HotelBookRS();
                            if (!data.Contains("HotelBookRS"))
                            {
                                BookResponse.Currency = BookRequest.GeneralInfo.RequestedCurrency;
                                BookResponse.FileBookingId = BookingId;
                                BookResponse.Status = "Fail";
                                data = Core.Common.Serialize<HotelBookRS>(BookResponse);
                            }
                            else
                                BookResponse = Core.Common.Deserialize<HotelBookRS>(data);

                            // Writes a plain-text booking log entry holding both ids and the full
                            // serialized request and response.
                            Core.Audit.BookingLog(DateTime.Now + Environment.NewLine + "FileBookingId=" + BookRequest.FileBookingId + Environment.NewLine + "BookingId=" + BookRequest.BookingId + Environment.NewLine + "BookingRQ=" + Core.Common.Serialize<HotelBookRQ>(BookRequest) + Environment.NewLine + "BookingRS=" + Core.Common.Serialize<HotelBookRS>(BookResponse) + Environment.NewLine);

                            // The confirmation e-mail goes out for normal bookings only. Its true
                            // or false result is not used here.
                            if (!BookRequest.Accommodation.IsHoldBooking)
                                BookingConfirmation(BookRequest, BookResponse);

                            // One hub client is used for the supplier reference update, the hold
                            // booking step or the cancellation below, and is closed afterwards.
                            MyHubServiceClient zallanex = new MyHubServiceClient();
                            // A supplier reference means the supplier accepted the booking. Its
                            // absence leads to the hub booking being cancelled in the else branch.
                            if (!string.IsNullOrEmpty(BookResponse.SupplierRef))
                            {
                                // Stores the reference as SourceId^SourceName^SupplierRef against
                                // the part of BookingId before the first comma. For example,
                                // source 8 and reference ABC gives '8^<name>^ABC'. Cancel later
                                // splits this on '^' and takes the first and third parts.
                                if (!BookRequest.Accommodation.IsHoldBooking)
                                    zallanex.UpdateSupplierReference("<service-user>", "<service-password>", BookingId.Split(',')[0], BookRequest.BookingId, BookRequest.Accommodation.SourceId + "^" + ((HotelSource)BookRequest.Accommodation.SourceId).ToString() + "^" + BookResponse.SupplierRef, false);
                                else
                                {
                                    // A hold booking is recorded through IUHoldBooking, which may
                                    // replace the response's FileBookingId and Status. That is why
                                    // data is serialized again from BookResponse.
                                    IUHoldBooking(BookRequest, ref BookResponse);
                                    data = Core.Common.Serialize<HotelBookRS>(BookResponse);
                                }
                            }
                            else
                            {
                                // With no supplier reference, the file booking that SaveBooking
                                // created in the hub is cancelled, so no unconfirmed booking is
                                // left there.
                                zallanex.CancelBooking("<service-user>", "<service-password>", BookRequest.FileBookingId);
                            }
                            zallanex.Close();
                        }
                        else
                            data = Helper.SerializeError("Unable to Get FileBookingId From DB", BookRequest.TraceId);
                    }
                    else
                        data = Helper.SerializeError("Sorry! This booking cannot be processed as it is under cancellation and your account do not have sufficient rights.", BookRequest.TraceId);
                }
                else
                    data = Helper.SerializeError("Sorry! This booking cannot be processed because your account do not have sufficient rights.", BookRequest.TraceId);
            }
            catch (FaultException ex)
            {
                // Only WCF faults from the hub client are caught here. Other exceptions leave Book
                // before the response audit below.
                Core.Audit.Add(BookRequest.TraceId, Core.EventType.Exception.ToString(), "exception while hotel booking", ex.ToString() + " | Request:-" + Core.Common.Serialize<HotelBookRQ>(BookRequest), "", false, "", "", 0, 0);
                data = Helper.SerializeError(ex.Message, BookRequest.TraceId);
            }

            // Logged for each path that reaches the end of the method, including the rights and id
            // error documents.
            Core.Audit.Add(BookRequest.TraceId, Core.EventType.BookResponse.ToString(), "BookResponse", "Response:-" + data, "", true, "", "", 0, 0);

            return data;
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public string Cancel(HotelCancelRQRS CancelRequest)
        {
            // data drives the decisions and the audit entries, but the method returns the
            // serialized CancelRequest instead. Client-visible results go through CancelStatus and
            // ErrorMsg.
            string data = "Fail";
            string supRef = string.Empty;
            try
            {
                // CancelStatus starts as Fail. Only a supplier cancellation followed by a
                // successful hub update sets it to Success.
                CancelRequest.CancelStatus = "Fail";
                // Keeps the client trace id and generates one only when it is missing, so audit
                // entries always have a key.
                CancelRequest.TraceId = !string.IsNullOrEmpty(CancelRequest.TraceId) ? CancelRequest.TraceId : Guid.NewGuid().ToString();
                Core.Audit.Add(CancelRequest.TraceId, Core.EventType.CancelRequest.ToString(), "CancelRequest", Core.Common.Serialize<HotelCancelRQRS>(CancelRequest), "", true, "", "", 0, 0);
                // Agent is not null here, because ProcessRequest calls Cancel only after
                // authentication has succeeded.
                CancelRequest.AgentSupplierMapping = Helper.GetAgentSupplierMapping(CancelRequest.Agent.AgentId);
                MyHubServiceClient zallanex = new MyHubServiceClient();


                // IsHoldBooking is a string, and only the text 'true' in any letter case selects
                // the hold path. Anything else, including empty, is handled as a file booking.
                if (!string.IsNullOrEmpty(CancelRequest.IsHoldBooking) && CancelRequest.IsHoldBooking.ToLower() == "true")
                {
                    // A hold cancel without a SupplierRef cannot be sent to a supplier. It gets
                    // the manual-cancellation message and stays Fail.
                    if (CancelRequest != null && CancelRequest.SupplierRef != null)
                    {
                        // Splits a reference in the SourceId^SourceName^SupplierRef format written
                        // by Book and IUHoldBooking. For example, '8^Name^ABC' gives SupplierRef
                        // 'ABC' and SourceId 8. A reference with fewer than three parts throws
                        // into the catch.
                        var supRefArray = CancelRequest.SupplierRef.Split('^');
                        CancelRequest.SupplierRef = supRefArray[2];
                        CancelRequest.SourceId = Convert.ToInt16(supRefArray[0]);
                        // Source id zero or an empty supplier part skips the supplier call. The
                        // status stays Fail, with no error message.
                        if (CancelRequest.SourceId > 0 && !string.IsNullOrEmpty(CancelRequest.SupplierRef))
                        {
                            Coordinator coordinator = new Coordinator();
                            // The coordinator cancels with the supplier using the parsed SourceId
                            // and SupplierRef.
                            data = coordinator.Cancel(CancelRequest);
                            Core.Audit.Add(CancelRequest.TraceId, Core.EventType.CancelResponse.ToString(), "CancelResponse", data, "", true, "", "", 0, 0);
                            // The supplier result counts as successful if it contains 'confirmed',
                            // 'success' or 'cancelled' in any letter case. Otherwise the
                            // supplier's text becomes ErrorMsg.
                            if (!string.IsNullOrEmpty(data) && (data.ToLower().Contains("confirmed") || data.ToLower().Contains("success") || data.ToLower().Contains("cancelled")))
                            {
                                // Marks the hold booking in the hub with Check 'd'. IUHoldBooking
                                // uses 'i' on the same type when it creates the record.
                                HoldBooking holdBooking = new HoldBooking();
                                holdBooking.Check = 'd';
                                holdBooking.HoldBookingId = CancelRequest.HoldBookingId;
                                data = zallanex.UpdateHoldBooking("<service-user>", "<service-password>", holdBooking);
                                // Success requires the hub reply to contain 'success'. Otherwise
                                // the hub's reply becomes ErrorMsg, even though the supplier side
                                // was cancelled.
                                if (data.ToLower().Contains("success"))
                                {
                                    CancelRequest.CancelStatus = "Success";
                                    // The confirmation e-mail is sent only after both the supplier
                                    // and the hub have reported success.
                                    CancelConfirmation(CancelRequest);
                                }
                                else
                                    CancelRequest.ErrorMsg = data;
                            }
                            else
                                CancelRequest.ErrorMsg = data;
                        }
                    }
                    else
                    {
                        CancelRequest.ErrorMsg = "This booking has to be cancelled manually, please contact your account manager or customerservices@globetrot.example";
                    }
                }
                else
                {
                    // For a file booking, the supplier reference is fetched from the hub by
                    // FileBookingId, for the Accommodation type, instead of being taken from the
                    // request.
                    supRef = zallanex.GetSupplierReference("<service-user>", "<service-password>", CancelRequest.FileBookingId, "Accommodation");
                    XmlDocument doc = new XmlDocument();
                    // Every '&' is escaped before parsing the hub's reply, including any that
                    // begin an existing entity reference.
                    doc.LoadXml(supRef.Replace("&", "&amp;"));
                    // The reply must not mention 'failure' and must have a non-empty
                    // Root/APIReferenceNo. Otherwise the booking gets the manual-cancellation
                    // message.
                    if (doc != null && !supRef.ToLower().Contains("failure") && doc.SelectSingleNode("Root/APIReferenceNo") != null && !string.IsNullOrEmpty(doc.SelectSingleNode("Root/APIReferenceNo").InnerText))
                    {
                        // Holds the same SourceId^SourceName^SupplierRef text that Book stored
                        // with UpdateSupplierReference, and it is split the same way as on the
                        // hold path.
                        var supRefArray = doc.SelectSingleNode("Root/APIReferenceNo").InnerText.Split('^');
                        CancelRequest.SupplierRef = supRefArray[2];
                        CancelRequest.SourceId = Convert.ToInt16(supRefArray[0]);
                        if (CancelRequest.SourceId > 0 && !string.IsNullOrEmpty(CancelRequest.SupplierRef))
                        {
                            Coordinator coordinator = new Coordinator();
                            // The demo credentials get a canned cancel response with Success
                            // status, so the hub cancellation below still runs without contacting
                            // a supplier.
                            if (CancelRequest.GeneralInfo.UserName == "Demo" && CancelRequest.GeneralInfo.Password == "008")
                            {
                                data = "<HotelCancelRQRS  TraceId='" + CancelRequest.TraceId + "'>         <GeneralInfo UserName='Demo' Password='008' RequestedCurrency='GBP' MarkupValue='0' MarkupPercentage='0' />         <FileBookingId>" + CancelRequest.FileBookingId + "</FileBookingId>         <HoldBookingId>0</HoldBookingId>         <BookingId>0</BookingId>         <UserId>0</UserId>         <SupplierRef>" + CancelRequest.SupplierRef + "</SupplierRef>         <SourceId>8</SourceId>         <CancelId>0</CancelId>         <CancelStatus>Success</CancelStatus>         </HotelCancelRQRS>       ";
                            }
                            else
                            {
                                data = coordinator.Cancel(CancelRequest);
                            }

                            // Logs the raw supplier response before its text is checked for
                            // success words.
                            Core.Audit.Add(CancelRequest.TraceId, Core.EventType.CancelResponse.ToString(), "CancelResponse", data, "", true, "", "", 0, 0);
                            // Uses the same success words as the hold path. On success, the file
                            // booking is cancelled in the hub, and only the hub's 'success' reply
                            // sets CancelStatus.
                            if (!string.IsNullOrEmpty(data) && (data.ToLower().Contains("confirmed") || data.ToLower().Contains("success") || data.ToLower().Contains("cancelled")))
                            {
                                data = zallanex.CancelBooking("<service-user>", "<service-password>", CancelRequest.FileBookingId);
                                if (data.ToLower().Contains("success"))
                                {
                                    CancelRequest.CancelStatus = "Success";
                                    CancelConfirmation(CancelRequest);
                                }
                                else
                                    CancelRequest.ErrorMsg = data;
                            }
                            else
                                CancelRequest.ErrorMsg = data;
                        }
                    }
                    else
                    {
                        CancelRequest.ErrorMsg = "This booking has to be cancelled manually, please contact your account manager or customerservices@globetrot.example";
                    }
                }
                // Reached on every path that does not throw. Any exception skips this Close call.
                zallanex.Close();
            }
            catch (Exception ex)
            {
                // An exception sets a generic ErrorMsg. If it happens inside CancelConfirmation,
                // CancelStatus has already been set to Success before this point.
                CancelRequest.ErrorMsg = "Booking Cannot Be Cancelled Due To Some Technical Error";
                Core.Audit.Add(CancelRequest.TraceId, Core.EventType.Exception.ToString(), "exception while hotel booking", ex.ToString() + " | Request:-" + Core.Common.Serialize<HotelCancelRQRS>(CancelRequest), "", false, "", "", 0, 0);
                // This error document goes only into data. The returned document is still the
                // serialized request, now carrying the ErrorMsg above.
                data = Helper.SerializeError(ex.Message, CancelRequest.TraceId);
            }

            // The client receives its own request fields plus CancelStatus, ErrorMsg and the
            // parsed SupplierRef and SourceId.
            return Core.Common.Serialize<HotelCancelRQRS>(CancelRequest);
        }

        /// <summary>
        /// Get City detail
        /// </summary>
        public string GetCityDetail(GetHotelCityRQ pCityRequest)
        {
            string data = string.Empty;
            try
            {
                // Thin wrapper around CityDetail. It turns any exception into an error document
                // keyed by the request's trace id.
                CityDetail cityDetail = new CityDetail();
                data = cityDetail.GetCityDetail(pCityRequest);
            }
            catch (Exception ex)
            {
                // The request object is joined into the log text with its default string
                // conversion, not with Serialize.
                Core.Audit.Add(pCityRequest.TraceId, Core.EventType.Exception.ToString(), "exception while hotel booking", ex.ToString() + " | Request:-" + pCityRequest, "", false, "", "", 0, 0);
                data = Helper.SerializeError(ex.Message, pCityRequest.TraceId);
            }

            return data;
        }

        /// <summary>
        /// Validate hotel search request
        /// </summary>
        private bool ValidateSearchRequest(HotelSearchRQ pRequest, ref string pMessage)
        {
            // Starts valid and is cleared by the first failing check. pMessage is written only on
            // failure, so on success the caller's data stays empty.
            bool isValidate = true;
            Request Request = null;
            // Missing Request or HotelCity data returns at once, because every check below
            // dereferences them.
            if (pRequest != null && pRequest.Request != null && pRequest.Request.HotelCity != null)
                Request = pRequest.Request;
            else
            {
                isValidate = false;
                pMessage = "Request is not completed.Please provide complete request parameter.";
                return isValidate;
            }

            // Only one of the chained checks can fire: city id, then missing dates, then check-in,
            // then check-out, then rooms, in that order.
            if (pRequest.Request.HotelCity.GTCityId <= 0)
            {
                isValidate = false;
                pMessage = "HotelCityCode must be greater then 0.";
            }
            else if (Request.StayDateRange == null)
            {
                isValidate = false;
                pMessage = "Please provide check in and check out dates.";
            }
            else if (Request.StayDateRange.Start.Date < DateTime.Now.Date)
            {
                // Dates are compared by calendar day with DateTime.Now, so a check-in of today
                // passes and yesterday fails.
                isValidate = false;
                pMessage = "Check in date must be greater then today.";
            }
            else if (Request.StayDateRange.End.Date < DateTime.Now.Date)
            {
                // The check-out date is checked only against today, not against the check-in date.
                isValidate = false;
                pMessage = "Check out date must be greater then today.";
            }
            else if (Request.Rooms == null || Request.Rooms.Length == 0)
            {
                // A null or empty Rooms array fails. Later code reads at least the first room and
                // its first adult.
                isValidate = false;
                pMessage = "Room detail is not provided.";
            }

            // Runs after the chain, so a PRICE request without a hotel id overwrites any earlier
            // message. A PRICE request must name a hotel because Search uses that id to load the
            // city data.
            if (pRequest.EchoToken.ToUpper() == "PRICE" && (Request.HotelRef == null || string.IsNullOrEmpty(Request.HotelRef.HotelId)))
            {
                isValidate = false;
                pMessage = "Hotel code is missing";
            }
            // True only if no check cleared the flag.
            return isValidate;
        }

        /// <summary>
        /// SaveBooking
        /// </summary>
        private string SaveBooking(HotelBookRQ BookRequest)
        {
            string roomData = string.Empty;
            // Reads the room response cached for this trace id and supplier name. Without it, the
            // booking cannot be priced or described, and the method returns ERROR.
            roomData = Core.Audit.FetchHotelXml("Rooms/ParseRS_" + BookRequest.TraceId + "_" + ((HotelSource)BookRequest.Accommodation.SourceId).ToString(), "");
            if (!string.IsNullOrEmpty(roomData))
            {
                // The cached room types provide the hotel details, cancellation policy and encoded
                // supplier price used below.
                HotelRoomRS roomResponse = Core.Common.Deserialize<HotelRoomRS>(roomData);
                decimal markup = 0;
                // Uses the first markup entry's percentage when it is non-zero, except for the one
                // agent id excluded here. Otherwise markup stays 0.
                if (BookRequest.Markup != null && BookRequest.Markup.Count > 0 && BookRequest.Markup[0].MarkupPercentage != 0 && BookRequest.Agent.AgentId != 1083)
                    markup = BookRequest.Markup[0].MarkupPercentage;

                // The client is closed after BookHotel further down. The NOTALLOWED and ERROR
                // paths do not call Close.
                MyHubServiceClient zallanex = new MyHubServiceClient();
                // Stays an empty info object, apart from the FileBookingId reset further down,
                // when the request carries no ZALLANEXInfo.
                ZALLANEXInfo info = new ZALLANEXInfo();
                if (BookRequest.ZALLANEXInfo != null)
                {
                    // A non-empty FileBookingId is copied. If it contains letters, it is cleared
                    // again before the hub call further down.
                    if (!string.IsNullOrEmpty(BookRequest.FileBookingId) || (!string.IsNullOrEmpty(BookRequest.FileBookingId) && (System.Text.RegularExpressions.Regex.Matches(BookRequest.FileBookingId, "[a-zA-Z]").Count > 0)))
                        info.FileBookingId = BookRequest.FileBookingId;
                    else
                        info.FileBookingId = null;

                    info.Address = BookRequest.ZALLANEXInfo.Address;
                    // Agency and agent ids come from the authenticated agent, not from the
                    // client's info block.
                    info.AgencyId = Convert.ToInt32(BookRequest.Agent.AgencyId);
                    info.AgentId = Convert.ToInt32(BookRequest.Agent.AgentId);
                    info.CityCode = BookRequest.ZALLANEXInfo.CityCode;
                    info.DirectClientId = BookRequest.ZALLANEXInfo.DirectClientId;
                    info.EmailId = BookRequest.ZALLANEXInfo.EmailId;
                    info.FirstName = BookRequest.ZALLANEXInfo.FirstName;
                    info.LastName = BookRequest.ZALLANEXInfo.LastName;
                    info.PaymentResponse = BookRequest.ZALLANEXInfo.PaymentResponse;
                    info.PaymentStatusId = BookRequest.ZALLANEXInfo.PaymentStatusId;
                    info.PhoneNo = BookRequest.ZALLANEXInfo.PhoneNo;
                    // Guest nationality is taken from GeneralInfo.ClientCountry, not from the info
                    // block.
                    info.NationalityOfPax = BookRequest.GeneralInfo.ClientCountry;
                    info.PostCode = BookRequest.ZALLANEXInfo.PostCode;
                    info.SalesPersonId = BookRequest.ZALLANEXInfo.SalesPersonId;
                    info.SalesSourceId = BookRequest.ZALLANEXInfo.SalesSourceId;
                    info.SupportNo = BookRequest.ZALLANEXInfo.SupportNo;
                    info.Title = BookRequest.ZALLANEXInfo.Title;
                }

                Hotel hotel = new Hotel();

                hotel.CheckIn = BookRequest.StayDateRange.Start;
                hotel.CheckOut = BookRequest.StayDateRange.End;
                // One Rooms entry per requested room, filled in order in the loop below.
                hotel.Rooms = new Rooms[BookRequest.Rooms.Count()];
                // A zero CountryCode_MoneyReceive is replaced by a fixed default code.
                if(!string.IsNullOrEmpty(BookRequest.CountryCode_MoneyReceive.ToString()) && BookRequest.CountryCode_MoneyReceive != 0)
                {
                    hotel.CountryCode_MoneyReceive = BookRequest.CountryCode_MoneyReceive;
                }
                else
                {
                    hotel.CountryCode_MoneyReceive = 75;
                }
                for (int room = 0; room <= BookRequest.Rooms.Count() - 1; room++)
                {
                    hotel.Rooms[room] = new Rooms();
                    hotel.Rooms[room].Adults = BookRequest.Rooms[room].TotalAdult;
                    hotel.Rooms[room].Children = BookRequest.Rooms[room].TotalChild;
                    hotel.Rooms[room].RoomType = BookRequest.Rooms[room].RoomType;
                    hotel.Rooms[room].BoardBasis = BookRequest.Rooms[room].BoardBasis;
                    // The guest name is the first adult of each room, so every room needs at least
                    // one adult or this throws.
                    hotel.Rooms[room].GuestName = BookRequest.Rooms[room].Adults[0].Title + " " + BookRequest.Rooms[room].Adults[0].FirstName + " " + BookRequest.Rooms[room].Adults[0].LastName;
                }

                // Picks the room type whose code equals the requested code. Failing that, it takes
                // the first whose code contains the requested code once each has its own
                // last-segment prefix removed. For 'X|5|abc^1', the last '|' segment is 'abc^1',
                // its part before '^' is 'abc', and removing it leaves 'X|5|^1'.
                RoomsType roomType = roomResponse.RoomTypes.Where(r => r.RoomTypeCode == BookRequest.Accommodation.RoomTypeCode || r.RoomTypeCode.Replace(r.RoomTypeCode.Split('|')[r.RoomTypeCode.Split('|').Length - 1].Split('^')[0], "").Contains(BookRequest.Accommodation.RoomTypeCode.Replace(BookRequest.Accommodation.RoomTypeCode.Split('|')[BookRequest.Accommodation.RoomTypeCode.Split('|').Length - 1].Split('^')[0], ""))).FirstOrDefault();
                // Sales amount is the client's total price, except for INR and PKR requests, where
                // it is recalculated below.
                hotel.SalesAmount = BookRequest.Accommodation.TotalPrice;
                hotel.SalesCurrency = BookRequest.GeneralInfo.RequestedCurrency;
                hotel._phoneNo1 = roomResponse.PhoneNo;
                hotel.PostCode = roomResponse.PostCode;
                hotel._cityName = roomResponse.CityName;
                // The country name is lower-cased, and 'sri lanka' is written as one word.
                hotel.CountryName = roomResponse.CountryName.ToLower().Replace("sri lanka", "srilanka").ToLower();
                hotel._address = roomResponse.Address;
                hotel._fax = roomResponse.FaxNo;
                hotel._hotelName = roomResponse.HotelName;
                // Supplier id comes from the agent's mapping entry whose upper-cased code equals
                // the HotelSource1 name for SourceId. With no such entry the access throws.
                hotel.SupplierId = Convert.ToInt32(BookRequest.AgentSupplierMapping.Where(x => x.SupplierCode.ToUpper() == ((HotelSource1)BookRequest.Accommodation.SourceId).ToString()).FirstOrDefault().SupplierId);
                // Supplier name uses the same second-to-last '|' piece as the SourceId parsing in
                // Book, but without replacing '{' first.
                hotel.SupplierName = ((HotelSource)Convert.ToInt32(BookRequest.Accommodation.RoomTypeCode.Split('|')[BookRequest.Accommodation.RoomTypeCode.Split('|').Length - 2])).ToString();
                // Missing check-in or check-out times fall back to fixed defaults.
                hotel.CheckInTime = roomResponse.CheckInTime == null ? "02:00PM" : roomResponse.CheckInTime;
                hotel.CheckOutTime = roomResponse.CheckOutTime == null ? "10:00AM" : roomResponse.CheckOutTime;

                CancelPenaltiesType cancelpolicies = roomType.CancelPolicies;
                // Stays true when the room type has no cancellation policy, so in that case only
                // the date, rights or credit tests below can allow the booking.
                bool IsNonRefundable = true;
                // Placeholder deadline. It is replaced from the policy or from the encoded
                // supplier data below.
                hotel.AgentMinCnxDate = DateTime.Now;
                // The last '|' segment of the matched room type code is decoded and split on '|':
                // piece 0 is the supplier amount, piece 1 the supplier currency, and piece 2, when
                // present, a cancellation date.
                var temProviderCode = EncryptDecryptData.Decode(roomType.RoomTypeCode.Split('|')[roomType.RoomTypeCode.Split('|').Length - 1]).Split('|');
                hotel.SupplierAmount = Convert.ToDecimal(temProviderCode[0]);
                hotel.SupplierCurrency = temProviderCode.Length > 1 ? temProviderCode[1] : "";
                // Conversion factor. It stays 1 when the supplier already prices in the requested
                // currency.
                decimal tempValue = 1;

                // Takes the first rate whose FromCurrency is the supplier currency. If there is
                // none, FirstOrDefault gives null and the factor access throws.
                if (BookRequest.GeneralInfo.RequestedCurrency.ToUpper() != hotel.SupplierCurrency.ToUpper())
                    tempValue = BookRequest.CurrencyConversion.Where(x => x.FromCurrency == hotel.SupplierCurrency.ToUpper()).FirstOrDefault().CurrentConversionFactor;


                // Supplier cost in the sales currency, rounded to 2 places. For example, 100 EUR
                // at a factor of 0.85 gives 85.00 GBP.
                hotel.CostAmountInSalesCurrency = Math.Round(hotel.SupplierAmount * tempValue, 2);
                // INR and PKR requests are sold in the supplier's own currency. The sale price is
                // the supplier amount plus markup, so 100 with 10% markup gives 110.00, and the
                // cost equals the supplier amount with no conversion.
                if (BookRequest.GeneralInfo.RequestedCurrency.ToUpper() == "INR" || BookRequest.GeneralInfo.RequestedCurrency.ToUpper() == "PKR")
                {
                    hotel.SalesAmount = Math.Round(hotel.SupplierAmount + (hotel.SupplierAmount * markup / 100), 2);
                    hotel.SalesCurrency = hotel.SupplierCurrency;
                    hotel.CostAmountInSalesCurrency = Math.Round(hotel.SupplierAmount, 2);
                }

                // With a policy, fixed penalties get the markup and the first penalty decides the
                // deadline. Without one, the deadline comes from the decoded supplier data.
                if (cancelpolicies != null)
                {
                    if (roomType.CancelPolicies != null && roomType.CancelPolicies.CancelPenalties != null && roomType.CancelPolicies.CancelPenalties.Count() > 0)
                    {
                        for (int i = 0; i <= roomType.CancelPolicies.CancelPenalties.Count() - 1; i++)
                        {
                            if (roomType.CancelPolicies.CancelPenalties[i].AmountPercent.BasisType == AmountPercentTypeBasisType.FIXED)
                            {
                                // Each fixed-amount penalty is raised by the markup percentage, so
                                // 50 with 10% becomes 55.00. Percent and nights penalties are left
                                // unchanged.
                                roomType.CancelPolicies.CancelPenalties[i].AmountPercent.Amount = Math.Round(roomType.CancelPolicies.CancelPenalties[i].AmountPercent.Amount + (roomType.CancelPolicies.CancelPenalties[i].AmountPercent.Amount * markup / 100), 2);
                                if (BookRequest.GeneralInfo.RequestedCurrency.ToUpper() == "PKR" || BookRequest.GeneralInfo.RequestedCurrency.ToUpper() == "INR")
                                {
                                    // For INR and PKR, a fixed penalty becomes the whole
                                    // recalculated sales amount.
                                    roomType.CancelPolicies.CancelPenalties[i].AmountPercent.Amount = Math.Round(hotel.SalesAmount, 2);
                                }
                            }
                        }
                    }

                    // The adjusted policy is stored as XML text on the booking record.
                    hotel.CancelPolicyRemark = Core.Common.Serialize<CancelPenaltiesType>(roomType.CancelPolicies);
                    // The agent's cancellation deadline is the start of the first penalty.
                    hotel.AgentMinCnxDate = Convert.ToDateTime(cancelpolicies.CancelPenalties[0].Start);
                    // Non-refundable means the first penalty has already started, on or before
                    // today's date, and carries a positive charge of its own type: amount, percent
                    // or nights. A first penalty that is free or still in the future leaves the
                    // booking refundable.
                    if (cancelpolicies.CancelPenalties[0].AmountPercent.BasisType == AmountPercentTypeBasisType.FIXED && cancelpolicies.CancelPenalties[0].AmountPercent.Amount > 0 && hotel.AgentMinCnxDate <= DateTime.Now.Date)
                        IsNonRefundable = true;
                    else if (cancelpolicies.CancelPenalties[0].AmountPercent.BasisType == AmountPercentTypeBasisType.PERCENT && cancelpolicies.CancelPenalties[0].AmountPercent.Percent > 0 && hotel.AgentMinCnxDate <= DateTime.Now.Date)
                        IsNonRefundable = true;
                    else if (cancelpolicies.CancelPenalties[0].AmountPercent.BasisType == AmountPercentTypeBasisType.NIGHTS && cancelpolicies.CancelPenalties[0].AmountPercent.NmbrOfNights > 0 && Convert.ToInt16(cancelpolicies.CancelPenalties[0].AmountPercent.NmbrOfNights) > 0 && hotel.AgentMinCnxDate <= DateTime.Now.Date)
                        IsNonRefundable = true;
                    else
                        IsNonRefundable = false;
                }
                else
                {
                    try
                    {
                        // Uses decoded piece 2 as the deadline when present and non-empty, and
                        // otherwise now. A date that will not convert is logged, and the deadline
                        // stays at now.
                        hotel.AgentMinCnxDate = temProviderCode.Length > 2 ? string.IsNullOrEmpty(temProviderCode[2]) ? DateTime.Now : Convert.ToDateTime(temProviderCode[2]) : DateTime.Now;
                    }
                    catch (Exception ex1)
                    {
                        Core.Audit.Add(BookRequest.TraceId, Core.EventType.Exception.ToString(), "exception while fetching hotel cancellation", ex1.ToString(), "", false, "", "", 0, 0);
                    }
                }

                // Copies the agency's own booking reference onto the hub record.
                hotel.AgencyReference = BookRequest.AgencyBookingRef;

                // Booking goes ahead if the deadline is still in the future, the booking is
                // refundable, the agent may book inside cancellation, or the credit check passes.
                // checkCreditLimit runs only when all the others are false, and it also sets
                // Agent.IsAPIUser.
                if (hotel.AgentMinCnxDate > DateTime.Now || !IsNonRefundable || BookRequest.Agent.IsAllowBookingUnderCancellation || checkCreditLimit(BookRequest))
                {
                    // A FileBookingId that contains letters is not passed to the hub, so the hub
                    // assigns a new one.
                    if (!string.IsNullOrEmpty(BookRequest.FileBookingId) && (System.Text.RegularExpressions.Regex.Matches(BookRequest.FileBookingId, "[a-zA-Z]").Count > 0))
                    {
                        info.FileBookingId = null;
                    }
                    // Same derivation as the fallback deadline above, but without its try. Here a
                    // date that will not convert throws out of SaveBooking.
                    hotel.SupplierMinCnxDate = temProviderCode.Length > 2 ? string.IsNullOrEmpty(temProviderCode[2]) ? DateTime.Now : Convert.ToDateTime(temProviderCode[2]) : DateTime.Now;
                    // Records the booking in the hub. The reply is expected to be XML with
                    // Root/FileBookingId and Root/BookingId.
                    string booking = zallanex.BookHotel("<service-user>", "<service-password>", info, hotel);
                    zallanex.Close();
                    // Counts the reply as a success only if it mentions FileBookingId and has
                    // fewer than two spaces. Any other reply is logged with the sent data, and the
                    // id becomes ERROR.
                    if (booking.Contains("FileBookingId") && booking.Count(s => s == ' ') < 2)
                    {
                        Core.Audit.Add(BookRequest.TraceId, Core.EventType.BookResponse.ToString(), "MyhubService Response", "UserName:-" + BookRequest.GeneralInfo.UserName + " ZallanexInfo:-" + Core.Common.Serialize<ZALLANEXInfo>(info) + " Hotel:-" + Core.Common.Serialize<Hotel>(hotel) + " Response:-" + booking, "", false, "", "", 0, 0);

                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(booking);
                        // Both ids are written back onto the request. Book uses BookingId for the
                        // supplier reference update and the booking log.
                        BookRequest.FileBookingId = doc.SelectSingleNode("Root/FileBookingId").InnerText;
                        BookRequest.BookingId = doc.SelectSingleNode("Root/BookingId").InnerText;
                    }
                    else
                    {
                        BookRequest.FileBookingId = "ERROR";
                        Core.Audit.Add(BookRequest.TraceId, Core.EventType.Exception.ToString(), "exception while inserting hotel data in database", "UserName:-" + BookRequest.GeneralInfo.UserName + " ZallanexInfo:-" + Core.Common.Serialize<ZALLANEXInfo>(info) + " Hotel:-" + Core.Common.Serialize<Hotel>(hotel) + " Error:-" + booking, "", false, "", "", 0, 0);
                    }
                }
                else
                    BookRequest.FileBookingId = "NOTALLOWED";
            }
            else
                BookRequest.FileBookingId = "ERROR";
            // Returns the new file booking id, or ERROR or NOTALLOWED. Book tests for these
            // markers before calling the supplier.
            return BookRequest.FileBookingId;
        }

        /// <summary>
        /// IU HoldBooking
        /// </summary>
        private void IUHoldBooking(HotelBookRQ BookRequest, ref HotelBookRS BookResponse)
        {
            string roomData = string.Empty;
            // Uses the same cached room response key as SaveBooking. If it is missing, nothing is
            // recorded and BookResponse is left as it was.
            roomData = Core.Audit.FetchHotelXml("Rooms/ParseRS_" + BookRequest.TraceId + "_" + ((HotelSource)BookRequest.Accommodation.SourceId).ToString(), "");
            if (!string.IsNullOrEmpty(roomData))
            {
                HotelRoomRS roomResponse = Core.Common.Deserialize<HotelRoomRS>(roomData);
                MyHubServiceClient zallanex = new MyHubServiceClient();
                HoldBooking hold = new HoldBooking();

                // The hold record carries the client's total price and currency, not recalculated
                // amounts.
                hold.Amount = BookRequest.Accommodation.TotalPrice;
                hold.BookingRefNo = BookRequest.FileBookingId;
                hold.CityName = roomResponse.CityName;
                // Same room type matching rule as in SaveBooking.
                RoomsType roomType = roomResponse.RoomTypes.Where(r => r.RoomTypeCode == BookRequest.Accommodation.RoomTypeCode || r.RoomTypeCode.Replace(r.RoomTypeCode.Split('|')[r.RoomTypeCode.Split('|').Length - 1].Split('^')[0], "").Contains(BookRequest.Accommodation.RoomTypeCode.Replace(BookRequest.Accommodation.RoomTypeCode.Split('|')[BookRequest.Accommodation.RoomTypeCode.Split('|').Length - 1].Split('^')[0], ""))).FirstOrDefault();
                CancelPenaltiesType cancelpolicies = roomType.CancelPolicies;

                // Without a policy, the hold has no cancellation amount, deadline or policy text.
                if (cancelpolicies != null)
                {
                    // The cancellation amount comes from the first penalty's type. Fixed uses the
                    // amount as it is. Percent is applied to the total, so 25% of 200 gives 50.00.
                    // Nights splits the total evenly per night and multiplies, so 300 over 3
                    // nights with 1 night gives 100. A stay of zero nights gives a zero divisor,
                    // which throws DivideByZeroException for decimal.
                    if (cancelpolicies.CancelPenalties[0].AmountPercent.BasisType == AmountPercentTypeBasisType.FIXED && cancelpolicies.CancelPenalties[0].AmountPercent.Amount > 0)
                        hold.CnxAmount = cancelpolicies.CancelPenalties[0].AmountPercent.Amount;
                    else if (cancelpolicies.CancelPenalties[0].AmountPercent.BasisType == AmountPercentTypeBasisType.PERCENT && cancelpolicies.CancelPenalties[0].AmountPercent.Percent > 0)
                        hold.CnxAmount = Math.Round(BookRequest.Accommodation.TotalPrice * cancelpolicies.CancelPenalties[0].AmountPercent.Percent / 100, 2);
                    else if (cancelpolicies.CancelPenalties[0].AmountPercent.BasisType == AmountPercentTypeBasisType.NIGHTS && cancelpolicies.CancelPenalties[0].AmountPercent.NmbrOfNights > 0 && Convert.ToInt16(cancelpolicies.CancelPenalties[0].AmountPercent.NmbrOfNights) > 0)
                        hold.CnxAmount = BookRequest.Accommodation.TotalPrice / (decimal)BookRequest.StayDateRange.End.Subtract(BookRequest.StayDateRange.Start).Days * Convert.ToInt16(cancelpolicies.CancelPenalties[0].AmountPercent.NmbrOfNights);
                    // The deadline is the start of the first penalty, as in SaveBooking.
                    hold.CnxDeadline = Convert.ToDateTime(cancelpolicies.CancelPenalties[0].Start);
                    hold.CnxPolicy = Core.Common.Serialize<CancelPenaltiesType>(cancelpolicies);
                }
                hold.CountryName = roomResponse.CountryName;
                hold.Currency = BookRequest.GeneralInfo.RequestedCurrency;
                hold.EndDate = BookRequest.StayDateRange.End;
                // The guest name on the hold is the first adult of the first room only.
                hold.GuestName = BookRequest.Rooms[0].Adults[0].Title + " " + BookRequest.Rooms[0].Adults[0].FirstName + " " + BookRequest.Rooms[0].Adults[0].LastName;
                hold.HoldBy = BookRequest.Accommodation.HoldBy;
                hold.IPAddress = BookRequest.Accommodation.IpAddress;
                hold.Rooms = BookRequest.Rooms.Count();
                hold.ServiceName = roomResponse.HotelName;
                hold.StarRating = roomResponse.StarRating;
                hold.StartDate = BookRequest.StayDateRange.Start;
                // Same mapping lookup as SaveBooking. It throws if the agent has no entry for this
                // supplier.
                hold.SupplierId = Convert.ToInt32(BookRequest.AgentSupplierMapping.Where(x => x.SupplierCode.ToUpper() == ((HotelSource1)BookRequest.Accommodation.SourceId).ToString()).FirstOrDefault().SupplierId);
                hold.SupplierName = ((HotelSource)BookRequest.Accommodation.SourceId).ToString();
                // Both reference fields use the SourceId^SourceName^SupplierRef format that the
                // hold path of Cancel splits on '^'.
                hold.SupplierRefNo = hold.APIReferenceNo = BookRequest.Accommodation.SourceId + "^" + ((HotelSource)BookRequest.Accommodation.SourceId).ToString() + "^" + BookResponse.SupplierRef;

                for (int i = 0; i <= BookRequest.Rooms.Count() - 1; i++)
                {
                    // Total guests across all rooms. For example, rooms with 2 adults and 1 child,
                    // and 1 adult, give 4.
                    hold.TotalPax = hold.TotalPax + BookRequest.Rooms[i].TotalAdult + BookRequest.Rooms[i].TotalChild;
                }
                hold.Type = "Accommodation";
                // Check 'i' is sent when the hold is created. Cancel sends 'd' for the same
                // record.
                hold.Check = Char.Parse("i");
                string data = zallanex.UpdateHoldBooking("<service-user>", "<service-password>", hold);
                zallanex.Close();

                // A reply containing HoldBookingId replaces the response's FileBookingId with the
                // hold id and takes its status. Because BookResponse is passed by ref, Book
                // serializes these values.
                if (data.Contains("HoldBookingId"))
                {
                    XmlDocument xmlDoc = new XmlDocument();

                    xmlDoc.LoadXml(data);

                    BookResponse.FileBookingId = xmlDoc.SelectSingleNode("Root/HoldBookingId").InnerText;
                    BookResponse.Status = xmlDoc.SelectSingleNode("Root/Status").InnerText;
                }
                else
                    Core.Audit.Add(BookRequest.TraceId, Core.EventType.Exception.ToString(), "exception while inserting hold booking in database", "UserName:-" + BookRequest.GeneralInfo.UserName + " HoldBooking:-" + Core.Common.Serialize<HoldBooking>(hold) + " Error:-" + data, "", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Force to update cached files
        /// </summary>
        public static string DeleteSupplierFiles(string Type)
        {
            try
            {
                // The type name is compared without regard to letter case. A null Type throws and
                // is reported as not deleted.
                if (Type.ToLower() == "agent")
                {
                    // 'agent' clears both the credential and the agent-supplier mapping entries,
                    // so the next lookups reload them.
                    Core.WCFCache.Current["Credential"] = null;
                    Core.WCFCache.Current["AgentSupplierMapping"] = null;
                }
                else if (Type.ToLower() == "markup")
                    Core.WCFCache.Current["Markup"] = null;
                else
                    return "File Not Deleted";
            }
            catch (Exception ex)
            {
                // The log entry uses new Guid(), the empty GUID, as its trace id, because there is
                // no request id here.
                Core.Audit.Add(new Guid().ToString(), Core.EventType.Exception.ToString(), ex.Message, ex.ToString(), "", false, "", "", 0, 0);
                return "File Not Deleted";
            }

            // Reached only after the agent or markup entries have been cleared.
            return "File Deleted";
        }

        /// <summary>
        /// Builds an HTML confirmation from the request, the response and the cached room response,
        /// and e-mails it to the agent through the hub. It returns true only if the hub replies
        /// 'success'. Any exception is logged and gives false.
        /// </summary>
        private bool BookingConfirmation(HotelBookRQ BookingRQ, HotelBookRS BookingRS)
        {
            StringBuilder sb = new StringBuilder();
            // A culture-fixed TextInfo is used for title-casing, so names format the same whatever
            // the server's culture.
            TextInfo textInfo = new CultureInfo("en-US", false).TextInfo;

            try
            {
                string data = string.Empty;
                // If the cache entry is missing, deserializing the empty text throws, and the
                // method logs the exception and returns false.
                data = Core.Audit.FetchHotelXml("Rooms/ParseRS_" + BookingRQ.TraceId + "_" + ((HotelSource)BookingRQ.Accommodation.SourceId).ToString(), "");
                HotelRoomRS roomResponse = Core.Common.Deserialize<HotelRoomRS>(data);
                // Matches the room type by the first '|' segment only. This is looser than the
                // rule in SaveBooking, and it can give null, which skips the cancellation lines.
                RoomsType roomType = roomResponse.RoomTypes.FirstOrDefault(r => r.RoomTypeCode.ToString().Split('|')[0] == BookingRQ.Accommodation.RoomTypeCode.ToString().Split('|')[0]);

                sb.Append("<table width='950' cellpadding='0' cellspacing='0' border='0' style='border:1px solid #19499c'>");

                // A Fail status in any letter case adds a not-confirmed notice at the top.
                if (BookingRS.Status.ToLower() == "fail")
                {
                    sb.Append("<tr>");
                    sb.Append("<td style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px;padding:10px;color:#000000;text-align:center'>The Accommodation you have chosen is <b style='color:#cb1e1e'>'On Request'</b> and is <b>not confirmed </b>which means that we will contact the hotel on your behalf and you will receive a reply within 48 hours.If we cannot confirm your request you will not be charged,and we will advise you of a suitable alternative.</td>");
                    sb.Append("</tr>");
                }

                sb.Append("<tr>");
                sb.Append("<td align='left' style='border-bottom: 1px solid #808080'>");
                sb.Append("<table width='100%' cellpadding='2' cellspacing='3' border='0' style='font-family:Arial, Helvetica, sans-serif'>");
                sb.Append("<tr>");
                sb.Append("<td align='left' style='font-weight:bold;font-size:14px;color:#03060d;padding:5px 7px'>Booking ID.:</td>");
                sb.Append("<td align='left' style='font-weight:bold;font-size:14px;color:#1c70b8;padding:5px 7px'>");
                sb.Append(BookingRS.FileBookingId);
                sb.Append("</td>");
                sb.Append("<td align='left' style='font-weight:bold;font-size:12px;color:#03060d;padding:5px 7px'>Booking Date:</td>");
                sb.Append("<td align='left' style='font-weight:normal;font-size:12px;color:#03060d;padding:5px 7px'>");
                sb.Append(DateTime.Now.ToString("dddd,dd MMMM yyyy"));
                sb.Append("</td>");
                sb.Append("<td align='left' style='font-weight:bold;font-size:12px;color:#03060d;padding:5px 7px'>Agency Name:</td>");
                sb.Append("<td align='left' style='font-weight:normal;font-size:12px;color:#03060d;padding:5px 7px'>");
                // AgencyName and the agent's name parts must be non-null, because each is trimmed
                // before title-casing.
                sb.Append(textInfo.ToTitleCase(BookingRQ.Agent.AgencyName.ToString().Trim()));
                sb.Append("</td>");
                sb.Append("<td align='left' style='font-weight:bold;font-size:12px;color:#03060d;padding:5px 7px'>Booked By:</td>");
                sb.Append("<td align='left' style='font-weight:normal;font-size:12px;color:#03060d;padding:5px 7px'>");
                sb.Append(textInfo.ToTitleCase(BookingRQ.Agent.Title.Trim() + " " + BookingRQ.Agent.FirstName.Trim() + " " + BookingRQ.Agent.LastName.Trim()));
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("</table>");
                sb.Append("</td>");
                sb.Append("</tr>");

                sb.Append("<tr>");
                sb.Append("<td align='left' style='border-bottom: 1px solid #808080'>");
                sb.Append("<table width='100%' cellpadding='2' cellspacing='3' border='0'>");
                sb.Append("<tr>");
                sb.Append("<td align='left' colspan='2' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px;color:#163265;padding:5px 7px'>Client Details");
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("<tr>");
                sb.Append("<td align='left' width='100' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:12px;color:#03060d;padding:5px 7px'>Lead Pax:</td>");
                sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:normal;font-size:12px;color:#03060d;padding:5px 7px'>");
                // The lead passenger is the first adult of the first room.
                sb.Append(textInfo.ToTitleCase(BookingRQ.Rooms[0].Adults[0].Title + " " + BookingRQ.Rooms[0].Adults[0].FirstName + " " + BookingRQ.Rooms[0].Adults[0].LastName));
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("</table>");
                sb.Append("</td>");
                sb.Append("</tr>");

                sb.Append("<tr>");
                sb.Append("<td align='left' style='border-bottom: 1px solid #808080'>");
                sb.Append("<table width='100%' cellpadding='2' cellspacing='3' border='0'>");
                sb.Append("<tr>");
                sb.Append("<td align='left' colspan='4' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px;color:#163265;padding:5px 7px'>Accommodation Details</td>");
                sb.Append("</tr>");
                sb.Append("<tr>");
                sb.Append("<td align='left' width='100' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:12px;color:#03060d;padding:5px 7px'>Accommodation:</td>");
                sb.Append("<td align='left' width='350' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px;color:#1c70b8;padding:5px 7px'>");
                sb.Append(textInfo.ToTitleCase(roomResponse.HotelName.Trim()));
                sb.Append("</td>");
                sb.Append("<td align='left' width='50' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:12px;color:#03060d;padding:5px 7px'>Address:</td>");
                sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:normal;font-size:12px;color:#03060d;padding:5px 7px'>");
                sb.Append(roomResponse.Address.Trim());
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("<tr>");
                sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:12px;color:#03060d;padding:5px 7px'>City:</td>");
                sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:normal;font-size:12px;color:#03060d;padding:5px 7px'>");
                sb.Append(textInfo.ToTitleCase(roomResponse.CityName.Trim()));
                sb.Append("</td>");
                sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:12px;color:#03060d;padding:5px 7px'>Country:</td>");
                sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:normal;font-size:12px;color:#03060d;padding:5px 7px'>");
                sb.Append(textInfo.ToTitleCase(roomResponse.CountryName.Trim()));
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("</table>");
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("<tr>");
                sb.Append("<td align='left' style='border-bottom: 1px solid #808080'>");
                sb.Append("<table width='100%' cellpadding='2' cellspacing='3' border='0' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px'>");
                sb.Append("<tr>");
                sb.Append("<td align='left' colspan='8' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px;color:#163265;padding:5px 7px'>Booking Details");
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("<tr>");
                sb.Append("<td align='left' width='130' style='color:#03060d;padding:5px 7px'>Check-in Date:</td>");
                sb.Append("<td align='left' width='100' style='color:#1c70b8'>");
                sb.Append(BookingRQ.StayDateRange.Start.ToString("dd/MM/yyyy"));
                sb.Append("</td>");
                sb.Append("<td align='left' width='120' style='color:#03060d'>Check-out Date:</td>");
                sb.Append("<td align='left' width='100' style='color:#1c70b8'>");
                sb.Append(BookingRQ.StayDateRange.End.ToString("dd/MM/yyyy"));
                sb.Append("</td>");
                sb.Append("<td align='left' width='120' style='color:#03060d'>Total Night(s):</td>");
                sb.Append("<td align='left' width='60' style='color:#1c70b8'>");
                // Nights are the whole days between check-out and check-in, padded to two digits:
                // 3 becomes '03'.
                sb.Append(BookingRQ.StayDateRange.End.Subtract(BookingRQ.StayDateRange.Start).Days.ToString().PadLeft(2, '0'));
                sb.Append("</td>");
                sb.Append("<td align='left' width='80' style='color:#03060d'>Room(s):");
                sb.Append("</td>");
                sb.Append("<td align='left' style='color:#1c70b8'>");
                sb.Append(BookingRQ.Rooms.Count().ToString().PadLeft(2, '0'));
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("</table>");
                sb.Append("</td>");
                sb.Append("</tr>");

                sb.Append("<tr>");
                sb.Append("<td align='left' style='border-bottom: 1px solid #808080'>");
                sb.Append("<table width='100%' cellpadding='2' cellspacing='3' border='0'>");
                sb.Append("<tr>");
                sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px;color:#163265;padding:5px 7px'>Service Description");
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("<tr>");
                sb.Append("<td align='left' style='padding: 5px'>");
                sb.Append("<table  cellspacing='0' style='width:100%;border-collapse:collapse;border: 1px solid #444444;padding: 1px;'>");
                sb.Append("<tbody>");
                sb.Append("<tr>");
                sb.Append("<th style='background-color:#1592B1;font-family:Trebuchet MS, Arial;font-size:12px;color:#FFFFFF;font-weight:bold;text-align:center;padding:5px 0'>Room Type</th>");
                sb.Append("<th style='background-color:#1592B1;font-family:Trebuchet MS, Arial;font-size:12px;color:#FFFFFF;font-weight:bold;text-align:center;padding:5px 0'>Board Basis</th>");
                sb.Append("<th style='background-color:#1592B1;font-family:Trebuchet MS, Arial;font-size:12px;color:#FFFFFF;font-weight:bold;text-align:center;padding:5px 0'>Adult(s)</th>");
                sb.Append("<th style='background-color:#1592B1;font-family:Trebuchet MS, Arial;font-size:12px;color:#FFFFFF;font-weight:bold;text-align:center;padding:5px 0'>Child(ren)</th>");
                sb.Append("<th style='background-color:#1592B1;font-family:Trebuchet MS, Arial;font-size:12px;color:#FFFFFF;font-weight:bold;text-align:center;padding:5px 0'>Guest(s) Name</th>");
                sb.Append("<th style='background-color:#1592B1;font-family:Trebuchet MS, Arial;font-size:12px;color:#FFFFFF;font-weight:bold;text-align:center;padding:5px 0'>Total</th>");
                sb.Append("</tr>");
                // One table row per requested room. Each row's Total shows the full accommodation
                // price, not a per-room share.
                foreach (RoomInfo roomInfo in BookingRQ.Rooms)
                {
                    sb.Append("<tr>");
                    sb.Append("<td style='width:160px;background-color:#fafdff;font-family:Arial,Helvetica,sans-serif;font-size:11px;color:#000;font-weight:normal;text-align:center;padding:7px 0'>" + textInfo.ToTitleCase(roomInfo.RoomType) + "</td>");
                    // A null board basis gives an empty cell instead of the text 'null'.
                    if (roomInfo.BoardBasis != null)
                        sb.Append("<td style='width:160px;background-color:#fafdff;font-family:Arial,Helvetica,sans-serif;font-size:11px;color:#000;font-weight:normal;text-align:center;padding:7px 0'> " + roomInfo.BoardBasis + "</td>");
                    else
                        sb.Append("<td style='width:160px;background-color:#fafdff;font-family:Arial,Helvetica,sans-serif;font-size:11px;color:#000;font-weight:normal;text-align:center;padding:7px 0'></td>");
                    sb.Append("<td style='width:100px;background-color:#fafdff;font-family:Arial,Helvetica,sans-serif;font-size:11px;color:#000;font-weight:normal;text-align:center;padding:7px 0'>" + roomInfo.TotalAdult + "</td>");
                    sb.Append("<td style='width:100px;background-color:#fafdff;font-family:Arial,Helvetica,sans-serif;font-size:11px;color:#000;font-weight:normal;text-align:center;padding:7px 0'>" + roomInfo.TotalChild + "</td>");
                    sb.Append("<td style='width:100px;background-color:#fafdff;font-family:Arial,Helvetica,sans-serif;font-size:11px;color:#000;font-weight:normal;text-align:center;padding:7px 0'>" + textInfo.ToTitleCase(roomInfo.Adults[0].Title + " " + roomInfo.Adults[0].FirstName + " " + roomInfo.Adults[0].LastName) + "</td>");
                    sb.Append("<td style='width:120px;background-color:#fafdff;font-family:Arial,Helvetica,sans-serif;font-size:11px;color:#000;font-weight:normal;text-align:center;padding:7px 0'>" + BookingRQ.GeneralInfo.RequestedCurrency.Trim() + " " + BookingRQ.Accommodation.TotalPrice + "</td>");
                    sb.Append("</tr>");
                }
                sb.Append("</tbody>");
                sb.Append("</table>");
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("</table>");
                sb.Append("</td>");
                sb.Append("</tr>");

                sb.Append("<tr>");
                sb.Append("<td align='left'>");
                sb.Append("<table width='100%' cellpadding='2' cellspacing='3' border='0'>");
                sb.Append("<tr>");
                sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px;color:#ba2d24;padding:8px 7px 5px'>Cancelling or Amending Booking");
                sb.Append("</td>");
                sb.Append("</tr>");
                // The cancellation lines appear only when a room type was matched and it has a
                // policy.
                if (roomType != null && roomType.CancelPolicies != null)
                {
                    sb.Append("<tr>");
                    sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:normal;font-size:12px;color:#03060d;padding:5px 7px;line-height:16px'>* No charges apply if cancelled or amended before ");
                    // A free first penalty shows its end date as the last free day. A charged
                    // first penalty shows its start date.
                    if (roomType.CancelPolicies.CancelPenalties[0].AmountPercent.Amount == 0)
                    {
                        sb.Append(Convert.ToDateTime(roomType.CancelPolicies.CancelPenalties[0].End).ToString("dddd,dd MMMM yyyy") + "<br />");
                    }
                    else
                    {
                        sb.Append(Convert.ToDateTime(roomType.CancelPolicies.CancelPenalties[0].Start).ToString("dddd,dd MMMM yyyy") + "<br />");
                    }
                    // Only the second penalty is described in detail, by its basis type. Any
                    // penalties after it are not shown.
                    if (roomType.CancelPolicies.CancelPenalties.Count() > 1)
                    {
                        sb.Append("* A cancellation charge of ");
                        if (roomType.CancelPolicies.CancelPenalties[1].AmountPercent.BasisType == AmountPercentTypeBasisType.FIXED)
                            sb.Append(BookingRQ.GeneralInfo.RequestedCurrency.Trim() + " " + roomType.CancelPolicies.CancelPenalties[1].AmountPercent.Amount.ToString());
                        else if (roomType.CancelPolicies.CancelPenalties[1].AmountPercent.BasisType == AmountPercentTypeBasisType.PERCENT)
                            sb.Append(roomType.CancelPolicies.CancelPenalties[1].AmountPercent.Percent.ToString() + "%");
                        else if (roomType.CancelPolicies.CancelPenalties[1].AmountPercent.BasisType == AmountPercentTypeBasisType.NIGHTS)
                            sb.Append(roomType.CancelPolicies.CancelPenalties[1].AmountPercent.NmbrOfNights.ToString() + " night(s)");
                        sb.Append(" applies there after.");
                    }
                    sb.Append("</td>");
                    sb.Append("</tr>");
                }
                sb.Append("<tr>");
                sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px;color:#163265;padding:5px 7px'>Remarks");
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("<tr>");
                sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:normal;font-size:12px;color:#03060d;padding:5px 7px;line-height:16px'>");
                // This comparison is case-sensitive, unlike the Fail check above, so only exactly
                // 'Fail' omits the confirmation sentence.
                if (BookingRS.Status != "Fail")
                    sb.Append("* Please note that the booking has been confirmed, and the Guest's name would appear on the hotel's inventory closer to the arrival.<br />");
                sb.Append("* Should you have any question please contact your regional sales office or email us at <span style='color:#2e56ba;font-weight:bold'>customerservices@globetrot.example</span> quoting the Booking References.");
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("</table>");
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("</table>");

                // A second table repeats the booking id and total amount below the main details.
                sb.Append("<table width='950' cellpadding='0' cellspacing='0' border='0' style='margin-top:7px;border:1px solid #19499c'>");
                sb.Append("<tr>");
                sb.Append("<td align='left' style='padding:7px 0'>");
                sb.Append("<table width='100%' cellpadding='2' cellspacing='3' border='0'>");
                sb.Append("<tr>");
                sb.Append("<td align='left' width='120' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px;color:#03060d;padding:5px 7px'>Booking ID:</td>");
                sb.Append("<td align='left' width='520' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px;color:#1c70b8;padding:5px 7px'>");
                sb.Append(BookingRS.FileBookingId);
                sb.Append("</td>");
                sb.Append("<td align='left' width='120' style='font-family:Arial, Helvetica, sans-serif; font-weight:bold;font-size:14px;color:#03060d;padding:5px 7px'>Total Amount:</td>");
                sb.Append("<td align='left' style='font-family:Arial, Helvetica, sans-serif;font-weight:bold;font-size:14px;color:#1c70b8;padding:5px 7px'>");
                sb.Append(BookingRQ.GeneralInfo.RequestedCurrency.Trim() + " " + BookingRQ.Accommodation.TotalPrice.ToString());
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("</table>");
                sb.Append("</td>");
                sb.Append("</tr>");
                sb.Append("</table>");

                MyHubServiceClient zallanex = new MyHubServiceClient();
                // Sent to the agent's e-mail address with 'BookingCreation' as the first argument
                // and the file booking id in the subject.
                string res = zallanex.SendEmail("<service-user>", "<service-password>", "BookingCreation", "Booking Id - " + BookingRS.FileBookingId + " (globetrot.example)", sb.ToString(), BookingRQ.Agent.Email, "", "api.team@vendor.example");
                zallanex.Close();
                // Only the exact word 'success', ignoring letter case, counts as sent.
                if (res.ToLower() == "success")
                    return true;
            }
            catch (Exception ex)
            {
                // Exceptions are logged under a custom event name instead of the Exception event
                // type.
                Core.Audit.Add(BookingRQ.TraceId, "BooingConfirmation", ex.Message, ex.ToString(), "", false, "", "", 0, 0);
            }
            return false;
        }

        /// <summary>
        /// Sends a short cancellation notice to the agent and returns true if the hub replies
        /// 'success'. It has no try block, so failures reach Cancel's catch.
        /// </summary>
        private bool CancelConfirmation(HotelCancelRQRS CancelRQ)
        {

            StringBuilder sb = new StringBuilder();

            // The greeting uses the agent's title, names and agency name as they are, without
            // trimming or title-casing.
            sb.Append("Dear " + CancelRQ.Agent.Title + " " + CancelRQ.Agent.FirstName + " " + CancelRQ.Agent.LastName + "(" + CancelRQ.Agent.AgencyName + "),");
            sb.Append("<br/><br/>");
            sb.Append("Following booking has been successfully cancelled:");
            sb.Append("<br/><br/>");
            sb.Append("Booking Id   : " + CancelRQ.FileBookingId);
            sb.Append("<br/><br/><br/>");
            sb.Append("Many Thanks & Regards");
            sb.Append("<br/><br/><br/>");
            sb.Append("<b>Globetrot Travel</b>");
            sb.Append("<br/>");
            sb.Append("Customer Services  Team");

            MyHubServiceClient zallanex = new MyHubServiceClient();
            // Uses the same 'BookingCreation' argument as the booking e-mail, with the cancelled
            // file booking id in the subject.
            string res = zallanex.SendEmail("<service-user>", "<service-password>", "BookingCreation", "Booking Id - : " + CancelRQ.FileBookingId + " Cancelled ( globetrot.example )", sb.ToString(), CancelRQ.Agent.Email, string.Empty, string.Empty);
            zallanex.Close();
            if (res.ToLower() == "success")
                return true;

            return false;
        }

        /// <summary>
        /// Decides whether the booking may go ahead on credit. As a side effect, it sets
        /// Agent.IsAPIUser from the request's Identity.
        /// </summary>
        private bool checkCreditLimit(HotelBookRQ BookingRQ)
        {
            // Any Identity other than the fixed key value marks the agent as an API user.
            if (BookingRQ.Identity != "<identity-key>")
                BookingRQ.Agent.IsAPIUser = true;
            else
                BookingRQ.Agent.IsAPIUser = false;

            // API users need a credit limit of at least the total price. Other users pass with
            // payment status 1, or with status 2 and enough credit. For example, a non-API user
            // with status 2, a limit of 500 and a price of 450 passes, but fails at a price of
            // 600. Non-API users need ZALLANEXInfo set.
            if ((BookingRQ.Agent.IsAPIUser && BookingRQ.Agent.CreditLimit >= BookingRQ.Accommodation.TotalPrice) || (!BookingRQ.Agent.IsAPIUser && (BookingRQ.ZALLANEXInfo.PaymentStatusId == 1 || ((BookingRQ.ZALLANEXInfo.PaymentStatusId == 2) && (BookingRQ.Agent.CreditLimit >= BookingRQ.Accommodation.TotalPrice)))))
                return true;

            return false;
        }

        /// <summary>
        /// Compares a count with the number of rooms in the search request stored under the same
        /// trace id. Exceptions are rethrown to the caller.
        /// </summary>
        private bool CheckRQ(string type, string traceid, int count)
        {
            try
            {
                if (DateTime.Now.Hour == 24)
                { Core.Audit.Deletefile(); }
                else
                {
                    String ReqType = string.Empty;
                    // Both the rate check and booking types map to the stored search request. Any
                    // other type leaves ReqType empty, matches no case and returns false.
                    if (type == "CheckRatesRQ")
                        ReqType = "HotelSearchRQ";
                    else if (type == "HotelBookRQ")
                        ReqType = "HotelSearchRQ";

                    // Reads the entry that ProcessRequest saved for searches under
                    // CommonRQ/<traceId>_HotelSearchRQ.
                    string data = Core.Audit.FetchHotelXml("CommonRQ/" + traceid + "_" + ReqType, "");
                    switch (ReqType)
                    {
                        case "HotelSearchRQ":
                            HotelSearchRQ SearchRequest = Core.Common.Deserialize<HotelSearchRQ>(data);
                            // True when the room counts agree. For example, a search for 2 rooms
                            // and a count of 2 gives true.
                            if (SearchRequest.Request.Rooms.Count() == count)
                                return true;
                            break;
                        case "CheckRatesRQ":
                            CheckRatesRQ CheckRequest = Core.Common.Deserialize<CheckRatesRQ>(data);
                            if (CheckRequest.Rooms.Count() == count)
                                return true;
                            break;
                        case "HotelBookRQ":
                            HotelBookRQ BookRequest = Core.Common.Deserialize<HotelBookRQ>(data);
                            if (BookRequest.Rooms.Count() == count)
                                return true;
                            break;
                    }
                    // Reached when the counts differ or no case matched.
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }
    }
}
