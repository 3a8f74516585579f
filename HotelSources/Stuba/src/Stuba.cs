/*
 * Connects the engine's hotel interface to one supplier's XML web service, covering search, room
 * pricing, rate checks, booking and cancellation. Each public entry point loads credentials into
 * instance fields and builds an XML request by string concatenation. It posts the request through
 * GetSupplierRS, then parses the reply with XmlDocument and XPath into the engine's response
 * objects, which are mostly returned serialized. Search and Price keep the current request and
 * trace id in fields that the private builders and parsers read, so those fields must be set
 * before the helpers run. Requests, responses and errors go to Audit under the trace id, and Price
 * reads back the stored search response instead of calling again.
 */
using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Text;
using System.Security;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.IO.Compression;
using HotelBookingEngine;
using Core;
using System.Configuration;

namespace HotelSources
{
    /// <summary>
    /// Per-call state lives in instance fields: credentials, trace id, the current search request
    /// and the conversion rate. An instance therefore carries whatever the last call on it left
    /// behind.
    /// </summary>
    public class Stuba : IHotel
    {
        /// <summary>
        /// Filled through ref parameters by getCredentials. Written into the Org, User and Password
        /// elements of every request's Authority block.
        /// </summary>
        public string _userName = string.Empty, _password = string.Empty, _AgencyId = string.Empty;
        /// <summary>
        /// Read once when the type is initialized, from the StubaUrl app setting, with a built-in
        /// endpoint used when the setting is absent. GetSupplierRS posts every operation here:
        /// search, check rates, booking and cancel.
        /// </summary>
        public static string HotelActionURL = ConfigurationManager.AppSettings["StubaUrl"] ?? "http://apiconnect.stuba.com/RXLServices/ASMX/XmlService.asmx";
        /// <summary>
        /// Trace id of the operation in progress. It is the key suffix for stored XML and audit
        /// rows, and Price relies on it to find the response that Search saved.
        /// </summary>
        private string traceid = string.Empty; //ReservXmlLink
        /// <summary>
        /// Set by Search and Price before GetSearchRQ, GetSearchRS and GetRoomRS run, because those
        /// helpers read it instead of taking the request as a parameter.
        /// </summary>
        private HotelSearchRQ _searchRequest = null;
        /// <summary>
        /// Overwritten with the factor of the first CurrencyConversion entry whose FromCurrency is
        /// GBP whenever the requested currency is not GBP. Otherwise it keeps its previous value,
        /// starting at 1.
        /// </summary>
        private decimal ConversionRate = 1;

        public Stuba()
        {
        }

        /// <summary>
        /// Hotel Search
        /// </summary>
        /// <param name="pSearchRequest"></param>
        /// <param name="response"></param>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            // The outer catch only logs. Any hotels already appended to response by GetSearchRS
            // stay in it.
            try
            {
                // Credentials must be loaded first because GetSearchRQ copies the credential
                // fields into the request.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    string request = string.Empty, pResponse = string.Empty;
                    // Both fields must be set before GetSearchRQ runs, since the builder and
                    // parser read them rather than parameters.
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;
                    // If building fails, for example when a child count exceeds the listed ages,
                    // the error is logged and request stays empty. The post below still runs.
                    try
                    {
                        request = GetSearchRQ();
                        Audit.SaveXml("Stuba/Search/RQ_" + traceid, request);
                    }
                    catch (Exception ex)
                    { Audit.Add(traceid, EventType.HotelSearch.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), "Stuba"); }
                    // GetSupplierRS returns false on any transport exception and leaves a
                    // serialized error in pResponse, which then goes into the audit text.
                    if (GetSupplierRS(request, ref pResponse))
                    {
                        try
                        {
                            // Saved under this exact key so a later Price call with the same trace
                            // id can reuse it without a second supplier call.
                            Audit.SaveXml("Stuba/Search/RS_" + traceid, pResponse);
                            // Appends hotels into the caller's response. GetSearchRS catches its
                            // own exceptions, so the success audit below is still written after a
                            // partial parse.
                            GetSearchRS(pResponse, ref response);
                            Audit.Add(traceid, EventType.HotelSearch.ToString(), "successfull supplier interation", "Request:- " + request + " Response:-" + pResponse, "Stuba",true);
                        }
                        catch (Exception ex)
                        { Audit.Add(traceid, EventType.HotelSearch.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + request, "Stuba"); }
                    }
                    else Audit.Add(traceid, EventType.HotelSearch.ToString(), "exception while supplier interation", "Request:-" + request + " Response:-" + pResponse, "Stuba");

                }
                else Audit.Add(traceid, EventType.HotelSearch.ToString(), "Credentials Not Found", "", "Stuba");
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.HotelSearch.ToString(), ex.Message, ex.ToString(), "Stuba");
            }
        }
        /// <summary>
        /// Hotel Room Search
        /// </summary>
        /// <param name="pSearchRequest"></param>
        /// <returns></returns>
        public string Price(HotelSearchRQ pSearchRequest)
        {
            // Ends as serialized HotelRoomRS, as the raw supplier text when that lacks the
            // expected root, or empty when credentials fail or no hotel id matches.
            string response = string.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                string request = string.Empty, pResponse = string.Empty;
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;
                try
                {
                    // Reads back the search response saved by Search under this trace id. Only an
                    // empty result leads to building a fresh request.
                    pResponse = Audit.FetchHotelXml("Stuba/Search/RS_" + traceid);
                    if (pResponse == "")
                    {
                        // Setting the value to string.Empty makes the check below fall through to
                        // a live supplier call.
                        pResponse = string.Empty;
                        request = GetSearchRQ();
                    }
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.HotelPrice.ToString(), "error while generating search request:-" + ex.Message, ex.ToString(), "Stuba");
                }
                // Short-circuit order matters: a cached response skips GetSupplierRS entirely, and
                // only otherwise does the call's success decide.
                if (pResponse != string.Empty || GetSupplierRS(request, ref pResponse))
                {
                    try
                    {
                        // HotelId is expected to be '|'-separated with the supplier hotel id in
                        // the second part; for example "x|123" selects 123. A value without '|'
                        // makes index 1 throw, which the catch below logs.
                        response = GetRoomRS(pResponse, pSearchRequest.Request.HotelRef.HotelId.Split('|')[1]);
                        // The parsed room list is stored under a Rooms key that ends with the
                        // source enum name, not under the supplier folder used for raw XML.
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelBookingEngine.HotelSource.Stuba, response);
                        Audit.Add(traceid, EventType.HotelPrice.ToString(), "successfull supplier interation", "Request:- " + request + " Response:-" + pResponse, "Stuba",true);
                    }
                    catch (Exception ex)
                    { Audit.Add(traceid, EventType.HotelPrice.ToString(), ex.Message, ex.ToString(), "Stuba"); }
                }

                else Audit.Add(traceid, EventType.HotelPrice.ToString(), "Request:-" + request + " Response:-" + pResponse, "Stuba");
            }
            else Audit.Add(traceid, EventType.HotelPrice.ToString(), "Credentials Not Found", "", "Stuba");
            return response;
        }
        /// <summary>
        /// Gives request part of ReservXmlLink hotel search
        /// </summary>
        /// <returns>Request</returns>
        private string GetSearchRQ()
        {
            // Request values are passed through XmlEscape, while credentials and fixed literals
            // are appended as they are.
            StringBuilder request = new StringBuilder();
            request.Append("<?xml version=\"1.0\"?>");
            request.Append("<AvailabilitySearch xmlns='http://www.reservwire.com/namespace/WebServices/Xml'>");
            request.Append("<Authority xmlns='http://www.reservwire.com/namespace/WebServices/Xml'>");
            request.Append("<Org>" + _AgencyId + "</Org>");
            request.Append("<User>" + _userName + "</User>");
            request.Append("<Password>" + _password + "</Password>");
            request.Append("<Currency>" + XmlEscape(_searchRequest.GeneralInfo.RequestedCurrency) + "</Currency>");
            request.Append("<Language>en</Language>");
            request.Append("<TestDebug>false</TestDebug>");
            // Same fixed Version value as the booking, check-rates and cancel builders.
            request.Append("<Version>1.28</Version>");
            request.Append("</Authority>");
            
            // An EchoToken equal to SEARCH, ignoring case, searches a whole region by the city's
            // code. Any other token searches the single hotel in HotelRef.HotelId, sent whole and
            // not split.
            if(_searchRequest.EchoToken.ToUpper()=="SEARCH")
            request.Append("<RegionId>" + XmlEscape(_searchRequest.Request.HotelCity.StubaCode) + "</RegionId>");
            else request.Append("<HotelId>"+XmlEscape(_searchRequest.Request.HotelRef.HotelId)+"</HotelId>");
            request.Append("<HotelStayDetails>");
            request.Append("<ArrivalDate>" + _searchRequest.Request.StayDateRange.Start.ToString("yyyy-MM-dd") + "</ArrivalDate>");
            // Nights is the Days part of End minus Start. For example, an End three days and five
            // hours after Start gives 3.
            request.Append("<Nights>" + _searchRequest.Request.StayDateRange.End.Subtract(_searchRequest.Request.StayDateRange.Start).Days + "</Nights>");
            request.Append("<Nationality>" + XmlEscape(_searchRequest.GeneralInfo.ClientNationality) + "</Nationality>");
            // One Room element per candidate, in request order. That order matches the Room order
            // the supplier echoes in each Result.
            foreach (RoomStayCandidatesType RoomCnt in _searchRequest.Request.Rooms)
            {
                request.Append("<Room>");
                request.Append("<Guests>");
                foreach (GuestCountType count in RoomCnt.GuestCounts)
                {
                    // PaxCode "10" writes one empty Adult per counted guest. Codes other than "10"
                    // and "8" add nothing.
                    if (count.PaxCode == "10") //Adult
                    {
                        for (int i = 0; i < Convert.ToInt32(count.Count); i++)
                            request.Append("<Adult />");
                    }
                    if (count.PaxCode == "8")//Child
                    {
                        // Age holds comma-separated ages indexed by position. Count 2 with Age
                        // "5,9" gives ages 5 and 9, while fewer ages than Count throws
                        // IndexOutOfRangeException.
                        for (int i = 0; i < Convert.ToInt32(count.Count); i++)
                            request.Append("<Child age = '" + XmlEscape(count.Age.Split(',')[i]) + "' /> ");
                    }
                }
                request.Append("</Guests>");                
                request.Append("</Room>");
            }          
            request.Append("</HotelStayDetails>");

            request.Append("<HotelSearchCriteria>");
            request.Append("<AvailabilityStatus>allocation</AvailabilityStatus>");
            request.Append("<DetailLevel>full</DetailLevel>");
            // Caps results per hotel at the number of rooms requested; for example, two rooms
            // gives 2.
            request.Append("<MaxResultsPerHotel>" + _searchRequest.Request.Rooms.Length + "</MaxResultsPerHotel>");
            request.Append("<CustomDetailLevel>full</CustomDetailLevel>");
            request.Append("</HotelSearchCriteria>");

            request.Append("</AvailabilitySearch>");

            return request.ToString();
        }
        /// <summary>
        /// Gives hotel search response 
        /// </summary>
        /// <param name="searchRS">XML response</param>
        /// <param name="response">Class Response</param>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // The two schema namespace declarations are removed as plain text before parsing.
                // The XPath below then uses unprefixed element names from the document root.
                xmlDoc.LoadXml(searchRS.Replace("xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "").Replace("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", ""));
                // Used only to check that at least one hotel came back. The variable is reused
                // later for each hotel's name attribute.
                XmlNode HotelAvailability = xmlDoc.SelectSingleNode("AvailabilitySearchResult/HotelAvailability");
                if (HotelAvailability != null)
                {
                    List<string> hotelCodelist = new List<string>();
                    XmlNodeList hotelAvailList = xmlDoc.SelectNodes("AvailabilitySearchResult/HotelAvailability");
                    string hotelCode = string.Empty;
                    // The rate is taken from the request's CurrencyConversion list. With no GBP
                    // entry, FirstOrDefault returns null and the property read throws, which the
                    // catch at the end of this method logs.
                    if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP")
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                    // Static hotel data is loaded by country only when missing and is cached on
                    // the request object, so later calls reuse it.
                    if (_searchRequest.dsHotelData == null)
                    {
                        HotelStaticData objStaticData = new HotelStaticData();
                        objStaticData.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                        _searchRequest.dsHotelData = objStaticData.GetHotelDetail();
                    }
                    foreach (XmlNode hotelAvail in hotelAvailList)
                    {
                        // Per-hotel accumulators are reset here; only the response Filter values
                        // carry across hotels.
                        hotelCode = string.Empty;
                        HotelStay objHotelStay = new HotelStay();
                        objHotelStay.SourceId = (int)HotelSource.Stuba;
                        objHotelStay.BasicPropertyInfo = new BasicPropertyInfoType();
                        // A missing Hotel id attribute throws here, which ends the whole parse
                        // with only the hotels added so far.
                        objHotelStay.BasicPropertyInfo.HotelCode = hotelAvail.SelectSingleNode("Hotel/@id").InnerText;
                        // Fills the stay from cached static data. The response is passed by ref to
                        // the shared helper as well.
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, "Stuba", ref response, ref objHotelStay);
                        HotelAvailability = hotelAvail.SelectSingleNode("Hotel/@name");
                        // The supplier's name is used only when static data gave no name.
                        if (HotelAvailability != null && string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.HotelName))
                            objHotelStay.BasicPropertyInfo.HotelName = HotelAvailability.Value;
                                               
                        // Holds the cheapest Result total for this hotel. The value 0 means
                        // nothing has been recorded yet.
                        decimal lowestHotelPrice = 0m;                        
                        decimal totalroomprice = 0m;
                        string Meal = string.Empty;
                        string roomType = string.Empty;                       
                        decimal TotalPrice = 0m;
                        foreach (XmlNode roomAvail in hotelAvail.SelectNodes("Result"))
                        {
                            XmlNodeList roomnodes = roomAvail.SelectNodes("Room");
                            // Each Result is one priced combination of all requested rooms, so its
                            // room prices are summed from zero.
                            totalroomprice = 0;
                            decimal PriceRoom = 0;
                            foreach (XmlNode roomnode in roomnodes)
                            {
                                roomType = string.Empty;
                                roomType = roomnode.SelectSingleNode("RoomType/@text").InnerText.ToUpper();
                                // BedType is a comma-joined uppercase list, and Contains is a
                                // substring test on the whole string. A type whose text appears
                                // inside one already listed, such as DOUBLE after DOUBLE SUPERIOR,
                                // is not added again.
                                if (response.Filter.BedType == null || (!response.Filter.BedType.Contains(roomType)))
                                    response.Filter.BedType = response.Filter.BedType + (!string.IsNullOrEmpty(response.Filter.BedType) ? "," : "") + roomType;
                                // The same substring-tested accumulation runs per hotel, so each
                                // stay lists the room types it offers.
                                if (objHotelStay.BasicPropertyInfo.BedType == null || (!objHotelStay.BasicPropertyInfo.BedType.Contains(roomType)))
                                    objHotelStay.BasicPropertyInfo.BedType = objHotelStay.BasicPropertyInfo.BedType + (!string.IsNullOrEmpty( objHotelStay.BasicPropertyInfo.BedType) ? "," : "") + roomType;
                                Meal = string.Empty;
                                if (roomnode.SelectSingleNode("MealType/@text") != null)
                                {
                                    //if MealType == Room only then no need to send for Filter.
                                    if (roomnode.SelectSingleNode("MealType/@text").InnerText != "Room only")
                                    {
                                        Meal = MapHotelBoardBasis.GetMappedBoardBasis(roomnode.SelectSingleNode("MealType/@text").InnerText);
                                        // The response filter takes only mapped values that are
                                        // master board bases. The hotel's own list below takes any
                                        // mapped value.
                                        if ((response.Filter.Meals == null || (!response.Filter.Meals.Contains(Meal))) && MapHotelBoardBasis.IsMasterBoardBasis(Meal))
                                            response.Filter.Meals = response.Filter.Meals + (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + Meal;
                                        if (objHotelStay.BasicPropertyInfo.Meals == null || (!objHotelStay.BasicPropertyInfo.Meals.Contains(Meal)))
                                            objHotelStay.BasicPropertyInfo.Meals = objHotelStay.BasicPropertyInfo.Meals + (!string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.Meals) ? "," : "") + Meal;
                                    }
                                }
                                // The amount is parsed with Convert.ToDecimal under the current
                                // culture, and a Room without Price/@amt throws here.
                                PriceRoom = Convert.ToDecimal(roomnode.SelectSingleNode("Price/@amt").InnerText);
                                totalroomprice = totalroomprice + PriceRoom;
                            }
                            // Worked example: Result A has rooms at 100 and 50, giving 150, and
                            // Result B totals 140, so 140 is kept. Because 0 means unset, a Result
                            // totalling 0 is replaced by the next one.
                            if (lowestHotelPrice == 0 || lowestHotelPrice > totalroomprice)
                                lowestHotelPrice = Math.Round(totalroomprice, 2);
                            
                        }

                        TotalPrice = lowestHotelPrice ;
                        objHotelStay.TotalAmount = Math.Round(TotalPrice, 2);
                        // A hotel with no Result nodes is still added, with TotalAmount 0.
                        response.HotelStays.Add(objHotelStay);
                    }
                }
            }
            catch (Exception ex)
            { Audit.Add(traceid, EventType.HotelSearch.ToString(), ex.Message, ex.ToString(), "Stuba"); }
        }
        /// <summary>
        /// Gives Room Search response
        /// </summary>
        /// <param name="pPriceRS">Parse response</param>
        /// <returns>response</returns>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            // Stays empty unless a HotelAvailability id equals hotelId.
            string response = string.Empty;
            List<string> otherrooms = new List<string>(), mealList = new List<string>();
            BasicAmenity ObjBasicAmenity = new BasicAmenity();
            string quoteId = string.Empty, otherFacilities = string.Empty, moreinfo = string.Empty, shortdescription = string.Empty;
            HotelRoomRS roomRS = new HotelRoomRS();
            List<RoomsType> lstRooms = new List<RoomsType>();
            List<RoomsType> rooms = null;
            List<RoomsType> singleRooms = new List<RoomsType>();
            try
            {
                XmlDocument priceResponse = new XmlDocument();
                priceResponse.LoadXml(pPriceRS);
                roomRS.EchoToken = _searchRequest.EchoToken;
                roomRS.TransactionIdentifier =traceid;
                roomRS.TimeStamp = DateTime.Now;
                roomRS.SourceId = (int)HotelSource.Stuba;
                Request request = _searchRequest.Request;
                XmlNodeList roomnodes = null;
                
                XmlNode AvailabilitySearchResult = priceResponse.SelectSingleNode("AvailabilitySearchResult");
                // This repeats the GBP factor lookup of GetSearchRS, with the same throw when no
                // GBP entry exists.
                if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP")
                    ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                // When the root element is absent, for example when the input is the serialized
                // error from GetSupplierRS, the input is returned unchanged.
                if (AvailabilitySearchResult != null)
                {
                    XmlNodeList hotelDetails = priceResponse.SelectNodes("AvailabilitySearchResult/HotelAvailability");
                    foreach (XmlNode hotelDetail in hotelDetails)
                    {
                        // Only the matching hotel is converted. If several nodes share the id, the
                        // last one's serialization ends up in response.
                        if (hotelDetail.SelectSingleNode("Hotel/@id").InnerText == hotelId)
                        {
                            roomRS.HotelCode = hotelDetail.SelectSingleNode("Hotel/@id").InnerText;
                            // Static data is loaded and cached by country here too, because Price
                            // can run on a fresh request that Search never touched.
                            if (_searchRequest.dsHotelData == null)
                            {
                                HotelStaticData objStaticData = new HotelStaticData();
                                objStaticData.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                                _searchRequest.dsHotelData = objStaticData.GetHotelDetail();
                            }
                            if (_searchRequest.dsHotelData != null)
                                HotelProperty.GetHotelData(ref roomRS, _searchRequest.dsHotelData, roomRS.HotelCode, "Stuba", ref ObjBasicAmenity, ref otherFacilities);
                            AvailabilitySearchResult = hotelDetail.SelectSingleNode("Hotel/@name");
                            if (AvailabilitySearchResult != null && string.IsNullOrEmpty(roomRS.HotelName)) roomRS.HotelName = AvailabilitySearchResult.Value;
                            // City fields always come from the request, not from the supplier
                            // response.
                            HotelProperty.GetCityInfo(ref roomRS, _searchRequest.Request.HotelCity);
                            roomRS.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                            RoomsType singleRoom = new RoomsType();
                            rooms = new List<RoomsType>();
                            RoomsType room = new RoomsType();
                            XmlNodeList roomAvailList = hotelDetail.SelectNodes("Result");
                            room = new RoomsType();
                            //---------For Each Room Wise--------
                            foreach (XmlNode roomAvail in hotelDetail.SelectNodes("Result"))
                            {
                                otherrooms = new List<string>();
                                mealList = new List<string>();
                                room = new RoomsType();
                                room.Status = "CheckRates";
                                int seqNo = 1;
                                roomnodes = roomAvail.SelectNodes("Room");
                                foreach (XmlNode roomnode in roomnodes)
                                {
                                    AvailabilitySearchResult = roomnode.SelectSingleNode("CancellationPolicyStatus");
                                    // Builds the room name by dropping parentheses and appending
                                    // the cancellation policy status after '-' unless it is
                                    // "unknown". For example, "Double (Sea)" with status X becomes
                                    // "Double Sea-X".
                                    otherrooms.Add(roomnode.SelectSingleNode("RoomType/@text").InnerText.Replace("(", "").Replace(")", "") + ((AvailabilitySearchResult != null && AvailabilitySearchResult.InnerText.ToLower() != "unknown") ? "-" + AvailabilitySearchResult.InnerText : ""));
                                    // MealType is required here; a room without it throws, and the
                                    // catch below turns the whole result into a serialized error.
                                    mealList.Add(roomnode.SelectSingleNode("MealType/@text").InnerText);
                                    //Messages--RoomLevel
                                    roomnodes = roomnode.SelectNodes("Messages/Message");
                                    if (roomnodes != null && roomnodes.Count > 0)
                                    {
                                        foreach (XmlNode roomNode in roomnodes)
                                        {
                                            // A message Type is added once per room, keeping the
                                            // first text seen for it, as an HTML fragment with a
                                            // bold label.
                                            if (room.AdditionalDetails != null) room.AdditionalDetails += (room.AdditionalDetails.Contains("<b>" + roomNode.SelectSingleNode("Type").InnerText + "</b> :") ? "" : "<b>" + roomNode.SelectSingleNode("Type").InnerText + "</b> :" + roomNode.SelectSingleNode("Text").InnerText + "<br/>");
                                            else room.AdditionalDetails += "<b>" + roomNode.SelectSingleNode("Type").InnerText + "</b> :" + roomNode.SelectSingleNode("Text").InnerText + "<br/>";

                                        }
                                    }
                                    roomnodes = roomnode.SelectNodes("Extras/Extra");
                                    if (roomnodes != null && roomnodes.Count > 0)
                                    {
                                        foreach (XmlNode roomNode in roomnodes)
                                        {
                                            // Extra names are appended on every occurrence without
                                            // any duplicate check.
                                            room.AdditionalDetails += roomNode.Attributes["name"].InnerText + "<br/>";
                                        }
                                    }
                                    //Total Price at Room Level, in the requested currency (Authority/Currency), as in the search
                                    room.TotalPrice += Math.Round(Convert.ToDecimal(roomnode.SelectSingleNode("Price/@amt").InnerText), 2);
                                    seqNo++;
                                }
                                // Both values are built from lists kept in Room order, one entry
                                // per room of this combination.
                                room.RoomType = HotelRoomsInfo.GetHotelRoomInfo(otherrooms);
                                room.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(mealList);
                                // The Result id is the quote id. CheckRatesRQ and GetBookingRQ
                                // later read it back as the first '|' part of RoomTypeCode.
                                quoteId = roomAvail.Attributes["id"].InnerText;
                                // Makes RoomTypeCode from the quote id, the source id and
                                // GetInfo's output, joined by '|'. Because room is new for each
                                // Result, RoomTypeCode starts empty and gets no '^' prefix. The
                                // currency comes from the response root, and a missing Currency
                                // element throws.
                                room.RoomTypeCode += (string.IsNullOrEmpty(room.RoomTypeCode) ? "" : "^") + quoteId + "|" + roomRS.SourceId + "|" + GetInfo(room.TotalPrice, priceResponse.SelectSingleNode("AvailabilitySearchResult/Currency").InnerText, DateTime.Now.ToString());
                                // Every room receives the same amenity object and the same
                                // facilities string taken from static data.
                                room.RoomAmenities = ObjBasicAmenity;
                                room.OtherFacilities = otherFacilities;
                                rooms.Add(room);
                            }
                            roomRS.RoomTypes = rooms.ToArray();
                            response = Common.Serialize(roomRS);
                        }
                    }
                }
                else response = pPriceRS;
            }
            catch (Exception ex)
            {
                // Any parse failure returns a serialized error in place of room data, and the
                // failure is also logged.
                response = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, EventType.HotelPrice.ToString(), ex.Message, ex.ToString(), "Stuba");
            }
            return response;
        }
        /// <summary>
        /// Gives response from supplier
        /// </summary>
        /// <param name="pRequest">request</param>
        /// <param name="pSearchRS">response</param>
        /// <returns>boolean true for success object and false for failure object</returns>
        private bool GetSupplierRS(string pRequest, ref string pSearchRS)
        {
            try
            {
                // Every operation posts to this one endpoint, and only the XML body tells the
                // operations apart.
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(new Uri(HotelActionURL));
                // A value of -1 disables the timeout, so the call waits until the server replies
                // or the connection fails.
                webRequest.Timeout = -1;
                webRequest.Method = "POST";
                // ContentLength must equal the UTF-8 byte count of the buffer written below, or
                // the send fails.
                webRequest.ContentLength = System.Text.Encoding.UTF8.GetByteCount(pRequest);
                webRequest.ContentType = "text/xml";
                // Asks the server for compressed content. The branch below handles the gzip case.
                webRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                byte[] lbPostBuffer = System.Text.Encoding.UTF8.GetBytes(pRequest);
                using (Stream postStream = webRequest.GetRequestStream())
                {
                    // Add the post data to the web request
                    postStream.Write(lbPostBuffer, 0, lbPostBuffer.Length);
                    postStream.Close();
                }
                // Get the response
                using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
                {
                    // Only a gzip Content-Encoding, compared case-insensitively, is decompressed.
                    // Any other body is read as it arrives.
                    if (webResponse.Headers.Get("Content-Encoding") != null && webResponse.Headers.Get("Content-Encoding").ToLower() == "gzip")
                    {
                        StreamReader streamRead = new StreamReader(new GZipStream(webResponse.GetResponseStream(), CompressionMode.Decompress));
                        pSearchRS = streamRead.ReadToEnd();
                    }
                    else
                    {
                        StreamReader streamRead = new StreamReader(webResponse.GetResponseStream());
                        pSearchRS = streamRead.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure, pSearchRS receives a serialized error and the method returns
                // false, so callers must check the bool before parsing.
                pSearchRS = Audit.SerializeError(ex.Message, traceid);
                // Logged under the HotelSearch event type whatever operation made the call.
                Audit.Add(traceid, EventType.HotelSearch.ToString(), ex.Message, ex.ToString(), "Stuba");
                return false;
            }
            return true;
        }
        /// <summary>
        /// Hotel booking
        /// </summary>
        /// <param name="BookRequest"></param>
        /// <returns></returns>
        public string Book(HotelBookRQ BookRequest)
        {
            // Stays empty when credentials are missing or when an exception escapes the parse.
            string supplierResponse = string.Empty;
            bool hotelStatus = false;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string request = string.Empty, BookingRS = string.Empty;                
                // The trace id is set after the credential lookup here, so getCredentials sees the
                // previous value.
                traceid = BookRequest.TraceId;
                try
                {
                    request = GetBookingRQ(BookRequest);
                    // The supplier is called only when the IsBookingLive setting is exactly "1".
                    // Otherwise BookingRS stays empty and the parse reports Fail. The call's bool
                    // is ignored, and a failed call leaves serialized error text that also parses
                    // to Fail.
                    if (Convert.ToString(ConfigurationManager.AppSettings["IsBookingLive"]) == "1") GetSupplierRS(request, ref BookingRS);
                    supplierResponse = GetBookingRS(BookingRS, BookRequest, ref hotelStatus);
                    // A booking detail row is written for success and failure alike, carrying the
                    // request, the raw reply, the engine request and the parsed result.
                    Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "Stuba", BookRequest.Agent.UserName, hotelStatus.ToString(), request, BookingRS, Common.Serialize(BookRequest), supplierResponse, "Stuba");               
                }
                catch (Exception ex)
                { Audit.Add(traceid, EventType.HotelBook.ToString(), "exception while parsing booking response: Exception- " + ex.Message, ex.ToString() + " | Request:-" + request, "Stuba"); }
                
            }
            else Audit.Add(traceid, EventType.HotelBook.ToString(), "Credentials Not Found", "", "Stuba");
            return supplierResponse;
        }
        /// <summary>
        /// For Booking Request
        /// </summary>
        /// <param name="BookRequest"></param>
        /// <returns></returns>
        public string GetBookingRQ(HotelBookRQ BookRequest)
        {
            // Produces the same body as CheckRatesRQ except that Adult is written as an open and
            // close pair and CommitLevel is confirm, which commits the booking.
            StringBuilder bookRequest = new StringBuilder();
            bookRequest.Append("<?xml version='1.0'?>");
            bookRequest.Append("<BookingCreate xmlns='http://www.reservwire.com/namespace/WebServices/Xml'>");
            bookRequest.Append("<Authority xmlns='http://www.reservwire.com/namespace/WebServices/Xml'>");
            bookRequest.Append("<Org>" + _AgencyId + "</Org>");
            bookRequest.Append("<User>" + _userName + "</User>");
            bookRequest.Append("<Password>" + _password + "</Password>");
            bookRequest.Append("<Language>en</Language>");
            bookRequest.Append("<Currency>" + XmlEscape(BookRequest.GeneralInfo.RequestedCurrency) + "</Currency>");
            bookRequest.Append("<TestDebug>false</TestDebug>");
            bookRequest.Append("<Version>1.28</Version>");
            bookRequest.Append("</Authority>");
            // The quote id is the first '|' part of the RoomTypeCode produced by GetRoomRS.
            bookRequest.Append("<QuoteId>" + XmlEscape(BookRequest.Accommodation.RoomTypeCode.Split('|')[0]) + "</QuoteId>");
            bookRequest.Append("<HotelStayDetails>");
            // One Room per booked room, holding its adults and then its children in the order
            // given.
            for (int i = 0; i <= BookRequest.Rooms.Length - 1; i++)
            {
                bookRequest.Append("<Room>");
                bookRequest.Append("<Guests>");
                for (int j = 0; j <= BookRequest.Rooms[i].Adults.Length - 1; j++)
                {
                    bookRequest.Append("<Adult title=" + "'" + XmlEscape(BookRequest.Rooms[i].Adults[j].Title) + "'" + " first=" + "'" + XmlEscape(BookRequest.Rooms[i].Adults[j].FirstName) + "'" + " last=" + "'" + XmlEscape(BookRequest.Rooms[i].Adults[j].LastName) + "'" + ">");
                    bookRequest.Append("</Adult>");
                }
                // Childs may be null or empty, and then no Child element is written.
                if (BookRequest.Rooms[i].Childs != null && BookRequest.Rooms[i].Childs.Length !=0 )
                {
                    for (int j = 0; j <= BookRequest.Rooms[i].Childs.Length - 1; j++)
                    {
                        bookRequest.Append("<Child age=" + "'" + XmlEscape(BookRequest.Rooms[i].Childs[j].Age) + "'" + " title=" + "'" + XmlEscape(BookRequest.Rooms[i].Childs[j].Title) + "'" + " first=" + "'" + XmlEscape(BookRequest.Rooms[i].Childs[j].FirstName) + "'" + " last=" + "'" + XmlEscape(BookRequest.Rooms[i].Childs[j].LastName) + "'" + " />");
                    }
                }
                bookRequest.Append("</Guests>");
                bookRequest.Append("</Room>");
            }
            bookRequest.Append("</HotelStayDetails>");
            bookRequest.Append("<HotelSearchCriteria>");
            bookRequest.Append("<AvailabilityStatus>allocation</AvailabilityStatus>");
            bookRequest.Append("<DetailLevel>full</DetailLevel>");
            bookRequest.Append("</HotelSearchCriteria>");
            // confirm asks the supplier to commit the booking, unlike prepare in CheckRatesRQ.
            bookRequest.Append("<CommitLevel>confirm</CommitLevel>");
            bookRequest.Append("</BookingCreate>");
            return bookRequest.ToString();
        }
        /// <summary>
        /// Gives Booking Response
        /// </summary>
        /// <param name="BookingRS">Supplier Booking Response</param>
        /// <param name="BookingRQ">Hotel Book Request</param>
        /// <param name="status">For output status</param>
        /// <returns></returns>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            string response = string.Empty;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // An empty reply leaves the document empty, the Booking node below is then null,
                // and the result is Fail.
                if (!string.IsNullOrEmpty(BookingRS))
                    xmlDoc.LoadXml(BookingRS);
                HotelBookRS HotelBookingService = new HotelBookRS();
                XmlNode BookingCreateResult = xmlDoc.SelectSingleNode("BookingCreateResult/Booking");
                HotelBookingService.FileBookingId = BookingRQ.FileBookingId;
                // Fail is the default, so only the confirmed branch can report Success.
                HotelBookingService.Status = "Fail";
                if (BookingRQ.GeneralInfo.RequestedCurrency != "GBP")
                    ConversionRate = BookingRQ.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                // Only the status text "confirmed" counts. A Booking node without
                // HotelBooking/Status throws, and the outer catch returns the exception message
                // instead of a serialized result.
                if (BookingCreateResult != null && BookingCreateResult.SelectSingleNode("HotelBooking/Status").InnerText == "confirmed")
                {
                    try
                    {
                        // The supplier booking id stored here is later sent as SupplierRef by
                        // CancelBookingRQRS.
                        HotelBookingService.SupplierRef = BookingCreateResult.SelectSingleNode("Id").InnerText;
                        if (BookingCreateResult.SelectSingleNode("HotelBooking/VoucherInfo") != null)
                        {
                            HotelBookingService.Payable_By = new Payable_By();
                            HotelBookingService.Payable_By.Name = BookingCreateResult.SelectSingleNode("HotelBooking/VoucherInfo/PayableBy").InnerText;
                            HotelBookingService.Payable_By.Locator = BookingCreateResult.SelectSingleNode("HotelBooking/VoucherInfo/VoucherRef").InnerText;
                        }


                        XmlNodeList Rooms = xmlDoc.SelectNodes("BookingCreateResult/Booking/HotelBooking");
                        HotelBookingService.ImportantInfo += "Cancelation Policy<br/>";
                        // Rooms are labelled from 1 in HotelBooking node order; for example, two
                        // nodes give Room1 and Room2.
                        for (int r = 1; r <= Rooms.Count; r++)
                        {
                            XmlNodeList Cancelations = Rooms.Item(r - 1).SelectNodes("Room/CanxFees/Fee");
                            foreach (XmlNode Cancel in Cancelations)
                            {
                                // A fee with a from attribute starts at that date, otherwise at
                                // the current time. Both run to the requested stay end, with the
                                // amount rounded to 2 places.
                                if (Cancel.Attributes["from"] != null)
                                    HotelBookingService.ImportantInfo += "Room" + r + ": From " + Cancel.Attributes["from"].InnerText + " To " + BookingRQ.StayDateRange.End + " Cancelation Charge=" + Math.Round(Convert.ToDecimal(Cancel.SelectSingleNode("Amount/@amt").InnerText), 2) + "<br/>";
                                else HotelBookingService.ImportantInfo += "Room" + r + ": From " + DateTime.Now + " To " + BookingRQ.StayDateRange.End + " Cancelation Charge=" + Math.Round(Convert.ToDecimal(Cancel.SelectSingleNode("Amount/@amt").InnerText), 2) + "<br/>";
                            }
                        }
                        // Set only after every fee has parsed, so a failure partway leaves status
                        // false.
                        status = true;
                        HotelBookingService.Status = "Success";
                    }
                    catch (Exception ex)
                    {
                        // A failure inside the confirmed branch puts the exception message in
                        // Status, and the object is still serialized.
                        HotelBookingService.Status = ex.Message;
                        Audit.Add(traceid, EventType.HotelBook.ToString(), ex.Message, ex.ToString(), "Stuba");
                    }
                }
                response = Common.Serialize(HotelBookingService);
            }
            catch (Exception ex)
            {
                // Only exceptions from loading or from the currency lookup reach here, and the
                // caller then receives plain text, not XML.
                response = ex.Message;
                Audit.Add(traceid, EventType.HotelBook.ToString(), ex.Message, ex.ToString(), "Stuba");
            }
            return response;
        }

        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            string response = string.Empty, supplierResponse = string.Empty;
            // The trace id is set before the credential lookup here, unlike in Search and Book.
            traceid = CheckRatesRequest.TraceId;
            if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
            {
                string request = string.Empty;
                try
                {
                    // Builds a prepare-level BookingCreate that prices the quote without
                    // committing it.
                    request = CheckRatesRQ(CheckRatesRequest);
                    Audit.SaveXml("Stuba/Booking/CheckRates_RQ_" + traceid, request);
                }
                catch (Exception ex)
                { Audit.Add(traceid, EventType.HotelCheckRates.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "Stuba"); }
                // An empty request from a failed build is still posted, and the failure shows up
                // in the audit text.
                if (GetSupplierRS(request, ref supplierResponse))
                {
                    try
                    {
                        Audit.SaveXml("Stuba/Booking/CheckRates_RS_" + traceid, supplierResponse);
                        // Returns the serialized CheckRatesRS. The response stays empty when the
                        // post or the parse fails.
                        response = CheckRatesRS(supplierResponse, CheckRatesRequest);
                        Audit.Add(traceid, EventType.HotelCheckRates.ToString(), "successfully done supplier prebooking", "Request:- " + request + " Response:-" + supplierResponse, "Stuba",true);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.HotelCheckRates.ToString(), "exception while parsing prebooking response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + request, "Stuba");
                    }
                }
                else Audit.Add(traceid, EventType.HotelCheckRates.ToString(), "exception while supplier booking interation", "Request:-" + request + " Response:-" + supplierResponse, "Stuba");
            }
            else
                Audit.Add(traceid, EventType.HotelCheckRates.ToString(), "Credentials Not Found", "", "Stuba");
            return response;
        }

        /// <summary>
        /// Produces the same body as GetBookingRQ except that Adult is self-closing and CommitLevel
        /// is prepare.
        /// </summary>
        private string CheckRatesRQ(CheckRatesRQ CheckRequest)
        {
            StringBuilder bookRequest = new StringBuilder();
            bookRequest.Append("<?xml version='1.0'?>");
            bookRequest.Append("<BookingCreate xmlns='http://www.reservwire.com/namespace/WebServices/Xml'>");
            bookRequest.Append("<Authority xmlns='http://www.reservwire.com/namespace/WebServices/Xml'>");
            bookRequest.Append("<Org>" + _AgencyId + "</Org>");
            bookRequest.Append("<User>" + _userName + "</User>");
            bookRequest.Append("<Password>" + _password + "</Password>");
            bookRequest.Append("<Language>en</Language>");
            bookRequest.Append("<Currency>" + XmlEscape(CheckRequest.GeneralInfo.RequestedCurrency) + "</Currency>");
            bookRequest.Append("<TestDebug>false</TestDebug>");
            bookRequest.Append("<Version>1.28</Version>");
            bookRequest.Append("</Authority>");
            // Reads the quote id from the first '|' part of RoomTypeCode, as GetBookingRQ does.
            bookRequest.Append("<QuoteId>" + XmlEscape(CheckRequest.Accommodation.RoomTypeCode.Split('|')[0]) + "</QuoteId>");
            bookRequest.Append("<HotelStayDetails>");
            for (int i = 0; i <= CheckRequest.Rooms.Length - 1; i++)
            {
                bookRequest.Append("<Room>");
                bookRequest.Append("<Guests>");
                for (int j = 0; j <= CheckRequest.Rooms[i].Adults.Length - 1; j++)
                {
                    bookRequest.Append("<Adult title=" + "'" + XmlEscape(CheckRequest.Rooms[i].Adults[j].Title) + "'" + " first=" + "'" + XmlEscape(CheckRequest.Rooms[i].Adults[j].FirstName) + "'" + " last=" + "'" + XmlEscape(CheckRequest.Rooms[i].Adults[j].LastName) + "'" + "/>");
                }
                if (CheckRequest.Rooms[i].Childs != null && CheckRequest.Rooms[i].Childs.Length != 0)
                {
                    for (int j = 0; j <= CheckRequest.Rooms[i].Childs.Length - 1; j++)
                    {
                        bookRequest.Append("<Child age=" + "'" + XmlEscape(CheckRequest.Rooms[i].Childs[j].Age) + "'" + " title=" + "'" + XmlEscape(CheckRequest.Rooms[i].Childs[j].Title) + "'" + " first=" + "'" + XmlEscape(CheckRequest.Rooms[i].Childs[j].FirstName) + "'" + " last=" + "'" + XmlEscape(CheckRequest.Rooms[i].Childs[j].LastName) + "'" + " />");
                    }
                }
                bookRequest.Append("</Guests>");
                bookRequest.Append("</Room>");
            }
            bookRequest.Append("</HotelStayDetails>");
            bookRequest.Append("<HotelSearchCriteria>");
            bookRequest.Append("<AvailabilityStatus>allocation</AvailabilityStatus>");
            bookRequest.Append("<DetailLevel>full</DetailLevel>");
            bookRequest.Append("</HotelSearchCriteria>");
            // prepare prices the quote and returns fees and messages without confirming the
            // booking.
            bookRequest.Append("<CommitLevel>prepare</CommitLevel>");
            bookRequest.Append("</BookingCreate>");
            return bookRequest.ToString();
        }

        private string CheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            string response = string.Empty;
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(PreBookingRS);                
                CheckRatesRS CheckRatesService = new CheckRatesRS();
                XmlNode BookingCreateResult = xmlDoc.SelectSingleNode("BookingCreateResult/Booking");
                CheckRatesService.TraceId = traceid;
                CheckRatesService.Status = "Fail";
                if (CheckRatesRequest.GeneralInfo.RequestedCurrency != "GBP")
                    ConversionRate = CheckRatesRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                // Any status other than "unavailable" counts as a priced offer. A Booking node
                // without HotelBooking/Status throws, and the outer catch handles it.
                if (BookingCreateResult != null && BookingCreateResult.SelectSingleNode("HotelBooking/Status").InnerText != "unavailable")
                {
                    try
                    {
                        // On success, TraceId carries the request's RoomTypeCode in place of the
                        // trace id.
                        CheckRatesService.TraceId = CheckRatesRequest.Accommodation.RoomTypeCode;
                        decimal total = 0;
                        // The total is the sum of TotalSellingPrice over all rooms; for example,
                        // 120.5 plus 80 ends as "200.50" after rounding.
                        XmlNodeList Prices = BookingCreateResult.SelectNodes("HotelBooking/Room/TotalSellingPrice/@amt");
                        foreach (XmlNode Price in Prices)
                        {
                            total += Convert.ToDecimal(Price.InnerText);
                        }
                        XmlNodeList HotelMessages = BookingCreateResult.SelectNodes("HotelBooking/Room/Messages/Message");
                        foreach (XmlNode HotelMessage in HotelMessages)
                        {
                            // Messages are de-duplicated by Type and Text joined with no
                            // separator, using a substring test on the accumulated text.
                            if (CheckRatesService.ImportantInfo == null || (!CheckRatesService.ImportantInfo.Contains(HotelMessage.SelectSingleNode("Type").InnerText + HotelMessage.SelectSingleNode("Text").InnerText)))
                                CheckRatesService.ImportantInfo = CheckRatesService.ImportantInfo + HotelMessage.SelectSingleNode("Type").InnerText + HotelMessage.SelectSingleNode("Text").InnerText + "<br/>";
                        }
                        XmlNodeList Rooms = xmlDoc.SelectNodes("BookingCreateResult/Booking/HotelBooking");
                        // Cancellation lines follow the messages and use the same format as in
                        // GetBookingRS.
                        CheckRatesService.ImportantInfo += "Cancelation Policy<br/>";
                        for (int r = 1; r <= Rooms.Count; r++)
                        {
                            XmlNodeList Cancelations = Rooms.Item(r - 1).SelectNodes("Room/CanxFees/Fee");
                            foreach (XmlNode Cancel in Cancelations)
                            {
                                if (Cancel.Attributes["from"] != null)
                                    CheckRatesService.ImportantInfo += "Room" + r + ": From " + Cancel.Attributes["from"].InnerText + " To " + CheckRatesRequest.StayDateRange.End + " Cancelation Charge=" + Math.Round(Convert.ToDecimal(Cancel.SelectSingleNode("Amount/@amt").InnerText), 2) + "<br/>";
                                else CheckRatesService.ImportantInfo += "Room" + r + ": From " + DateTime.Now + " To " + CheckRatesRequest.StayDateRange.End + " Cancelation Charge=" + Math.Round(Convert.ToDecimal(Cancel.SelectSingleNode("Amount/@amt").InnerText), 2) + "<br/>";
                            }
                        }
                        // The variable is reused to point at VoucherInfo, and payment details are
                        // filled only when that node exists.
                        BookingCreateResult = BookingCreateResult.SelectSingleNode("HotelBooking/VoucherInfo");
                        if (BookingCreateResult != null)
                        {
                            CheckRatesService.Payable_By = new Payable_By();
                            CheckRatesService.Payable_By.Name = BookingCreateResult.SelectSingleNode("PayableBy").InnerText;
                            CheckRatesService.Payable_By.Locator = BookingCreateResult.SelectSingleNode("VoucherRef").InnerText;
                        }
                        CheckRatesService.TotalAmount = Convert.ToString(Math.Round(total, 2));
                        CheckRatesService.Status = "Success";
                    }
                    catch (Exception ex)
                    {
                        CheckRatesService.Status = ex.Message;
                        Audit.Add(traceid, EventType.HotelCheckRates.ToString(), ex.Message, ex.ToString(), "Stuba");
                    }
                }
                else if (BookingCreateResult != null) CheckRatesService.Status = "unavailable";
                response = Common.Serialize(CheckRatesService);
            }
            catch (Exception ex)
            {
                // Load or currency lookup failures return the bare exception message.
                response = ex.Message;
                Audit.Add(traceid, EventType.HotelCheckRates.ToString(), ex.Message, ex.ToString(), "Stuba");
            }
            return response;
        }

        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string responseSupplier = string.Empty, cancelResponse = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    // This body is built without the XML declaration the other builders write.
                    StringBuilder request = new StringBuilder();
                    request.Append("<BookingCancel xmlns='http://www.reservwire.com/namespace/WebServices/Xml'>");
                    request.Append("<Authority xmlns='http://www.reservwire.com/namespace/WebServices/Xml'>");
                    request.Append("<Org>" + _AgencyId + "</Org>");
                    request.Append("<User>" + _userName + "</User>");
                    request.Append("<Password>" + _password + "</Password>");
                    request.Append("<Language>en</Language>");
                    request.Append("<Currency>" + XmlEscape(CancelRequest.GeneralInfo.RequestedCurrency) + "</Currency>");
                    request.Append("<TestDebug>false</TestDebug>");
                    request.Append("<Version>1.28</Version>");
                    request.Append("</Authority>");
                    // SupplierRef is expected to hold the supplier booking id that GetBookingRS
                    // stored.
                    request.Append("<BookingId>" + XmlEscape(CancelRequest.SupplierRef) + "</BookingId>");
                    request.Append("<CommitLevel>confirm</CommitLevel>");
                    request.Append("</BookingCancel>");
                    Audit.SaveXml("Stuba/Cancel/RQ_" + traceid, request.ToString());
                    // When the post fails, the method returns empty, with only GetSupplierRS's log
                    // entry.
                    if (GetSupplierRS(request.ToString(), ref responseSupplier))
                    {
                        try
                        {
                            Audit.SaveXml("Stuba/Cancel/RS_" + traceid, responseSupplier);
                            XmlDocument xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(responseSupplier);
                            
                            HotelCancelRQRS resResponse = new HotelCancelRQRS();
                            decimal TotalPrice = 0;
                            XmlNode BookingCancelResult = xmlDoc.SelectSingleNode("BookingCancelResult/Booking");
                            resResponse.CancelId = CancelRequest.FileBookingId;
                            // Only the status text "cancelled" counts as confirmed; any other
                            // reply, or a missing Booking node, gives Fail.
                            if (BookingCancelResult != null && BookingCancelResult.SelectSingleNode("HotelBooking/Status").InnerText == "cancelled")
                            {
                                resResponse.CancelStatus = "Confirmed";
                                XmlNodeList Cancelations = BookingCancelResult.SelectNodes("Charge");
                                foreach (XmlNode Cancel in Cancelations)
                                {
                                    // The charge total is the sum of TotalSellingPrice over all
                                    // Charge nodes, and no charges gives "0".
                                    TotalPrice += Convert.ToDecimal(Cancel.SelectSingleNode("TotalSellingPrice/@amt").InnerText);
                                }
                                resResponse.CancellationCharge = TotalPrice.ToString();
                                // CancelId keeps the engine's file id, while FileBookingId takes
                                // the supplier's HotelBooking Id.
                                resResponse.FileBookingId = BookingCancelResult.SelectSingleNode("HotelBooking/Id").InnerText;
                            }
                            else
                                resResponse.CancelStatus = "Fail";
                            cancelResponse = Common.Serialize(resResponse);
                        }
                        catch (Exception ex)
                        {
                            // Parse failures are logged and leave cancelResponse empty.
                            Audit.Add(traceid, EventType.HotelBookingCancel.ToString(), ex.Message, ex.ToString(), "Stuba");
                        }
                    }
                }
                else Audit.Add(traceid, EventType.HotelBookingCancel.ToString(), "Credentials Not Found", "", "Stuba");
            }
            catch (Exception ex)
            {
                // Only failures outside the parse reach here, such as credential lookup errors,
                // and they return the message without logging.
                cancelResponse = ex.Message;
            }
            return cancelResponse;
        }
        /// <summary>
        /// Get Credentials
        /// </summary>
        /// <param name="AgentSupplierMapping"></param>
        /// <returns></returns>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            // Loads the three credential fields by ref, using the current traceid and a fixed
            // supplier key. Returns whether credentials were found.
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref _AgencyId, traceid, "STU",true);
        }
        private string GetInfo(decimal total, string currency, string Cancelpolicy)
        {
            // Joins the total, the currency and the third argument with '|' and passes the text to
            // EncryptDecryptData.Encode. The result becomes the last segment of RoomTypeCode.
            return EncryptDecryptData.Encode(total + "|" + currency + "|" + Cancelpolicy);
        }
        private static string XmlEscape(object value)
        {
            // Convert.ToString turns null into an empty string, and SecurityElement.Escape
            // replaces the characters <, >, &, " and ' with entities, so values can't break the
            // element or quoted attribute they are written into.
            return SecurityElement.Escape(Convert.ToString(value)) ?? string.Empty;
        }
    }
}
