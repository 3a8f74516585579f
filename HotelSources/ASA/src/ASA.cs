/*
 * Connects the booking engine to one hotel supplier over HTTP-posted XML. It builds availability,
 * booking and cancellation requests, sends them through GetSupplierRS, and turns the replies into
 * HotelSearchRS, HotelRoomRS, HotelBookRS and HotelCancelRQRS objects. Search stores its raw
 * request and reply through Audit.SaveXml under keys built from the trace id. Search_Filter, Price
 * and GetBookingRQ later read those stored documents back by the same key, so a search must come
 * first for any trace id. Every public entry point loads credentials and sets the trace id; the
 * private helpers then read those instance fields together with the stored search request and the
 * conversion rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Threading.Tasks;
using System.Net;
using HotelBookingEngine;
using System.Configuration;
using Core;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;


namespace HotelSources
{
    /// <summary>
    /// Each public entry point sets the instance fields it needs before calling the private
    /// helpers, so an instance carries state from one call to the next.
    /// </summary>
    public class ASA : IHotel
    {
        #region Variable Declaration
        /// <summary>
        /// Filled by reference in getCredentials. The request builders write both values into every
        /// outgoing document.
        /// </summary>
        public string _userName = string.Empty;
        /// <summary>
        /// MaskCredentials uses this value to hide the password element before any request is
        /// stored or logged. While it is empty, requests are stored as they are.
        /// </summary>
        public string _password = string.Empty;
        /// <summary>
        /// Static, so it is read once for the whole process. The app setting wins when present;
        /// otherwise the built-in endpoint is used.
        /// </summary>
        public static string HotelActionURL = ConfigurationManager.AppSettings["ASAUrl"] ?? "http://xml1.asalondon.co.uk:8080/iComNXLive/servlet/conn";
        /// <summary>
        /// Set by Search and Price. GetSearchRQ, GetSearchRS, GetRoomRS and GetCancellationDate
        /// read it without checking it, so those helpers need one of these two entry points to have
        /// run first on this instance.
        /// </summary>
        HotelSearchRQ _searchRequest = null;
        /// <summary>
        /// Part of every stored XML key and every audit entry. A search and the later price or book
        /// call only find each other's stored documents when they use the same trace id.
        /// </summary>
        private string traceid = string.Empty;
        /// <summary>
        /// Starts at 1, which leaves amounts unchanged. GetSearchRS and GetRoomRS replace it with
        /// the GBP conversion factor when another currency is requested, and the new value stays on
        /// the instance for later calls.
        /// </summary>
        decimal ConversionRate = 1;
        #endregion

        public ASA()
            : base()
        {
        }

        /// <summary>
        /// Adds this supplier's hotels to the response passed in by reference. Errors are logged
        /// rather than thrown, so the caller always gets the response back, possibly unchanged.
        /// </summary>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {
                // Without credentials nothing is sent, and only a "Credentials Not Found" audit
                // entry is written.
                if (this.getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    #region Variable Declaration

                    string search_rq = string.Empty, searchRS = string.Empty;
                    int SupplierCount = 0, ParseCount = 0;
             

                    _searchRequest = pSearchRequest;
                    this.traceid = this._searchRequest.TraceId;

                    #endregion

                    #region Search Request Response

                    // A search with no meal type queries the supplier live. A search with a meal
                    // type goes to Search_Filter, which re-parses the reply stored by the earlier
                    // live search under the same trace id.
                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType))
                    {
                        #region Generation Of Search Request
                        try
                        {
                            // A comma in the city code means several supplier city codes. Each one
                            // gets its own request, and all of them run in parallel.
                            if (pSearchRequest.Request.HotelCity.ASACode.Contains(","))
                            {
                                string ResponseXml = string.Empty, RequestXml = string.Empty;
                                HotelSearchRS response_multi = new HotelSearchRS();
                                response_multi.HotelStays = new List<HotelStay>();
                                response_multi.Filter = response.Filter;
                                // Every parallel branch appends to the same strings, the same
                                // response_multi and the same counters. This lock keeps those
                                // updates one at a time.
                                object syncRoot = new object();
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.ASACode.Split(','), (CityCode) =>
                                {
                                    // The request for each city runs outside the lock, so the
                                    // network calls overlap and only the merging is serialised.
                                    string city_rq = GetSearchRQ(CityCode);
                                    string city_rs = string.Empty;
                                    if (GetSupplierRS(city_rq, ref city_rs))
                                    {
                                        lock (syncRoot)
                                        {
                                            // The XML declaration is removed so the requests can
                                            // be joined under one HotelRequests root. GetBookingRQ
                                            // later reads that root from storage.
                                            RequestXml += city_rq.Replace("<?xml version='1.0'?>", "");
                                            ResponseXml += city_rs;
                                            // GetSearchRS also drops duplicate supplier ids, but
                                            // only within one reply, so the same hotel coming back
                                            // from two cities can appear twice.
                                            GetSearchRS(city_rs, ref response_multi, ref SupplierCount, ref ParseCount);
                                        }
                                    }
                                    else
                                    {

                                        // A failed city is stored under a key that also contains
                                        // the city code, so it never overwrites the combined
                                        // documents stored under the plain trace id.
                                        Audit.SaveXml("ASA/Search/RQ_" + CityCode + traceid, MaskCredentials(city_rq), "");
                                        Audit.SaveXml("ASA/Search/RS_" + CityCode + traceid, city_rs, "");
                                        Audit.Add(this.traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "ASA", false, MaskCredentials(city_rq), city_rs, 0, 0);
                                    }
                                });
                                // The combined request and reply are stored only when at least one
                                // hotel was parsed. If every city returned nothing, no RS document
                                // exists for Search_Filter or Price to read.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    Audit.SaveXml("ASA/Search/RQ_" + traceid, "<HotelRequests>" + MaskCredentials(RequestXml) + "</HotelRequests>", "");
                                    Audit.SaveXml("ASA/Search/RS_" + traceid, "<HotelResults>" + ResponseXml + "</HotelResults>", "");
                                    // Concatenation keeps any stays already in the caller's
                                    // response and adds this supplier's stays after them.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();
                                    Audit.Add(this.traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "ASA", true, "<HotelRequests>" + MaskCredentials(RequestXml) + "</HotelRequests>", "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, ParseCount);
                                }

                            }
                            else
                            {
                                //Generation of Search Request
                                search_rq = GetSearchRQ("");
                                // The single-city request is stored with the password masked.
                                // GetBookingRQ reads it back later to get the room types of each
                                // room.
                                Audit.SaveXml("ASA/Search/RQ_" + traceid, MaskCredentials(search_rq), "");
                            }
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(this.traceid, EventType.Search.ToString(), "error while generating search request: " + "Exception- " + ex.Message, ex.ToString(), "ASA", false, "", "", 0, 0);
                        }
                        #endregion

                        #region Parsing Of Search Response
                        // The order of the conditions matters: the supplier is called only for a
                        // single city and only if a request was actually built. The multi-city
                        // branch has already done its own calls and logging.
                        if (!pSearchRequest.Request.HotelCity.ASACode.Contains(",") && search_rq != string.Empty && GetSupplierRS(search_rq, ref searchRS))
                        {
                            try
                            {

                                // The reply is wrapped in a HotelResults root before it is stored.
                                // GetRoomRS looks for HotelResults/Reply/OptionInfoReply, so the
                                // stored form must keep this wrapper.
                                Audit.SaveXml("ASA/Search/RS_" + traceid, "<HotelResults>" + searchRS + "</HotelResults>", "");
                                GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                                Audit.Add(this.traceid, EventType.Search.ToString(), "successfull supplier interation", string.Empty, "ASA", true, MaskCredentials(search_rq), searchRS, SupplierCount, ParseCount);

                            }
                            catch (Exception ex)
                            {
                                Audit.Add(this.traceid, EventType.Search.ToString(), "exception while parsing response: " + "Exception- " + ex.Message, ex.ToString(), "ASA", false, MaskCredentials(search_rq), "", 0, 0);
                            }
                        }
                        else
                        {
                            // Failure is logged here only for the single-city path. The multi-city
                            // path has already logged each failed city inside its loop.
                            if (!pSearchRequest.Request.HotelCity.ASACode.Contains(","))
                            {
                                Audit.SaveXml("ASA/Search/RS_" + traceid, searchRS, "");
                                Audit.Add(this.traceid, EventType.Search.ToString(), "supplier interation failed", string.Empty, "ASA", false, MaskCredentials(search_rq), searchRS, 0, 0);
                            }
                        }
                        #endregion
                    }
                    else //APPLYING MEAL-TYPE-FILTER ON RS DATA
                    {
                        // The filter pass re-parses the stored reply instead of querying again. It
                        // uses the trace id set just above.
                        Search_Filter(ref response);
                    }

                    #endregion
                }
                else Audit.Add(this.traceid, EventType.Search.ToString(), "Credentials Not Found", string.Empty, "ASA", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                Audit.Add(this.traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "ASA", false, "", "", 0, 0);
            }
        }

        //ASA FILTER CHANGES
        public void Search_Filter(ref HotelSearchRS response)
        {
            try
            {
                string searchRS = string.Empty;

                //Getting RS from Exiting RS Xml
                try
                {
                    int SupplierCount = 0, ParseCount = 0;
                    // If Search never stored a reply for this trace id, whatever FetchHotelXml
                    // returns goes straight to GetSearchRS. Any parse error is logged in the catch
                    // below together with the serialized request.
                    searchRS = Audit.FetchHotelXml("ASA/Search/RS_" + traceid, "");
                    GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                }
                catch (Exception ex)
                {
                    Audit.Add(this.traceid, EventType.Search.ToString(), "exception while applying mealtype filter: " + "Exception- " + ex.Message, ex.ToString(), "ASA", false, Core.Common.Serialize<HotelSearchRQ>(_searchRequest), "", 0, 0);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(this.traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "ASA", false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// Returns the serialized HotelRoomRS with all room options for the hotel in HotelId, or an
        /// empty string when credentials or parsing fail.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            string roomPriceRS = string.Empty;

            // When credentials are missing, this returns an empty string and writes only an audit
            // entry.
            if (this.getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                #region Variable Declaration

                string price_rq = string.Empty, response_RS = string.Empty;

                this._searchRequest = pSearchRequest;
                this.traceid = pSearchRequest.TraceId;

                #endregion
                
                #region Generation Of Price Request
                try
                {
                    // The stored search reply is reused when it exists. A new availability request
                    // is built only when none is found.
                    response_RS = Audit.FetchHotelXml("ASA/Search/RS_" + traceid, "");
                    //When Session Is Not Present Or Expiry
                    if (response_RS == "")
                    {
                        // GetSearchRQ reads _searchRequest, which was set just above, so with
                        // EchoToken "PRICE" it asks for the single hotel named in HotelRef.
                        price_rq = GetSearchRQ("");
                        Audit.SaveXml("ASA/Rooms/RQ_" + traceid, MaskCredentials(price_rq), "");
                    }
                }
                catch (Exception ex)
                {
                    Audit.Add(this.traceid, EventType.RoomBook.ToString(), "error while generating search request: " + "Exception- " + ex.Message, ex.ToString(), "ASA", false, "", "", 0, 0);
                }
                #endregion
                
                #region Parsing Of Price Response
                // A stored reply skips the network call. Otherwise a rebuilt request must exist
                // and GetSupplierRS must succeed, and the short-circuit order keeps the call from
                // running with an empty request.
                if (response_RS != "" || (price_rq != "" && GetSupplierRS(price_rq, ref response_RS)))
                {
                    try
                    {
                        // Only a freshly fetched reply gets the HotelResults wrapper and is
                        // stored. A stored reply already has that wrapper and is left as it is.
                        if (!string.IsNullOrEmpty(price_rq))
                        {
                            response_RS = "<HotelResults>" + response_RS + "</HotelResults>";
                            Audit.SaveXml("ASA/Search/RS_" + traceid, response_RS, "");
                        }
                        // GetRoomRS splits HotelId on '|'. Segment 0 is the static hotel id,
                        // segment 1 is the supplier id, and an optional segment 2 is the meal
                        // type, which is the same shape GetSearchRS gives HotelCode.
                        roomPriceRS = GetRoomRS(response_RS, HotelId);
                        Audit.SaveXml("Rooms/ParseRS_" + this.traceid + "_" + HotelSource.ASA, roomPriceRS, "");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(this.traceid, EventType.RoomBook.ToString(), "exception while parsing response: " + "Exception- " + ex.Message, ex.ToString(), "ASA", false, MaskCredentials(price_rq), "", 0, 0);
                    }

                }
                else
                    Audit.Add(this.traceid, EventType.RoomBook.ToString(), "exception while supplier interation", string.Empty, "ASA", false, MaskCredentials(price_rq), response_RS, 0, 0);
                #endregion
            }
            else Audit.Add(this.traceid, EventType.RoomBook.ToString(), "Credentials Not Found", string.Empty, "ASA", false, "", "", 0, 0);
            return roomPriceRS;
        }
        
        #region Search Functions

        /// <summary>
        /// Builds one availability request. With CityCode empty, the code comes from the search
        /// request; the multi-city search passes each city code in turn.
        /// </summary>
        private string GetSearchRQ(string CityCode = "")
        {
            /*********************
            *ASA is having the concept of Meal Type on Property Level.
            *Means if in GRN two properties are present at the same time having but at different meal basis then ASA is giving those properties again and again
            *on the basis of meal type so filtering is very difficult and here in request we cannot pass the meal basis
            * Here we need to solve than get all properties and on the basis of meal chcek in respopnse and then bind.
            **********************/

            DateTime chkin = Convert.ToDateTime(_searchRequest.Request.StayDateRange.Start.ToString("yyyy-MM-dd"));
            // Check-out is moved back one day, so nightcount is one less than the number of
            // nights. For a stay with check-out three days after check-in, nightcount is 2.
            DateTime chkout = Convert.ToDateTime(_searchRequest.Request.StayDateRange.End.ToString("yyyy-MM-dd"));
            chkout = chkout.AddDays(-1);

            double nightcount = (chkout - chkin).TotalDays;

            StringBuilder requestBody = new StringBuilder();
            requestBody.Append("<?xml version='1.0'?>");
            requestBody.Append("<Request>");
            requestBody.Append("<OptionInfoRequest>");
            requestBody.Append("<AgentID>" + _userName + "</AgentID>");
            requestBody.Append("<Password>" + _password + "</Password>");
            // For a price call, the option code is segment 1 of the pipe-split HotelRef id. When a
            // hotel reference is present but this is not a price call, it is segment 1 of the
            // comma-split ASAHC. Otherwise it is the city code with "AC" and fixed filler
            // characters added.
            if (_searchRequest.EchoToken.ToUpper() == "PRICE" || (_searchRequest.Request.HotelRef != null && !string.IsNullOrEmpty(_searchRequest.Request.HotelRef.HotelId)))
                requestBody.Append("<Opt>" + (_searchRequest.EchoToken.ToUpper() == "PRICE" ? _searchRequest.Request.HotelRef.HotelId.Split('|')[1] : _searchRequest.Request.HotelCity.ASAHC.Split(',')[1]) + "??????</Opt>");
            else
                requestBody.Append("<Opt>" + (_searchRequest.Request.HotelCity.ASACode.Contains(",") ? CityCode : _searchRequest.Request.HotelCity.ASACode) + "AC????????????</Opt>");
            // Literal values from the supplier's request format, copied unchanged into every
            // availability request.
            requestBody.Append("<Info>GSFT</Info>");
            requestBody.Append("<DateFrom>" + _searchRequest.Request.StayDateRange.Start.ToString("yyyy-MM-dd") + "</DateFrom>");
            // DateTo is check-in plus nightcount. In the three-night example it is two days after
            // DateFrom, which is the last night of the stay and not the departure day.
            requestBody.Append("<DateTo>" + Convert.ToDateTime(_searchRequest.Request.StayDateRange.Start.ToString("yyyy-MM-dd")).AddDays(nightcount).ToString("yyyy-MM-dd") + "</DateTo>");
            requestBody.Append("<RateConvert>Y</RateConvert>");
            requestBody.Append("<MinimumAvailability>OK</MinimumAvailability>");
            requestBody.Append("<RoomConfigs>");
            // One RoomConfig is written for each requested room, in the same order. GetBookingRQ
            // later matches booked rooms to these by position.
            foreach (RoomStayCandidatesType R in _searchRequest.Request.Rooms)
            {
                // Pax code "10" gives the adult count and "8" gives the child count. The Adults
                // element is required, and the Children element is written only when a child entry
                // exists.
                GuestCountType adult = R.GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault();
                GuestCountType child = R.GuestCounts.Where(c => c.PaxCode == "8").FirstOrDefault();

                requestBody.Append("<RoomConfig>");
                requestBody.Append("<Adults>" + adult.Count + "</Adults>");
                if (child != null) requestBody.Append("<Children>" + child.Count + "</Children>");
                // The supplier room type depends only on the adult count: 1 gives SG, 2 gives DB,
                // 3 gives TR, and 4 or more gives QD. For example, a room with 2 adults and 1
                // child is sent as DB.
                switch (Convert.ToInt32(adult.Count))
                {
                    case 1: requestBody.Append("<RoomType>SG</RoomType>"); break;
                    case 2: requestBody.Append("<RoomType>DB</RoomType>"); break;
                    case 3: requestBody.Append("<RoomType>TR</RoomType>"); break;
                    case 4: requestBody.Append("<RoomType>QD</RoomType>"); break;
                    default: requestBody.Append("<RoomType>QD</RoomType>"); break;
                }
                requestBody.Append("</RoomConfig>");
            }
            requestBody.Append("</RoomConfigs>");
            requestBody.Append("</OptionInfoRequest>");
            requestBody.Append("</Request>");
            return requestBody.ToString();
        }
        /// <summary>
        /// Turns one availability reply into HotelStay entries and adds to the running counters.
        /// SupplierCount counts every Option element, and ParseCount counts each stay that ends up
        /// with a positive price.
        /// </summary>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {
            try
            {
                XmlDocument loHotelSearchRS = new XmlDocument();
                // With no resolver set, loading the document does not fetch any external DTD or
                // entity.
                loHotelSearchRS.XmlResolver = null;
                loHotelSearchRS.LoadXml((searchRS));
                XmlNode HotelNode = loHotelSearchRS.SelectSingleNode("//Reply/OptionInfoReply");
                if (HotelNode != null)
                {
                    #region Hotel List
                    List<string> lstHotelCodes = new List<string>();

                    List<string> lstRoomType = new List<string>();
                    // Gets the GBP conversion factor from the request's conversion list when the
                    // requested currency is not GBP.
                    if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP")
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;

                    // The static hotel data for the country is loaded once and cached on the
                    // search request, so later replies, including every city in a parallel search,
                    // reuse it.
                    if (_searchRequest.dsHotelData == null)
                    {
                        // Getting HotelStaticData
                        HotelStaticData objHotelDetail = new HotelStaticData();
                        objHotelDetail.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                        _searchRequest.dsHotelData = objHotelDetail.GetHotelDetail();
                    }

                    decimal minTml = 0;
                    int roomCount = 1;
                    decimal CurrentPrice = 0;
                    string boardType = string.Empty, bedType = string.Empty;

                    // GetElementsByTagName finds Option elements anywhere in the document, so a
                    // wrapped reply that holds several Reply elements is read in full.
                    XmlNodeList HotelList = loHotelSearchRS.GetElementsByTagName("Option");
                    SupplierCount = SupplierCount + HotelList.Count;
                    foreach (XmlNode Hotel in HotelList)
                    {
                        #region Hotel Search Response
                        // The first Option for each supplier id builds the stay, and later Options
                        // with the same id are skipped. The inner loop below still reads all of
                        // them for board bases and the lowest price.
                        if (lstHotelCodes != null)
                        {
                            if (lstHotelCodes.Contains(Hotel.SelectSingleNode("OptGeneral/SupplierId").InnerText))
                            { continue; }
                            lstHotelCodes.Add(Hotel.SelectSingleNode("OptGeneral/SupplierId").InnerText);
                        }
                        HotelStay propStay = new HotelStay();
                        propStay.SourceId = (int)HotelSource.ASA;
                        propStay.BasicPropertyInfo = new BasicPropertyInfoType();

                        HotelNode = Hotel.SelectSingleNode("OptGeneral/MoreInformationURL");
                        // The text after '?' in the information URL becomes the provisional hotel
                        // code. GetCommonHotelInfo uses that code to attach static data to the
                        // stay.
                        if (HotelNode != null) propStay.BasicPropertyInfo.HotelCode = HotelNode.InnerText.Split('?')[1];
                        #region Common Hotel Sarching Info
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, "ASA", ref response, ref propStay);
                        #endregion
                        
                        // Segment 1 of the code is replaced with the supplier id. The meal type is
                        // then added as segment 2, which gives the id|supplierId|meal shape that
                        // GetRoomRS splits.
                        propStay.BasicPropertyInfo.HotelCode = propStay.BasicPropertyInfo.HotelCode.Replace(propStay.BasicPropertyInfo.HotelCode.Split('|')[1], Hotel.SelectSingleNode("OptGeneral/SupplierId").InnerText);
                        propStay.BasicPropertyInfo.HotelCode += !string.IsNullOrEmpty(_searchRequest.Request.MealType) ? "|" + _searchRequest.Request.MealType : "";
                        HotelNode = Hotel.SelectSingleNode("OptGeneral/SupplierName");
                        if (HotelNode != null && string.IsNullOrEmpty(propStay.BasicPropertyInfo.HotelName))
                        { propStay.BasicPropertyInfo.HotelName = HotelNode.InnerText; }


                        HotelNode = Hotel.SelectSingleNode("OptGeneral/ClassDescription");
                        if (HotelNode != null && string.IsNullOrEmpty(propStay.BasicPropertyInfo.StarRating))
                        {
                            // getstar keeps the first run of digits in the class text. New ratings
                            // are added to the response's comma-separated rating filter only when
                            // the filter string does not already contain them.
                            propStay.BasicPropertyInfo.StarRating = HotelProperty.GetStarRating(getstar(HotelNode.InnerText));
                            //State Rating for filter
                            if (response.Filter.HotelRating == null || !response.Filter.HotelRating.Contains(propStay.BasicPropertyInfo.StarRating))
                                response.Filter.HotelRating += (!string.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + propStay.BasicPropertyInfo.StarRating;
                        }

                        HotelNode = Hotel.SelectSingleNode("OptGeneral/Address1");
                        // The supplier address is used only when the static data did not supply
                        // one. Address3 becomes the city and Address4 the country.
                        if (HotelNode != null && (propStay.BasicPropertyInfo.Address == null || propStay.BasicPropertyInfo.Address.AddressLines == null))
                        {
                            propStay.BasicPropertyInfo.Address = new AddressType();
                            propStay.BasicPropertyInfo.Address.AddressLines = new String[1];
                            propStay.BasicPropertyInfo.Address.AddressLines[0] = Hotel.SelectSingleNode("OptGeneral/Address1").InnerText;
                            if (Hotel.SelectSingleNode("OptGeneral/Address3") != null)
                                propStay.BasicPropertyInfo.Address.CityName = Hotel.SelectSingleNode("OptGeneral/Address3").InnerText;
                            if (Hotel.SelectSingleNode("OptGeneral/Address4") != null)
                                propStay.BasicPropertyInfo.Address.Country = Hotel.SelectSingleNode("OptGeneral/Address4").InnerText;
                        }
                        if (Hotel.SelectSingleNode("OptionNotes/OptionNote") != null)
                        { 
                            if(string.IsNullOrEmpty(propStay.BasicPropertyInfo.HotelDescription))
                            {
                                // Only ENQ notes with text are added to the description, and only
                                // when the static data left it empty.
                                foreach (XmlNode Hotelnode in Hotel.SelectNodes("OptionNotes/OptionNote"))
                                {
                                    if (Hotelnode.SelectSingleNode("NoteCategory").InnerText == "ENQ" && !string.IsNullOrEmpty(Hotelnode.SelectSingleNode("NoteText").InnerText))
                                        propStay.BasicPropertyInfo.HotelDescription += "Description:-" + Hotelnode.SelectSingleNode("NoteText").InnerText + "<br/>";
                                }
                            }
                        }
                        // The per-hotel accumulators are reset here because they are declared
                        // outside the hotel loop.
                        minTml = 0; roomCount = 1; CurrentPrice = 0; boardType = ""; bedType = "";
                        DateTime CxlDate = new DateTime();
                        // Holds one flag for each requested room. The meal-filter path below adds
                        // the stay only when every flag has been set by a priced option.
                        Boolean[] isProperty = new Boolean[_searchRequest.Request.Rooms.Count()];
                        XmlNodeList HotelAmountTotal = loHotelSearchRS.SelectNodes("//Reply/OptionInfoReply/Option/OptGeneral/SupplierId[.=" + Hotel.SelectSingleNode("OptGeneral/SupplierId").InnerText + "]");
                        for (int i = HotelAmountTotal.Count; i <= HotelAmountTotal.Count; i++)
                        {
                            // Every OptGeneral in the whole reply is scanned. Those whose supplier
                            // id matches segment 1 of this stay's code count as options of this
                            // hotel.
                            XmlNodeList HotelNodes = loHotelSearchRS.SelectNodes("//Reply/OptionInfoReply/Option/OptGeneral");
                            foreach (XmlNode hotelData in HotelNodes)
                            {
                                if (propStay.BasicPropertyInfo.HotelCode.Split('|')[1] == hotelData.SelectSingleNode("SupplierId").InnerText)
                                {
                                    boardType = MapHotelBoardBasis.GetMappedBoardBasis(hotelData.SelectSingleNode("Description").InnerText);
                                    // With no meal filter, every option counts. Otherwise the
                                    // option's mapped board must appear in the upper-cased,
                                    // comma-split MealType.
                                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(boardType))
                                    {
                                        if (response.Filter.Meals == null || !response.Filter.Meals.Contains(boardType))
                                        {
                                            // Only master board bases go into the response-wide
                                            // meal filter. The per-hotel Meals list below takes
                                            // every mapped board.
                                            if (MapHotelBoardBasis.IsMasterBoardBasis(boardType))
                                            response.Filter.Meals += (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + boardType;
                                          
                                        }
                                        if (propStay.BasicPropertyInfo.Meals == null || !propStay.BasicPropertyInfo.Meals.Contains(boardType))
                                            propStay.BasicPropertyInfo.Meals += (!string.IsNullOrEmpty(propStay.BasicPropertyInfo.Meals) ? "," : "") + boardType;
                                        if (hotelData.ParentNode.SelectSingleNode("OptStayResults/TotalPrice") != null)
                                        {
                                            string TP = string.Empty;
                                            // The larger of TotalPrice and AgentPrice is used. For
                                            // example, TotalPrice 12000 and AgentPrice 11500 give
                                            // TP 12000, which is 120.00 after the division by 100.
                                            if (hotelData.ParentNode.SelectSingleNode("OptStayResults/TotalPrice") != null && Convert.ToDecimal(hotelData.ParentNode.SelectSingleNode("OptStayResults/TotalPrice").InnerText) > Convert.ToDecimal(hotelData.ParentNode.SelectSingleNode("OptStayResults/AgentPrice").InnerText))
                                                TP = hotelData.ParentNode.SelectSingleNode("OptStayResults/TotalPrice").InnerText;
                                            else
                                                TP = hotelData.ParentNode.SelectSingleNode("OptStayResults/AgentPrice").InnerText;
                                            // The cheapest qualifying option wins, and a
                                            // CurrentPrice of 0 means none has been seen yet. The
                                            // winner also supplies the cancellation deadline and
                                            // bedType, and the deadline falls back to now when the
                                            // option has none.
                                            if (CurrentPrice == 0 || CurrentPrice > Convert.ToDecimal(TP) / 100)
                                            {
                                                if (hotelData.ParentNode.SelectSingleNode("OptStayResults/CancelPolicies/CancelPenalty/Deadline/DeadlineDateTime") != null)
                                                    CxlDate = Convert.ToDateTime(hotelData.ParentNode.SelectSingleNode("OptStayResults/CancelPolicies/CancelPenalty/Deadline/DeadlineDateTime").InnerText);
                                                else
                                                    CxlDate = DateTime.Now;
                                                bedType = bedType = MapHotelBoardBasis.GetMappedBoardBasis(hotelData.SelectSingleNode("Description").InnerText);
                                                CurrentPrice = Math.Round(Convert.ToDecimal(TP) / 100, 2);
                                                // An option is priced for every room requested.
                                                for (int r = 0; r < isProperty.Length; r++) isProperty[r] = true;
                                            }
                                        }    
                                    }
                                    roomCount++;
                                }
                            }
                        }
                        if (propStay.BasicPropertyInfo.BedType == null || !propStay.BasicPropertyInfo.BedType.Contains(bedType))
                            propStay.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(propStay.BasicPropertyInfo.BedType) ? "," : "")+bedType;
                        minTml = CurrentPrice;
                        // A hotel whose options were all rejected by the meal filter keeps a price
                        // of 0 and is left out of the response entirely.
                        if (minTml > 0)
                        {
                            propStay.BasicPropertyInfo.CnxPolicy = CancelPolicy.getCnxPolicy(CxlDate, _searchRequest.Agent.PrePaymentDeadline);
                            
                            ParseCount = ParseCount + 1;
                            // The converted amount is rounded to 2 places. With a price of 120.00
                            // and a rate of 1.1, TotalAmount is 132.00.
                            propStay.TotalAmount = Math.Round(minTml * ConversionRate, 2);
                            if (!string.IsNullOrEmpty(_searchRequest.Request.MealType))
                            {

                                // For a meal-filtered search, the stay is added only when no room
                                // flag is still false.
                                List<Boolean> _notisProperty = isProperty.Where(o => !o).ToList();
                                if (_notisProperty.Count() <= 0)
                                {
                                    response.HotelStays.Add(propStay);
                                }
                            }
                            else
                            {
                                response.HotelStays.Add(propStay);
                            }
                        }
                        #endregion                        
                    }                    
                }

                #endregion
            }
            catch (Exception ex)
            {
                Audit.Add(this.traceid, EventType.Search.ToString(), ex.Message, ex.ToString(), "ASA", false, string.Empty, string.Empty, 0, 0);
            }
        }
        #endregion
        /// <summary>
        /// Builds the room list for one hotel from a wrapped search reply. Each Option whose
        /// supplier id matches becomes one RoomsType, and the result is returned serialized. A
        /// reply without the HotelResults root gives a "No Record Found" error document, and an
        /// exception gives an empty string.
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            string hotelPrice = string.Empty;
            try
            {

                #region Declaring Variables
                String[] roomTypeInfo = hotelId.Split('|');
                string MealType = string.Empty;
                // The meal type is read only when the id has a third segment. It is not used
                // further in this method.
                if (hotelId.Split('|').Count() > 2)
                {
                    MealType = !string.IsNullOrEmpty(hotelId.Split('|')[2]) ? hotelId.Split('|')[2] : "";
                }

                HotelRoomRS hotelRoomRS = new HotelRoomRS();
                List<RoomsType> lstRoomsPrice = new List<RoomsType>();
                List<RoomsType> lstRoom = null;
                List<RoomsType> lstpax = new List<RoomsType>();
                BasicAmenity hotelAmenities = new BasicAmenity();
                string otherFacility = string.Empty;
                #endregion

                #region Declaring Variables
                XmlDocument searchDocument = new XmlDocument();
                searchDocument.XmlResolver = null;
                searchDocument.LoadXml(pPriceRS);
                hotelRoomRS.EchoToken = _searchRequest.EchoToken;
                hotelRoomRS.TransactionIdentifier = traceid;
                hotelRoomRS.TimeStamp = DateTime.Now;
                hotelRoomRS.SourceId = (int)HotelSource.ASA;
                Request request = _searchRequest.Request;
                if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP")
                    ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                #endregion
                // The path starts at HotelResults, which is why Search and Price store replies
                // inside that wrapper. A bare Reply document takes the "No Record Found" branch.
                XmlNode HotelSearchResultNode = searchDocument.SelectSingleNode("HotelResults/Reply/OptionInfoReply");
                if (HotelSearchResultNode != null)
                {
                    lstRoom = new List<RoomsType>();
                    foreach (XmlNode hotel1 in searchDocument.SelectNodes("//Option"))
                    {
                        #region HotelNode

                        // Options are matched on supplier id, which is segment 1 of the hotel id
                        // built in GetSearchRS.
                        if (hotel1.SelectSingleNode("OptGeneral/SupplierId").InnerText == roomTypeInfo[1])
                        {
                            #region Hotel Details
                            // When segment 0 holds a static hotel id, static details are fetched
                            // by that id. This repeats for each matching option.
                            if (roomTypeInfo[0] != "")
                            {
                                HotelStaticData objDSHotelDetails = new HotelStaticData();
                                objDSHotelDetails.GTHotelId = roomTypeInfo[0];
                                _searchRequest.dsHotelData = objDSHotelDetails.GetHotelDetailByGTHotelId();
                            }

                            hotelRoomRS.HotelCode = hotel1.SelectSingleNode("OptGeneral/SupplierId").InnerText;
                            // With no static data, a leading '|' is added so the code still has
                            // the two-segment shape used elsewhere.
                            if (_searchRequest.dsHotelData != null)
                                HotelProperty.GetHotelData(ref hotelRoomRS, _searchRequest.dsHotelData, ref hotelAmenities, ref otherFacility);
                            else
                                hotelRoomRS.HotelCode = "|" + hotelRoomRS.HotelCode;
                            HotelSearchResultNode = hotel1.SelectSingleNode("OptGeneral/SupplierName");
                            if (HotelSearchResultNode != null && string.IsNullOrEmpty(hotelRoomRS.HotelName))
                                hotelRoomRS.HotelName = HotelSearchResultNode.InnerText;
                            HotelSearchResultNode = hotel1["OptGeneral"]["ClassDescription"];
                            if (HotelSearchResultNode != null && string.IsNullOrEmpty(hotelRoomRS.StarRating))
                                hotelRoomRS.StarRating = HotelProperty.GetStarRating(getstar(HotelSearchResultNode.InnerText));
                            hotelRoomRS.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                            hotelRoomRS.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                            HotelProperty.GetCityInfo(ref hotelRoomRS, _searchRequest.Request.HotelCity);
                            #endregion

                            #region Room Details
                            RoomsType availableRoom = new RoomsType();
                            List<string> lstRoomTypeInfo = new List<string>();
                            List<string> lstsupplieraName = new List<string>();
                            string roomAdditionalInfo = string.Empty;
                            foreach (XmlNode roomData in hotel1.SelectNodes("OptGeneral"))
                            {
                                availableRoom = new RoomsType();
                                lstRoomTypeInfo = new List<string>();
                                lstsupplieraName = new List<string>();
                                // CXL notes are added as they are. POL notes get line breaks
                                // before "CANCELLATION" and "CONDITION" so each clause starts on a
                                // new line.
                                foreach (XmlNode additionalInfo in hotel1.SelectNodes("OptionNotes/OptionNote"))
                                {
                                    if (additionalInfo.SelectSingleNode("NoteCategory").InnerText == "CXL")
                                        availableRoom.AdditionalDetails += additionalInfo.SelectSingleNode("NoteText").InnerText + "<br/>";
                                    if (additionalInfo.SelectSingleNode("NoteCategory").InnerText == "POL")
                                        availableRoom.AdditionalDetails += additionalInfo.SelectSingleNode("NoteText").InnerText.Replace("CANCELLATION", "<br/>CANCELLATION").Replace("CONDITION", "<br/>CONDITION") + "<br/>";
                                }
                                #region Supplement
                                // Up to seven analysis descriptions are added as extra details.
                                // Entries marked "Unassigned" or equal to the Address4 text are
                                // skipped.
                                for (int i = 1; i <= 7; i++)
                                {
                                    if (roomData.SelectSingleNode("DBAnalysisCode" + i) != null && roomData.SelectSingleNode("DBAnalysisDescription" + i).InnerText != "Unassigned" && roomData.SelectSingleNode("DBAnalysisDescription" + i).InnerText != roomData.SelectSingleNode("Address4").InnerText)
                                        availableRoom.AdditionalDetails += roomData.SelectSingleNode("DBAnalysisDescription" + i).InnerText.Replace("All Accommodation Types", "") + "<br/>";
                                }
                                #endregion

                                // The same comment and description are added once per requested
                                // room, so GetHotelRoomInfo receives one entry for each room.
                                for (int roomCount = 0; roomCount < _searchRequest.Request.Rooms.Length; roomCount++)
                                {
                                    lstRoomTypeInfo.Add(roomData["Comment"].InnerText);
                                    lstsupplieraName.Add(roomData["Description"].InnerText);
                                }

                                // Every entry in the list came from this same Description, so the
                                // room's FilterMealType is set to its mapped board basis.
                                if (lstsupplieraName.All(x => x.Contains(roomData["Description"].InnerText)))
                                    availableRoom.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(roomData["Description"].InnerText.ToUpper());
                                string roomPrice = (hotel1.SelectSingleNode("OptStayResults/AgentPrice") != null && Convert.ToDecimal(hotel1.SelectSingleNode("OptStayResults/AgentPrice").InnerText) > Convert.ToDecimal(hotel1.SelectSingleNode("OptStayResults/TotalPrice").InnerText)) ? hotel1.SelectSingleNode("OptStayResults/AgentPrice").InnerText : hotel1.SelectSingleNode("OptStayResults/TotalPrice").InnerText;
                                // RoomTypeCode is made of the Opt code with spaces removed, the
                                // source id, and the encoded price, currency and cancellation date
                                // from GetInfo. Book later takes segment 0 as the Opt to reserve.
                                availableRoom.RoomTypeCode = hotel1.SelectSingleNode("Opt").InnerText.Replace("  ", "").Replace(" ", "") + "|" + hotelRoomRS.SourceId + "|" + GetInfo(roomPrice, hotel1.SelectSingleNode("OptStayResults/Currency").InnerText, GetCancellationDate(hotel1.SelectSingleNode("OptStayResults/CancelHours") != null ? hotel1.SelectSingleNode("OptStayResults/CancelHours").InnerText : "0").ToString());
                                availableRoom.RoomType = HotelRoomsInfo.GetHotelRoomInfo(lstRoomTypeInfo);
                                availableRoom.RoomDescription = availableRoom.RoomType;
                                availableRoom.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(lstsupplieraName);

                                decimal minTml = 0;
                                string TP = string.Empty;

                                if (hotel1.SelectSingleNode("OptStayResults/AgentPrice") != null && Convert.ToDecimal(hotel1.SelectSingleNode("OptStayResults/AgentPrice").InnerText) > Convert.ToDecimal(hotel1.SelectSingleNode("OptStayResults/TotalPrice").InnerText))
                                    TP = hotel1.SelectSingleNode("OptStayResults/AgentPrice").InnerText;
                                else TP = hotel1.SelectSingleNode("OptStayResults/TotalPrice").InnerText;
                                // minTml is declared fresh for each room, so this always takes the
                                // TP chosen above.
                                if (minTml == 0 || minTml > Convert.ToDecimal(TP))
                                    minTml = Convert.ToDecimal(TP);
                                // For example, 12000 divided by 100 is 120, and with a
                                // ConversionRate of 1.1 the total price is 132.00.
                                availableRoom.TotalPrice = Math.Round((minTml / 100) * ConversionRate, 2);
                                availableRoom.RoomAmenities = hotelAmenities;
                                availableRoom.OtherFacilities = otherFacility;
                                #region Cancellation Policies

                                List<CancelPenaltyType> lstCancelPenalty = new List<CancelPenaltyType>();
                                CancelPenaltyType cancelPenalty = new CancelPenaltyType();
                                AmountPercentType amountPercentType = new AmountPercentType();

                                // When a deadline is given and it is still in the future, a free
                                // period runs from today to the deadline minus the agent's
                                // PrePaymentDeadline days, and the full price applies from that
                                // point to check-in. For example, a deadline 10 days away with a
                                // pre-payment deadline of 2 is free until day 8 and then charged
                                // in full.
                                if (hotel1.SelectSingleNode("OptStayResults/CancelPolicies") != null)
                                {
                                    if (Convert.ToDateTime(hotel1.SelectSingleNode("OptStayResults/CancelPolicies/CancelPenalty/Deadline/DeadlineDateTime").InnerText).Date > DateTime.Now.Date)
                                    {
                                        cancelPenalty = new CancelPenaltyType();
                                        amountPercentType = new AmountPercentType();
                                        amountPercentType.Amount = 0;
                                        amountPercentType.BasisType = AmountPercentTypeBasisType.FixedAmount;
                                        cancelPenalty.AmountPercent = amountPercentType;
                                        cancelPenalty.Start = DateTime.Now.Date;
                                        cancelPenalty.End = Convert.ToDateTime(hotel1.SelectSingleNode("OptStayResults/CancelPolicies/CancelPenalty/Deadline/DeadlineDateTime").InnerText).Date.AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                                        lstCancelPenalty.Add(cancelPenalty);
                                    }
                                    cancelPenalty = new CancelPenaltyType();
                                    amountPercentType = new AmountPercentType();
                                    amountPercentType.Amount = availableRoom.TotalPrice;
                                    amountPercentType.BasisType = AmountPercentTypeBasisType.FixedAmount;
                                    cancelPenalty.AmountPercent = amountPercentType;
                                    cancelPenalty.Start = Convert.ToDateTime(hotel1.SelectSingleNode("OptStayResults/CancelPolicies/CancelPenalty/Deadline/DeadlineDateTime").InnerText).AddDays(-_searchRequest.Agent.PrePaymentDeadline);
                                    cancelPenalty.End = _searchRequest.Request.StayDateRange.Start.Date;
                                    lstCancelPenalty.Add(cancelPenalty);
                                }
                                else
                                {
                                    // With no policy in the reply, the full price applies from
                                    // today until check-in.
                                    cancelPenalty = new CancelPenaltyType();
                                    amountPercentType = new AmountPercentType();
                                    amountPercentType.Amount = availableRoom.TotalPrice;
                                    amountPercentType.BasisType = AmountPercentTypeBasisType.FixedAmount;
                                    cancelPenalty.AmountPercent = amountPercentType;
                                    cancelPenalty.Start = DateTime.Now.Date;
                                    cancelPenalty.End = _searchRequest.Request.StayDateRange.Start.Date;
                                    lstCancelPenalty.Add(cancelPenalty);
                                }

                                string strCancellationPolicy = string.Empty;
                                for (int i = 0; i < lstCancelPenalty.Count(); i++)
                                {
                                    strCancellationPolicy = strCancellationPolicy + " " + lstCancelPenalty[i].Start.Date.ToString("dd/MM/yyyy") + " - " + lstCancelPenalty[i].End.Date.ToString("dd/MM/yyyy") + " - " + lstCancelPenalty[i].AmountPercent.Amount + " ";
                                }

                                CancelPenaltiesType cancelPanaltiesType = new CancelPenaltiesType();
                                if (lstCancelPenalty != null && lstCancelPenalty.Count > 0)
                                {
                                    // Zero-amount periods are removed, so only the charged periods
                                    // are stored on the room.
                                    lstCancelPenalty = lstCancelPenalty.Where(o => o.AmountPercent.Amount != 0).ToList();
                                    cancelPanaltiesType.CancelPenalties = lstCancelPenalty.ToArray();

                                }
                                else
                                    CancelPolicy.getDefaultCancelPolicy(ref cancelPanaltiesType, _searchRequest.Request.StayDateRange.End);

                                // availableRoom is new on each pass, so CancelPolicies is null
                                // here and the whole built policy is assigned.
                                if (availableRoom.CancelPolicies != null && availableRoom.CancelPolicies.CancelPenalties.Length > 0)
                                    availableRoom.CancelPolicies.CancelPenalties = cancelPanaltiesType.CancelPenalties.ToArray();
                                else
                                    availableRoom.CancelPolicies = cancelPanaltiesType;
                                #endregion
                                if (hotel1.SelectSingleNode("OptStayResults/CancelPolicies/CancelPenalty/Deadline/DeadlineDateTime") != null)
                                    availableRoom.CnxPolicy = CancelPolicy.getCnxPolicy(Convert.ToDateTime(hotel1.SelectSingleNode("OptStayResults/CancelPolicies/CancelPenalty/Deadline/DeadlineDateTime").InnerText), _searchRequest.Agent.PrePaymentDeadline);
                                else availableRoom.CnxPolicy = CancelPolicy.getCnxPolicy(DateTime.Now, _searchRequest.Agent.PrePaymentDeadline);
                                lstRoom.Add(availableRoom);

                            }
                            #endregion
                        }

                        #endregion
                    }
                    hotelRoomRS.RoomTypes = lstRoom.ToArray();
                    hotelPrice = Core.Common.Serialize<HotelRoomRS>(hotelRoomRS);
                }
                else hotelPrice = Core.Audit.SerializeError("No Record Found", traceid);
            }
            catch (Exception ex)
            {
                Audit.Add(this.traceid, EventType.RoomBook.ToString(), ex.Message, ex.ToString(), "ASA", false, "", "", 0, 0);
            }
            return hotelPrice;
        }
        
    #region Booking Fucntions
        /// <summary>
        /// Returns the serialized HotelBookRS from GetBookingRS, or an empty string when the
        /// request could not be built, booking is not live, or the supplier call failed.
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {
            string bookURL = String.Empty;
            bool status = false;
            string bookingRS = string.Empty;
            traceid = BookRequest.TraceId;
            if (this.getCredentials(BookRequest.AgentSupplierMapping))
            {
                string bookRQ = string.Empty;
                #region Book Request
                try
                {
                    bookRQ = GetBookingRQ(BookRequest);
                    // The request is stored with the password masked. The raw request, including
                    // the password, is sent to the supplier.
                    Audit.SaveXml("ASA/Booking/RQ_" + traceid, MaskCredentials(bookRQ), "");
                }
                catch (Exception ex)
                {
                    Core.Audit.HotelBookingLog(this.traceid, EventType.Booking.ToString(), "ASA Book:- error while generating book request: " + "Exception- " + ex.Message, "", "", false);
                }
                #endregion
                #region Booking Response
                // Nothing is sent unless the IsBookingLive setting is "1". In every other case the
                // else branch logs a failed interaction.
                if (bookRQ != string.Empty && Convert.ToString(ConfigurationManager.AppSettings["IsBookingLive"]) == "1" && this.GetSupplierRS(bookRQ, ref bookingRS))
                {
                    try
                    {
                        bookURL = GetBookingRS(bookingRS, BookRequest, ref status);
                        Audit.Add(this.traceid, EventType.Booking.ToString(), "successfull supplier interation", string.Empty, "ASA", true, MaskCredentials(bookRQ), bookingRS, 0, 0);
                        // The booking detail is recorded with the status GetBookingRS set, which
                        // is "True" only when the reply held both references.
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "ASA", BookRequest.Agent.UserName, Convert.ToString(status), MaskCredentials(bookRQ), bookingRS, Core.Common.Serialize<HotelBookRQ>(BookRequest), bookURL, "ASA");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(this.traceid, EventType.Booking.ToString(), "exception while parsing response: " + "Exception- " + ex.Message, ex.ToString(), "ASA", false, MaskCredentials(bookRQ), "", 0, 0);
                        Core.Audit.HotelBookingLog(this.traceid, EventType.Booking.ToString(), "exception while parsing booking response: " + "Exception - " + ex.Message, ex.ToString() + " | Request:-" + MaskCredentials(bookRQ), "ASA", false);
                    }
                }
                else
                {
                    Audit.Add(this.traceid, EventType.Booking.ToString(), "exception while supplier booking interation", string.Empty, "ASA", false, MaskCredentials(bookRQ), bookingRS, 0, 0);
                    Core.Audit.HotelBookingLog(this.traceid, EventType.Booking.ToString(), "exception while supplier booking interation", "Request:-" + MaskCredentials(bookRQ) + " Response:-" + bookingRS, "ASA", false);
                }
                // The reply is stored whether or not the booking succeeded, even when it is empty.
                Audit.SaveXml("ASA/Booking/RS_" + traceid, bookingRS, "");
                #endregion
            }
            else Core.Audit.HotelBookingLog(this.traceid, EventType.Booking.ToString(), "Credentials Not Found", "", "ASA", false);
            return bookURL;
        }
        /// <summary>
        /// Builds the booking request from the request passed in and from the search request stored
        /// under the same trace id.
        /// </summary>
        private string GetBookingRQ(HotelBookRQ BookRequest)
        {
            string searchRQ = Core.Audit.FetchHotelXml("ASA/Search/RQ_" + traceid, "");
            string roomConfigs = string.Empty;
            XmlDocument xdoc = new XmlDocument();
            xdoc.LoadXml(searchRQ);

            // The first OptionInfoRequest is used, so the same XPath works both for a single
            // request and for the HotelRequests wrapper stored by a multi-city search.
            foreach (XmlNode roomconfigNode in xdoc.SelectNodes("(//OptionInfoRequest)[1]/RoomConfigs/RoomConfig"))
            {
                roomConfigs += roomconfigNode.SelectSingleNode("RoomType").InnerText + ",";
            }

            StringBuilder bookRQ = new StringBuilder();
            bookRQ.Append("<?xml version='1.0' encoding='UTF-8'?>");
            bookRQ.Append("<!DOCTYPE Request SYSTEM 'hostConnect_3_10_1060.dtd'>");
            bookRQ.Append("<Request>");
            bookRQ.Append("<AddServiceRequest>");
            bookRQ.Append("<AgentID>" + _userName + "</AgentID>");
            bookRQ.Append("<Password>" + _password + "</Password>");
            bookRQ.Append("<NewBookingInfo>");
            // Name is the lead adult's escaped first name followed directly by the escaped title.
            bookRQ.Append("<Name>" + EscapeXmlText(BookRequest.Rooms[0].Adults[0].FirstName) + EscapeXmlText(BookRequest.Rooms[0].Adults[0].Title) + "</Name>");
            bookRQ.Append("<QB>B</QB>");
            bookRQ.Append("</NewBookingInfo>");
            // Segment 0 of the room type code is the Opt code placed there by GetRoomRS.
            bookRQ.Append("<Opt>" + BookRequest.Accommodation.RoomTypeCode.Split('|')[0] + "</Opt>");
            bookRQ.Append("<RateId>Default</RateId>");
            bookRQ.Append("<DateFrom>" + BookRequest.StayDateRange.Start.ToString("yyyy-MM-dd") + "</DateFrom>");
            bookRQ.Append("<RoomConfigs>");
            for (int j = 0; j <= BookRequest.Rooms.Length - 1; j++)
            {
                bookRQ.Append("<RoomConfig>");
                bookRQ.Append("<Adults>" + BookRequest.Rooms[j].TotalAdult + "</Adults>");
                if (BookRequest.Rooms[j].Childs != null && BookRequest.Rooms[j].Childs.Length > 0)
                    bookRQ.Append("<Children>" + BookRequest.Rooms[j].TotalChild + "</Children>");
                // Room j gets the j-th room type from the stored search, so booked rooms must be
                // in the same order as the searched rooms.
                bookRQ.Append("<RoomType>" + roomConfigs.Split(',')[j] + "</RoomType>");
                bookRQ.Append("<PaxList>");
                // Adults and then children are listed, each with escaped name fields and pax type
                // A or C.
                for (int k = 0; k <= BookRequest.Rooms[j].Adults.Length - 1; k++)
                {
                    bookRQ.Append("<PaxDetails>");
                    bookRQ.Append("<Title>" + EscapeXmlText(BookRequest.Rooms[j].Adults[k].Title) + "</Title>");
                    bookRQ.Append("<Forename>" + EscapeXmlText(BookRequest.Rooms[j].Adults[k].FirstName) + "</Forename>");
                    bookRQ.Append("<Surname>" + EscapeXmlText(BookRequest.Rooms[j].Adults[k].LastName) + "</Surname>");
                    bookRQ.Append("<PaxType>A</PaxType>");
                    bookRQ.Append("</PaxDetails>");
                }
                if (BookRequest.Rooms[j].Childs != null && BookRequest.Rooms[j].Childs.Length > 0)
                {
                    for (int k = 0; k <= BookRequest.Rooms[j].Childs.Length - 1; k++)
                    {
                        bookRQ.Append("<PaxDetails>");
                        bookRQ.Append("<Title>" + EscapeXmlText(BookRequest.Rooms[j].Childs[k].Title) + "</Title>");
                        bookRQ.Append("<Forename>" + EscapeXmlText(BookRequest.Rooms[j].Childs[k].FirstName) + "</Forename>");
                        bookRQ.Append("<Surname>" + EscapeXmlText(BookRequest.Rooms[j].Childs[k].LastName) + "</Surname>");
                        bookRQ.Append("<PaxType>C</PaxType>");
                        bookRQ.Append("</PaxDetails>");
                    }
                }
                bookRQ.Append("</PaxList>");
                bookRQ.Append("</RoomConfig>");
            }
            bookRQ.Append("</RoomConfigs>");
            // SCUqty is the whole number of days between check-in and check-out, so a three-night
            // stay sends 3.
            bookRQ.Append("<SCUqty>" + BookRequest.StayDateRange.End.Subtract(BookRequest.StayDateRange.Start).Days + "</SCUqty>");
            bookRQ.Append("</AddServiceRequest>");
            bookRQ.Append("</Request>");

            return bookRQ.ToString();
        }
        /// <summary>
        /// Reads the booking reply and sets status to true only on success. The return value is the
        /// serialized HotelBookRS, or an empty string if serializing throws.
        /// </summary>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            string pResponseRS = string.Empty;

            try
            {

                XmlDocument loEventLogBookingRS = new XmlDocument();
                loEventLogBookingRS.XmlResolver = null;
                // An empty reply leaves the document empty, so the lookup below finds nothing and
                // the status stays "Fail".
                if (!string.IsNullOrEmpty(BookingRS))
                    loEventLogBookingRS.LoadXml((BookingRS));

                HotelBookRS bookRS = new HotelBookRS();
                XmlNode HotelNode = loEventLogBookingRS.SelectSingleNode("Reply/AddServiceReply");
                bookRS.Status = "Fail";
                bookRS.FileBookingId = BookingRQ.FileBookingId;
                if (HotelNode != null)
                {
                    try
                    {
                        // SupplierRef is stored as "Ref|ServiceLineId", which CancelBookingRQRS
                        // splits. If either element is missing, the exception is logged, status
                        // stays false, and the status text stays "Fail".
                        bookRS.SupplierRef = HotelNode["Ref"].InnerText + "|" + HotelNode["ServiceLineId"].InnerText;
                        status = true;
                        bookRS.Status = "Success";
                        bookRS.ImportantInfo = HotelNode["Ref"].InnerText + "|" + HotelNode["ServiceLineId"].InnerText;
                    }
                    catch (Exception x)
                    {
                        Core.Audit.HotelBookingLog(this.traceid, EventType.Booking.ToString(), x.Message, x.ToString(), "ASA", false);
                    }
                }

                pResponseRS = Core.Common.Serialize<HotelBookRS>(bookRS);
            }
            catch (Exception ex)
            {
                Core.Audit.HotelBookingLog(this.traceid, EventType.Booking.ToString(), ex.Message, ex.ToString(), "ASA", false);
            }
            return pResponseRS;
        }
    #endregion
    #region Cancel Fucntions

        /// <summary>
        /// Sends a delete request for the booking in SupplierRef and returns the serialized cancel
        /// result. A failed call returns "No Reference Found!", and an exception returns the
        /// exception message.
        /// </summary>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string cancelResponseRS = String.Empty;
            string pResponseRS = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (this.getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    StringBuilder cancelRQ = new StringBuilder();
                    cancelRQ.Append("<?xml version='1.0'?>");
                    cancelRQ.Append("<Request>");
                    cancelRQ.Append("<DeleteServiceRequest>");
                    cancelRQ.Append("<AgentID>" + _userName + "</AgentID>");
                    cancelRQ.Append("<Password>" + _password + "</Password>");
                    // SupplierRef must be in the "Ref|ServiceLineId" form written by GetBookingRS.
                    cancelRQ.Append("<Ref>" + CancelRequest.SupplierRef.Split('|')[0] + "</Ref>");
                    cancelRQ.Append("<ServiceLineId>" + CancelRequest.SupplierRef.Split('|')[1] + "</ServiceLineId>");
                    cancelRQ.Append("</DeleteServiceRequest>");
                    cancelRQ.Append("</Request>");
                    Core.Audit.SaveXml("ASA/Cancel/RQ_" + traceid, MaskCredentials(cancelRQ.ToString()), "");

                    if (GetSupplierRS(cancelRQ.ToString(), ref pResponseRS))
                    {
                        try
                        {

                            Core.Audit.SaveXml("ASA/Cancel/RS_" + traceid, pResponseRS, "");

                            HotelBookingEngine.HotelCancelRQRS cancelRS = new HotelBookingEngine.HotelCancelRQRS();
                            XmlDocument xdoc = new XmlDocument();
                            xdoc.XmlResolver = null;
                            xdoc.LoadXml(pResponseRS);
                            cancelRS.CancelStatus = "Fail";

                            XmlNode noticeTxtNode = xdoc.SelectSingleNode("Reply/DeleteServiceReply");
                            if (noticeTxtNode != null)
                            {

                                // The status becomes "Confirmed" only when the reply contains
                                // DeleteServiceReply. The new CancelId is built in the same
                                // Ref|ServiceLineId form.
                                cancelRS.FileBookingId = noticeTxtNode["BookingId"].InnerText;
                                cancelRS.CancelId = noticeTxtNode["Ref"].InnerText + "|" + noticeTxtNode["ServiceLineId"].InnerText;
                                cancelRS.CancelStatus = "Confirmed";
                            }
                            else
                            {
                                // With no delete reply, the original reference is returned with
                                // the status "Fail".
                                cancelRS.CancelId = CancelRequest.SupplierRef;
                                cancelRS.CancelStatus = "Fail";
                            }

                            cancelResponseRS = Core.Common.Serialize<HotelBookingEngine.HotelCancelRQRS>(cancelRS);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(this.traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "ASA", false, "", "", 0, 0);
                        }
                    }
                    else
                    {
                        return "No Reference Found!";
                    }

                }
                else Audit.Add(this.traceid, EventType.Cancel.ToString(), "Credentials Not Found", "", "ASA", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                cancelResponseRS = ex.Message;
                Audit.Add(this.traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "ASA", false, "", "", 0, 0);
            }
            return cancelResponseRS;
        }

    #endregion
        /// <summary>
        /// Posts the request as UTF-8 and returns the cleaned reply text by reference. The result
        /// is false when the call throws or when the reply text contains "Error" anywhere.
        /// </summary>
        private bool GetSupplierRS(string pRequest, ref string pSearchRS)
        {
            #region interaction with supplier
            try
            {
                string action = "hotelSearch";
                // The same content type and action name are used for search, booking and cancel
                // requests.
                string contentType = @"application/soap+xml;charset=UTF-8;action=""" + action + @"""";
                
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(HotelActionURL));
                httpWebRequest.ContentType = contentType;
                httpWebRequest.Method = "POST";
                httpWebRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                byte[] bytes = Encoding.UTF8.GetBytes(pRequest);
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                }
                using (HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    StreamReader streamReader;

                    // Only a gzip Content-Encoding is decompressed. Any other body is read as it
                    // is.
                    if (webResponse.Headers.Get("Content-Encoding") != null && webResponse.Headers.Get("Content-Encoding").ToLower() == "gzip")
                        streamReader = new StreamReader(new GZipStream(webResponse.GetResponseStream(), CompressionMode.Decompress));
                    else
                        streamReader = new StreamReader(webResponse.GetResponseStream());

                    // The XML declaration and the two known DOCTYPE lines are removed so replies
                    // can be joined and wrapped under one root before storage.
                    pSearchRS = streamReader.ReadToEnd().Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "").Replace("<!DOCTYPE Reply SYSTEM \"http://xml1.asalondon.co.uk:8080/iComNXLive/hostConnect_4_01_000.dtd\">", "").Replace("<!DOCTYPE Reply SYSTEM \"http://xml1.asalondon.co.uk:8080/iComNXLive/hostConnect_4_03_000.dtd\">", "").Trim();
                    // This is a plain substring test, so any occurrence of "Error" in the text,
                    // including in hotel data, fails the call.
                    if (pSearchRS.Contains("Error"))
                        return false;
                }
            }
            catch (Exception ex)
            {
                // On an exception, the reference output holds a serialized error document, which
                // callers then log or store.
                pSearchRS = Core.Audit.SerializeError(ex.Message, traceid);
                return false;
            }



            #endregion
            return true;
        }

        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            string Url = string.Empty;
            // Fills _userName and _password by reference from the agent-supplier mapping. The URL
            // it returns is not used.
            return HotelBookingEngine.Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref Url, traceid, "ASA", true);

        }
        private static string EscapeXmlText(string value)
        {
            // SecurityElement.Escape replaces the five XML special characters. Null stays null,
            // and concatenating null adds nothing to the request.
            return value == null ? null : System.Security.SecurityElement.Escape(value);
        }
        private string MaskCredentials(string xml)
        {
            // Only the exact password element is replaced. With no password loaded, the text is
            // returned unchanged.
            if (string.IsNullOrEmpty(xml) || string.IsNullOrEmpty(_password))
                return xml;
            return xml.Replace("<Password>" + _password + "</Password>", "<Password>****</Password>");
        }
        private string GetInfo(string total, string currency, string Cancelpolicy)
        {
            // The amount is divided by 100, converted and rounded, then encoded together with the
            // currency and the cancellation date. For example, "12000" at a rate of 1 becomes 120.
            decimal amt = Convert.ToDecimal(total);
            total = Math.Round(((amt / 100) * ConversionRate), 2).ToString();
            return EncryptDecryptData.Encode(total + "|" + currency + "|" + Cancelpolicy);
        }
        private string getstar(string code)
        {
            string result = string.Empty;
            // Splitting on non-digits leaves the digit runs, and the first non-empty run is
            // returned. "3 Star" gives "3" and "Superior 4" gives "4"; a code with no digits is
            // returned as it is.
            string[] numbers = Regex.Split(code, @"\D+");
            foreach (string value in numbers)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    result = value;
                    break;
                }
                else
                {
                    result = code;
                }
            }
            return result;
        }
        private DateTime GetCancellationDate(string CancelHours)
        {
            try
            {
                // Hours are turned into whole days by integer division before being subtracted
                // from check-in. 72 gives 3 days before and 30 gives 1 day before.
                return _searchRequest.Request.StayDateRange.Start.AddDays(-(Convert.ToInt32(CancelHours) / 24));
            }
            catch
            {
                // A value that cannot be parsed falls back to the current time.
                return DateTime.Now;
            }
        }


    }
}
