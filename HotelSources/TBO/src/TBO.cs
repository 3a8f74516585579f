/*
 * Connects the hotel engine to one supplier's SOAP hotel service. It turns engine request objects
 * into supplier XML, and supplier replies back into engine responses, for search, room pricing,
 * rate checking, booking and cancellation. Each public call loads credentials into instance
 * fields, builds a body and sends it through GetSupplierRS, which wraps it in an envelope and
 * strips the reply to namespace-free XML for XPath parsing. Steps pass data through XML saved
 * under the trace id and through a packed RoomTypeCode string, so Search, Price, CheckRates and
 * Book must run in that order with one trace id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using Core;
using HotelBookingEngine;
using System.IO.Compression;
using System.Data;

namespace HotelSources
{
    /// <summary>
    /// Implements IHotel for this supplier. Each public method reads its own trace id and
    /// credentials from its argument, but the methods also rely on the shared fields below and on
    /// XML saved by earlier calls. Changing a save key in one method therefore means changing the
    /// matching fetch key in the method that reloads it.
    /// </summary>
    public class TBO : IHotel
    {
        /// <summary>
        /// Both start as placeholder text. getCredentials overwrites them by reference from the
        /// agent-supplier mapping before any request is sent, and GetSupplierRS places them in the
        /// SOAP Credentials header.
        /// </summary>
        public string _userName = "YOUR_USERNAME";
        public string _password = "YOUR_PASSWORD";
        /// <summary>
        /// Filled by getCredentials along with the user name and password; the methods here do not
        /// read it.
        /// </summary>
        public string _Branch = "";
        /// <summary>
        /// Holds the request from the latest Search or Price call. GetSearchRQ, GetSearchRS,
        /// GetPriceRQ, GetRoomRS and the cancellation parsers read it instead of taking it as an
        /// argument, so they depend on Search or Price having set it first.
        /// </summary>
        private HotelSearchRQ _searchRequest = null;
        /// <summary>
        /// Current trace id, set at the start of each public call. It is used for every audit entry
        /// and as the suffix of every saved XML key, which is how later steps find the XML that
        /// earlier steps saved.
        /// </summary>
        private string traceid = string.Empty;
        public static string HotelActionURL = "https://api.tbotechnology.in/hotelapi_v7/hotelservice.svc";

        #region Search Hotel
        public TBO()
        {

        }

        /// <summary>
        /// Checks credentials, builds the search XML, sends it, parses the hotels into response,
        /// and saves both request and raw reply under the trace id. Errors never escape; they only
        /// produce audit entries, and response keeps whatever hotels were added before the failure.
        /// </summary>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    string request = string.Empty;
                    string searchResultsXML = string.Empty;
                    // Stored first because GetSearchRQ and GetSearchRS read the request and trace
                    // id from the fields, not from parameters.
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;

                    try
                    {
                        // If building throws, the error is logged and the still-empty request is
                        // passed on to GetSupplierRS.
                        request = GetSearchRQ();
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.HotelSearch.ToString(), "error while generating search request:-" + ex.Message, ex.ToString(), "TBO");
                    }

                    // GetSupplierRS returns true only when the reply contains status code 01. It
                    // also replaces request with the full envelope, password masked, so the
                    // request saved and logged below is that masked envelope.
                    if (GetSupplierRS(ref request, ref searchResultsXML, "HotelSearch"))
                    {
                        try
                        {
                            Audit.SaveXml("TBO/Cert/HotelSearchRQ_" + traceid, request);
                            GetSearchRS(searchResultsXML, ref response);
                            Audit.Add(traceid, EventType.HotelSearch.ToString(), "successfull supplier interation", "Request:- " + request + " Response:-" + searchResultsXML, "TBO", true);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.HotelSearch.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + request, "TBO");
                        }
                    }
                    else
                    {
                        Audit.Add(traceid, EventType.HotelSearch.ToString(), "exception while supplier interation", "Request:-" + request + " Response:-" + searchResultsXML, "TBO");
                    }

                    // Written on success and failure alike, under the key that Price later loads
                    // to read the SessionId and the hotel list.
                    Audit.SaveXml("TBO/Cert/HotelSearchRS_" + traceid, searchResultsXML);
                }
                else
                    Audit.Add(traceid, EventType.HotelSearch.ToString(), "Credentials Not Found", "", "TBO");
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.HotelSearch.ToString(), ex.Message, ex.ToString(), "TBO");
            }
        }
        /// <summary>
        /// Runs the room availability step for one hotel picked from an earlier search with the
        /// same trace id. It reloads the saved search reply, asks the supplier for that hotel's
        /// room combinations, and returns them as serialized HotelRoomRS XML. Returns an empty
        /// string when credentials are missing or when the exchange or parsing fails outside
        /// GetRoomRS; GetRoomRS itself returns serialized error XML on its own failures.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest)
        {
            string response = string.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                string request = string.Empty;
                string priceRS = string.Empty;

                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;
                // Declared outside the try so the same loaded search document reaches GetRoomRS,
                // which reads hotel info, ResultIndex and SessionId from it.
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(Core.Audit.FetchHotelXml("TBO/Cert/HotelSearchRS_" + traceid));
                    // The SessionId from the saved search reply ties this availability call to
                    // that search.
                    request = GetPriceRQ(doc.SelectSingleNode("HotelSearchResponse/SessionId").InnerText);
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.HotelAvailSearch.ToString(), "error while generating search request: Exception - " + ex.Message, ex.ToString() + " | Request:-" + request, "TBO");
                }

                if (GetSupplierRS(ref request, ref priceRS, "AvailableHotelRooms"))
                {
                    try
                    {
                        Audit.SaveXml("TBO/Cert/HotelRoomAvailabilityRQ_" + traceid, request);
                        // Only the last '|' segment of the hotel id is passed on, and GetRoomRS
                        // compares its part before 'a' with each HotelCode in the saved search.
                        // Example: a HotelId ending in 1234a7 passes 1234a7 and matches hotels
                        // whose HotelCode is 1234.
                        response = GetRoomRS(priceRS, pSearchRequest.Request.HotelRef.HotelId.Split('|').Last(), doc);
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.TBO, response);
                        Audit.Add(traceid, EventType.HotelAvailSearch.ToString(), "successfull supplier interation", "Request:- " + request + " Response:-" + priceRS, "TBO", true);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.HotelAvailSearch.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + request, "TBO");
                    }
                }
                else
                {
                    Audit.Add(traceid, EventType.HotelAvailSearch.ToString(), "exception while supplier interation", "Request:-" + request + " Response:-" + priceRS, "TBO");
                }
                // Saved unconditionally. When the pre-book check reports no price change,
                // GetBookingRQ reloads this key, so the booked room rates then come from this
                // reply.
                Audit.SaveXml("TBO/Cert/HotelRoomAvailabilityRS_" + traceid, priceRS);
            }
            else
                Audit.Add(traceid, EventType.HotelAvailSearch.ToString(), "Credentials Not Found", "", "TBO");
            return response;
        }

        private string GetSearchRQ()
        {
            Request hlrq = _searchRequest.Request;
            StringBuilder sXML = new StringBuilder();
            sXML.Append("<hot:HotelSearchRequest>");
            sXML.Append("<hot:IsRoomInfoRequired>true</hot:IsRoomInfoRequired>");
            sXML.Append("<hot:CheckInDate>" + hlrq.StayDateRange.Start.ToString("yyyy-MM-dd") + "</hot:CheckInDate>");
            sXML.Append("<hot:CheckOutDate>" + hlrq.StayDateRange.End.ToString("yyyy-MM-dd") + "</hot:CheckOutDate>");
            sXML.Append("<hot:CityId>" + hlrq.HotelCity.TBOCode + "</hot:CityId>");
            sXML.Append("<hot:NoOfRooms>" + hlrq.Rooms.Count() + "</hot:NoOfRooms>");
            sXML.Append("<hot:GuestNationality>" + _searchRequest.GeneralInfo.ClientNationality + "</hot:GuestNationality>");
            sXML.Append("<hot:RoomGuests>");
            foreach (RoomStayCandidatesType Room in hlrq.Rooms)
            {
                // Guest counts are matched by PaxCode. The entry with code 8 supplies the child
                // count and ages and may be missing; the entry with code 10 supplies the adult
                // count, and First throws if it is absent.
                GuestCountType child = Room.GuestCounts.Where(a => a.PaxCode == "8").FirstOrDefault();
                sXML.Append("<hot:RoomGuest AdultCount='" + Room.GuestCounts.First(a => a.PaxCode == "10").Count.ToString() + "' ChildCount='" + (child != null ? child.Count.ToString() : "0") + "'>");
                if (child != null)
                {
                    sXML.Append("<hot:ChildAge>");
                    // Ages come from the comma-separated Age string, and only the first Count of
                    // them are sent. Example: Count 2 with Age "5,9,11" writes two int elements, 5
                    // and 9. An Age string with fewer entries than Count makes the index throw.
                    for (int i = 0; i <= Convert.ToInt32(child.Count) - 1; i++)
                    {
                        sXML.Append("<hot:int>" + child.Age.Split(',')[i].ToString() + "</hot:int>");
                    }
                    sXML.Append("</hot:ChildAge>");


                }
                sXML.Append("</hot:RoomGuest>");
            }
            sXML.Append("</hot:RoomGuests>");
            sXML.Append("<hot:PreferredCurrencyCode>" + _searchRequest.GeneralInfo.RequestedCurrency + "</hot:PreferredCurrencyCode>");
            // Asks for at most 200 hotel results per search.
            sXML.Append("<hot:ResultCount>200</hot:ResultCount>");
            sXML.Append("</hot:HotelSearchRequest>");
            return sXML.ToString();
        }

        /// <summary>
        /// Turns the search reply into HotelStay entries on response and grows the comma-separated
        /// filter strings for star ratings and bed types. Static hotel data is applied first
        /// through HotelProperty.GetCommonHotelInfo, and supplier values only fill fields it left
        /// empty. Any exception is logged and stops parsing, keeping the hotels already added.
        /// </summary>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response)
        {
            try
            {
                string key = string.Empty;
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.LoadXml(searchRS);
                XmlNode firstHotelResult = xmldoc.SelectSingleNode("HotelSearchResponse/HotelResultList/HotelResult");

                // An empty result list adds nothing and leaves the static data unloaded.
                if (firstHotelResult != null)
                {
                    List<string> traceId = new List<string>();
                    // Static hotel data for the city is loaded once per request object and kept on
                    // _searchRequest. GetRoomRS reuses it in the Price step when the same request
                    // object is passed.
                    if (_searchRequest.dsHotelData == null)
                    {
                        HotelStaticData hsd = new HotelStaticData();
                        hsd.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                        _searchRequest.dsHotelData = hsd.GetHotelDetail();
                    }

                    foreach (XmlNode hotelResultNode in xmldoc.SelectNodes("HotelSearchResponse/HotelResultList/HotelResult"))
                    {
                        HotelStay hotelResults = new HotelStay();
                        hotelResults.SourceId = (int)HotelSource.TBO;
                        key = string.Empty;
                        XmlNode basicPropertyInfo = hotelResultNode.SelectSingleNode("HotelInfo");
                        hotelResults.BasicPropertyInfo = new BasicPropertyInfoType();
                        if (basicPropertyInfo.SelectSingleNode("HotelPromotion") != null)
                            hotelResults.BasicPropertyInfo.Offer = basicPropertyInfo.SelectSingleNode("HotelPromotion").InnerText;
                        // The hotel code is the supplier HotelCode, the letter a, then
                        // ResultIndex; HotelCode 1234 with ResultIndex 7 gives 1234a7. GetPriceRQ
                        // and GetRoomRS split on 'a' to get both parts back, so this separator
                        // must stay in step with them.
                        hotelResults.BasicPropertyInfo.HotelCode = basicPropertyInfo.SelectSingleNode("HotelCode").InnerText + "a" + hotelResultNode.SelectSingleNode("ResultIndex").InnerText;
                        // Called after HotelCode is set and before the supplier fields below,
                        // which only fill what static data left empty.
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, "TBO", ref response, ref hotelResults);

                        XmlNode hotelname = basicPropertyInfo.SelectSingleNode("HotelName");
                        if (hotelname != null && string.IsNullOrEmpty(hotelResults.BasicPropertyInfo.HotelName))
                            hotelResults.BasicPropertyInfo.HotelName = hotelname.InnerText;

                        hotelname = basicPropertyInfo.SelectSingleNode("HotelAddress");
                        // The address is replaced only when static data gave none or gave no
                        // lines. It then holds the request's city name and the supplier address as
                        // its single line.
                        if (hotelname != null && (hotelResults.BasicPropertyInfo.Address == null || hotelResults.BasicPropertyInfo.Address.AddressLines == null))
                        {
                            hotelResults.BasicPropertyInfo.Address = new AddressType();
                            hotelResults.BasicPropertyInfo.Address.CityName = _searchRequest.Request.HotelCity.CityName;
                            hotelResults.BasicPropertyInfo.Address.AddressLines = new string[1];
                            hotelResults.BasicPropertyInfo.Address.AddressLines[0] = hotelname.InnerText;
                        }
                        hotelname = basicPropertyInfo.SelectSingleNode("Latitude");
                        if (hotelname != null && string.IsNullOrEmpty(hotelResults.BasicPropertyInfo.Latitude))
                            hotelResults.BasicPropertyInfo.Latitude = hotelname.InnerText;

                        hotelname = basicPropertyInfo.SelectSingleNode("Longitude");
                        if (hotelname != null && string.IsNullOrEmpty(hotelResults.BasicPropertyInfo.Longitude))
                            hotelResults.BasicPropertyInfo.Longitude = hotelname.InnerText;
                        hotelname = basicPropertyInfo.SelectSingleNode("Rating");
                        if (hotelname != null && string.IsNullOrEmpty(hotelResults.BasicPropertyInfo.StarRating))
                        {
                            // GetStar turns word ratings such as ThreeStar into digits. The filter
                            // check is a substring test, so each value is kept once; ratings 3, 4
                            // and 3 give "3,4".
                            hotelResults.BasicPropertyInfo.StarRating = GetStar(hotelname.InnerText);
                            if (response.Filter.HotelRating == null || !response.Filter.HotelRating.Contains(hotelResults.BasicPropertyInfo.StarRating))
                                response.Filter.HotelRating += (!string.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + hotelResults.BasicPropertyInfo.StarRating;
                        }
                        hotelname = basicPropertyInfo.SelectSingleNode("HotelPicture");

                        if (hotelname != null && string.IsNullOrEmpty(hotelResults.BasicPropertyInfo.HotelPictures))
                            hotelResults.BasicPropertyInfo.HotelPictures = hotelname.InnerText;
                        decimal TotalAmount = 0;
                        string BedType = string.Empty;
                        XmlNodeList roomTypes = hotelResultNode.SelectNodes("RoomDetails/Room");
                        foreach (XmlNode roomTypeBasic in roomTypes)
                        {
                            // Bed types are upper-cased before the checks, so the same type in
                            // different letter case counts once, both in the response-wide filter
                            // and in this hotel's own list.
                            BedType = roomTypeBasic.Attributes["RoomType"].InnerText.ToUpper();

                            if (!response.Filter.BedType.Contains(BedType))
                                response.Filter.BedType += (!string.IsNullOrEmpty(response.Filter.BedType) ? "," : "") + BedType;

                            if (hotelResults.BasicPropertyInfo.BedType == null || !hotelResults.BasicPropertyInfo.BedType.Contains(BedType))
                                hotelResults.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(hotelResults.BasicPropertyInfo.BedType) ? "," : "") + BedType;
                        }

                        XmlNode roomRateInfoNode = hotelResultNode.SelectSingleNode("MinHotelPrice");
                        // The minimum price uses PrefPrice when present and OriginalPrice
                        // otherwise, then is rounded to two decimals; 120.456 becomes 120.46.
                        decimal amount = Convert.ToDecimal(roomRateInfoNode.Attributes["PrefPrice"] != null ? roomRateInfoNode.Attributes["PrefPrice"].Value : roomRateInfoNode.Attributes["OriginalPrice"].Value);
                        hotelResults.TotalAmount = Math.Round(amount, 2);

                        response.HotelStays.Add(hotelResults);
                    }
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.HotelSearch.ToString(), ex.Message, ex.ToString(), "TBO");
            }
        }

        /// <summary>
        /// Builds the room availability body for the selected hotel. ResultIndex is the second
        /// 'a'-separated piece of the whole HotelId, and HotelCode is the part before 'a' in the
        /// last '|' segment; for HotelId 1234a7 that gives ResultIndex 7 and HotelCode 1234.
        /// Cancellation policies are requested because GetRoomRS reads CancelPolicies on each room.
        /// </summary>
        private string GetPriceRQ(string SessionId)
        {
            StringBuilder sXML = new StringBuilder();
            sXML.Append("<hot:HotelRoomAvailabilityRequest>");
            sXML.Append("<hot:SessionId>" + SessionId + "</hot:SessionId>");
            sXML.Append("<hot:ResultIndex>" + _searchRequest.Request.HotelRef.HotelId.Split('a')[1] + "</hot:ResultIndex>");
            sXML.Append("<hot:HotelCode>" + _searchRequest.Request.HotelRef.HotelId.Split('|').Last().Split('a')[0] + "</hot:HotelCode>");
            sXML.Append("<hot:IsCancellationPolicyRequired>true</hot:IsCancellationPolicyRequired>");
            sXML.Append("</hot:HotelRoomAvailabilityRequest>");
            return sXML.ToString();
        }

        /// <summary>
        /// Builds the HotelRoomRS for the hotel whose HotelCode equals the part of hotelId before
        /// 'a'. Hotel details come from the saved search document and room data from the
        /// availability reply, and each RoomCombination becomes one RoomsType priced as the sum of
        /// its rooms. Returns the serialized response, an empty string when no search result
        /// matches, or serialized error XML when anything throws.
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId, XmlDocument doc)
        {
            string roominfoFinal = string.Empty;
            try
            {
                string request = string.Empty;
                string searchResultsXML = string.Empty;
                string OtherParams;
                HotelRoomRS response = new HotelRoomRS();
                List<RoomsType> roomTypeList = new List<RoomsType>();
                List<RoomsType> Finalroom = null;
                List<RoomsType> roomTypes = new List<RoomsType>();
                BasicAmenity Amenities = new BasicAmenity();

                response.EchoToken = _searchRequest.EchoToken;
                response.TransactionIdentifier = traceid;
                response.TimeStamp = DateTime.Now;
                response.SourceId = (int)HotelSource.TBO;
                OtherParams = string.Empty;
                Request Request = _searchRequest.Request;
                string otherFacilities = string.Empty;

                // Every search result is scanned. If several share the HotelCode, each match
                // rebuilds the response and the last one is returned.
                foreach (XmlNode basicNode in doc.SelectNodes("HotelSearchResponse/HotelResultList/HotelResult"))
                {
                    OtherParams = string.Empty;
                    XmlNode BasicPropertyInfo = basicNode.SelectSingleNode("HotelInfo");
                    if (BasicPropertyInfo.SelectSingleNode("HotelCode").InnerText == hotelId.Split('a')[0])
                    {
                        response.HotelCode = BasicPropertyInfo.SelectSingleNode("HotelCode").InnerText;
                        // Loads static hotel data here as well, for a request object that has not
                        // been through the search parser.
                        if (_searchRequest.dsHotelData == null)
                        {
                            HotelStaticData hsd = new HotelStaticData();
                            hsd.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                            _searchRequest.dsHotelData = hsd.GetHotelDetail();
                        }
                        if (_searchRequest.dsHotelData != null)
                            HotelProperty.GetHotelData(ref response, _searchRequest.dsHotelData, response.HotelCode, "TBO", ref Amenities, ref otherFacilities);
                        XmlNode hotelname = BasicPropertyInfo.SelectSingleNode("HotelName");
                        if (hotelname != null && string.IsNullOrEmpty(response.HotelName))
                            response.HotelName = hotelname.InnerText;

                        hotelname = BasicPropertyInfo.SelectSingleNode("Rating");
                        if (hotelname != null && string.IsNullOrEmpty(response.StarRating))
                            response.StarRating = GetStar(hotelname.InnerText);

                        response.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                        HotelProperty.GetCityInfo(ref response, _searchRequest.Request.HotelCity);


                        XmlDocument priceDoc = new XmlDocument();

                        // The availability reply is parsed inside the matching branch, so it is
                        // read only when the hotel is found.
                        priceDoc.LoadXml(pPriceRS);
                        RoomsType roomtype = new RoomsType();
                        List<string> roomInfo = new List<string>();
                        List<string> boardBasicList = new List<string>();
                        roomTypes = new List<RoomsType>();
                        RoomsType roomfinals = new RoomsType();
                        int RoomIndex = 1;
                        XmlNode offer = null;
                        // Each RoomCombination lists one RoomIndex per booked room. The loop
                        // builds one bookable option from those rooms, with status CheckRates.
                        foreach (XmlNode roomNode in priceDoc.SelectNodes("HotelRoomAvailabilityResponse/OptionsForBooking/RoomCombination"))
                        {
                            roomfinals = new RoomsType();
                            roomInfo = new List<string>();
                            boardBasicList = new List<string>();
                            request = string.Empty;
                            searchResultsXML = string.Empty;
                            OtherParams = string.Empty;
                            roomfinals.Status = "CheckRates";

                            foreach (XmlNode roomData in roomNode.SelectNodes("RoomIndex"))
                            {
                                // Finds, among all rooms in the reply, the HotelRoom whose
                                // RoomIndex text equals this entry of the combination.
                                XmlNode hotelRoom = priceDoc.SelectNodes("HotelRoomAvailabilityResponse/HotelRooms/HotelRoom").Cast<XmlNode>().Where(n => n.SelectSingleNode("RoomIndex").InnerText == roomData.InnerText).FirstOrDefault();
                                roomInfo.Add(hotelRoom.SelectSingleNode("RoomTypeName").InnerText);
                                offer = hotelRoom.SelectSingleNode("RoomPromtion");
                                // Promotions are joined with <br/>, and a text already contained
                                // in the option is skipped, so two rooms with the same promotion
                                // show it once.
                                if (offer != null && (roomfinals.Offer == null || !roomfinals.Offer.Contains(offer.InnerText)))
                                    roomfinals.Offer += (string.IsNullOrEmpty(roomfinals.Offer) ? "" : "<br/>") + offer.InnerText;

                                offer = hotelRoom.SelectSingleNode("Inclusion");
                                if (offer != null && !string.IsNullOrEmpty(offer.InnerText))
                                    boardBasicList.Add(offer.InnerText);
                                offer = hotelRoom.SelectSingleNode("RoomRate");
                                // PrefPrice wins over TotalFare, and each room price is rounded
                                // before it is added. Example: 50.555 and 40.004 add up as 50.56 +
                                // 40.00 = 90.56.
                                decimal roomAmount = Convert.ToDecimal(offer.Attributes["PrefPrice"] != null ? offer.Attributes["PrefPrice"].Value : offer.Attributes["TotalFare"].Value);
                                roomfinals.TotalPrice += Math.Round(roomAmount, 2);
                                // Packs what the later steps need into RoomTypeCode. The first
                                // room writes
                                // RoomIndex|ResultIndex|SessionId|HotelCode|FixedFormat|HotelName|GETINFO,
                                // and each further room adds ^ and its RoomIndex; rooms 1 and 2
                                // give 1|7|S|1234|F|Name|GETINFO^2. CheckRatesRQ,
                                // GetCancellationRQ and GetBookingRQ read these fields by
                                // position, so their order must not change.
                                roomfinals.RoomTypeCode += (!string.IsNullOrEmpty(roomfinals.RoomTypeCode) ? "^" : "") + roomData.InnerText + (string.IsNullOrEmpty(roomfinals.RoomTypeCode) ? "|" + basicNode.SelectSingleNode("ResultIndex").InnerText + "|" + doc.SelectSingleNode("HotelSearchResponse/SessionId").InnerText + "|" + BasicPropertyInfo.SelectSingleNode("HotelCode").InnerText + "|" + priceDoc.SelectSingleNode("HotelRoomAvailabilityResponse/OptionsForBooking/FixedFormat").InnerText + "|" + BasicPropertyInfo.SelectSingleNode("HotelName").InnerText + "|GETINFO" : "");

                                string supplierdeadline = string.Empty;
                                CancelPenaltiesType cancelPenalty = new CancelPenaltiesType();
                                // Cancellation data is parsed for each room, and its text parts
                                // are appended to the option's AdditionalDetails. The penalties
                                // overwrite the previous room's, so the option ends up with the
                                // policies of its last room.
                                List<CancelPenaltyType> CnxPenalties = ParseCancellationPolicies(hotelRoom.SelectSingleNode("CancelPolicies"), ref roomfinals, ref supplierdeadline);
                                if (CnxPenalties != null && CnxPenalties.Count > 0)
                                    cancelPenalty.CancelPenalties = CnxPenalties.ToArray();
                                else
                                    CancelPolicy.getDefaultCancelPolicy(ref cancelPenalty, _searchRequest.Request.StayDateRange.End);
                                roomfinals.CancelPolicies = cancelPenalty;

                                XmlNodeList Supplements = hotelRoom.SelectNodes("Supplements/Supplement");
                                if (Supplements != null && Supplements.Count > 0)
                                {
                                    foreach (XmlNode cnxNode in Supplements)
                                    {
                                        if (cnxNode != null)
                                        {
                                            // Turns each supplement into text. SuppName City tax,
                                            // Price 5, CurrencyCode EUR, SuppIsMandatory true and
                                            // SuppChargeType AtProperty give "City tax of EUR5 is
                                            // mandatory which is payable at property". The price
                                            // part appears only for prices above zero, and text
                                            // already present in the option is skipped.
                                            string Additional = cnxNode.Attributes["SuppName"].Value + (cnxNode.Attributes["Price"] != null && Convert.ToDecimal(cnxNode.Attributes["Price"].Value) > 0 ? " of " + cnxNode.Attributes["CurrencyCode"].Value + cnxNode.Attributes["Price"].Value : "") + (cnxNode.Attributes["SuppIsMandatory"].Value == "true" ? " is mandatory" : "") + ((cnxNode.Attributes["SuppChargeType"] != null && cnxNode.Attributes["SuppChargeType"].Value == "AtProperty") ? " which is payable at property" : "");
                                            if (roomfinals.AdditionalDetails == null || !roomfinals.AdditionalDetails.Contains(Additional))
                                                roomfinals.AdditionalDetails += (!string.IsNullOrEmpty(roomfinals.AdditionalDetails) ? "<br/>" : "") + Additional;
                                        }
                                    }
                                }

                                RoomIndex = RoomIndex + 1;
                            }

                            roomfinals.RoomAmenities = Amenities;
                            roomfinals.OtherFacilities = otherFacilities;
                            // Removes the marker left by the first room and appends the source id
                            // and an encoded total, currency and deadline. Example:
                            // 1|7|S|1234|F|Name|GETINFO^2 becomes
                            // 1|7|S|1234|F|Name^2|<source>|<info>; room indexes still parse, since
                            // each ^ piece starts with its index. Currency comes from the last
                            // room's RoomRate: Currency for USD requests, PrefCurrency otherwise.
                            roomfinals.RoomTypeCode = roomfinals.RoomTypeCode.Replace("|GETINFO", "") + "|" + (int)HotelSource.TBO + "|" + GetInfo(roomfinals.TotalPrice, (_searchRequest.GeneralInfo.RequestedCurrency.ToUpper() == "USD" ? offer.Attributes["Currency"].Value : offer.Attributes["PrefCurrency"].Value), roomfinals.CancelPolicies.CancelPenalties[0]);
                            // The room type and board basis shown are combined from the per-room
                            // names by HotelRoomsInfo.GetHotelRoomInfo.
                            roomfinals.RoomType = HotelRoomsInfo.GetHotelRoomInfo(roomInfo);

                            if (boardBasicList != null && boardBasicList.Count > 0)
                                roomfinals.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(boardBasicList);
                            roomTypes.Add(roomfinals);
                        }
                        response.RoomTypes = roomTypes.ToArray();
                        roominfoFinal = Core.Common.Serialize<HotelRoomRS>(response);
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure the caller gets serialized error XML instead of an empty string,
                // and the exception is logged under HotelAvailSearch.
                roominfoFinal = Core.Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, EventType.HotelAvailSearch.ToString(), ex.Message, ex.ToString(), "TBO");
            }

            return roominfoFinal;
        }

        /// <summary>
        /// Fetches the cancellation policy for one packed RoomTypeCode with a separate supplier
        /// call. It saves request and reply under keys that include roomIndex, so several rooms in
        /// one trace do not overwrite each other. Returns the parsed penalties, or null when the
        /// call reports failure or anything throws.
        /// </summary>
        protected List<CancelPenaltyType> GetCancellationPolicy(int roomIndex, string RoomTypeCode, ref RoomsType roomtype, ref string supplierdeadline)
        {
            try
            {
                string request = GetCancellationRQ(RoomTypeCode);
                string cancellationRS = string.Empty;
                string standardId = string.Empty;

                if (GetSupplierRS(ref request, ref cancellationRS, "HotelCancellationPolicy"))
                {
                    Audit.SaveXml("TBO/Cert/HotelCancellationPoliciesRQ_" + roomIndex + "_" + traceid, request);
                    Audit.SaveXml("TBO/Cert/HotelCancellationPoliciesRS_" + roomIndex + "_" + traceid, cancellationRS);
                    return ParseCancellationPolicy(cancellationRS, ref roomtype, ref supplierdeadline);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.CancelBook.ToString(), ex.Message, ex.ToString(), "TBO");
            }
            return null;
        }

        /// <summary>
        /// Unpacks a RoomTypeCode built by GetRoomRS. Fields 1, 2 and 4 of the first ^ piece give
        /// ResultIndex, SessionId and FixedFormat, and the first | field of every piece gives the
        /// RoomIndex list. Example: 1|7|S|1234|F|Name^2|... yields ResultIndex 7, SessionId S,
        /// FixedFormat F and rooms 1 and 2.
        /// </summary>
        private string GetCancellationRQ(string RoomTypeCode)
        {
            string[] data = RoomTypeCode.Split('^');
            StringBuilder sXML = new StringBuilder();
            sXML.Append("<hot:HotelCancellationPolicyRequest>");
            sXML.Append("<hot:ResultIndex>" + data[0].Split('|')[1] + "</hot:ResultIndex>");
            sXML.Append("<hot:SessionId>" + data[0].Split('|')[2] + "</hot:SessionId>");
            sXML.Append("<hot:OptionsForBooking>");
            sXML.Append("<hot:FixedFormat>" + data[0].Split('|')[4] + "</hot:FixedFormat>");
            sXML.Append("<hot:RoomCombination>");
            for (int i = 0; i <= data.Length - 1; i++)
            {
                sXML.Append("<hot:RoomIndex>" + data[i].Split('|')[0] + "</hot:RoomIndex>");
            }
            sXML.Append("</hot:RoomCombination>");
            sXML.Append("</hot:OptionsForBooking>");
            sXML.Append("</hot:HotelCancellationPolicyRequest>");
            return sXML.ToString();
        }

        /// <summary>
        /// Parses a standalone cancellation policy reply. HotelNorms, text policies, DefaultPolicy
        /// and AutoCancellationText are appended to the room's AdditionalDetails with &lt;br/&gt;
        /// separators, and with PolicyFormat Nodes each CancelPolicy becomes a penalty. It throws
        /// if CancelPolicies or its PolicyFormat attribute is missing, and GetCancellationPolicy
        /// catches that.
        /// </summary>
        private List<CancelPenaltyType> ParseCancellationPolicy(string pResponse, ref RoomsType roomtype, ref string supplierdeadline)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(pResponse);
            List<CancelPenaltyType> cancelPenalties = new List<CancelPenaltyType>();
            CancelPenaltiesType cancelPenalty = new CancelPenaltiesType();
            XmlNode node = doc.SelectSingleNode("HotelCancellationPolicyResponse/HotelNorms");
            if (node != null)
                roomtype.AdditionalDetails += (!string.IsNullOrEmpty(roomtype.AdditionalDetails) ? "<br/>" : "") + node.InnerText;
            XmlNode CnxData = doc.SelectSingleNode("HotelCancellationPolicyResponse/CancelPolicies");
            if (CnxData.Attributes["PolicyFormat"].Value == "Nodes")
            {
                XmlNodeList cnxPolicy = CnxData.SelectNodes("CancelPolicy");
                if (cnxPolicy != null && cnxPolicy.Count > 0)
                {
                    foreach (System.Xml.XmlNode cnxData in cnxPolicy)
                    {
                        CancelPenaltyType panelty = new CancelPenaltyType();
                        panelty.AmountPercent = new AmountPercentType();
                        // ChargeType picks the basis. Percentage keeps CancellationCharge as a
                        // percent, Fixed keeps an amount rounded to two places (from
                        // PrefCancellationCharge when present), and Night keeps a night count. Any
                        // other ChargeType leaves the amount fields empty, but the penalty is
                        // still dated and added.
                        if (cnxData.Attributes["ChargeType"].InnerText == "Percentage")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.PercentOfRoomsRateOfStayDateRange;
                            panelty.AmountPercent.Percent = Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText);
                        }
                        else if (cnxData.Attributes["ChargeType"].InnerText == "Fixed")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.AmountRequiredToGuaranteeReservation;
                            panelty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(cnxData.Attributes["PrefCancellationCharge"] != null ? cnxData.Attributes["PrefCancellationCharge"].InnerText : cnxData.Attributes["CancellationCharge"].InnerText), 2);

                        }
                        else if (cnxData.Attributes["ChargeType"].InnerText == "Night")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.NightsAtRoomRateOfPartyRoomsPartyGuests;
                            // The night count goes through decimal first so values like 1.00
                            // parse. Convert.ToInt32 then rounds half to even, so 2.5 becomes 2.
                            panelty.AmountPercent.NmbrOfNights = Convert.ToInt32(Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText));
                        }
                        // Penalty dates come from CancelPolicy.getCancelPolicyDeadLine, which gets
                        // the penalty by reference together with the agent and the supplier
                        // FromDate and ToDate.
                        CancelPolicy.getCancelPolicyDeadLine(ref panelty, _searchRequest.Agent, Convert.ToDateTime(cnxData.Attributes["FromDate"].Value), Convert.ToDateTime(cnxData.Attributes["ToDate"].Value), traceid, "TBO");
                        // A penalty is added only if no earlier one has the same Start, End,
                        // Amount, NmbrOfNights and Percent, so repeated rows in the reply collapse
                        // into one.
                        if (cancelPenalties == null || cancelPenalties.Count == 0 || (cancelPenalties != null && cancelPenalties.Count > 0 && !cancelPenalties.Exists(p => p.Start == panelty.Start && p.End == panelty.End && p.AmountPercent.Amount == panelty.AmountPercent.Amount && p.AmountPercent.NmbrOfNights == panelty.AmountPercent.NmbrOfNights && p.AmountPercent.Percent == panelty.AmountPercent.Percent)))
                            cancelPenalties.Add(panelty);
                        // supplierdeadline takes the Start of the first penalty and keeps it for
                        // the rest of the loop; a value passed in non-empty is left unchanged.
                        if (string.IsNullOrEmpty(supplierdeadline))
                            supplierdeadline = panelty.Start.ToString();
                    }
                }
            }
            else
            {
                foreach (System.Xml.XmlNode cnx in CnxData.SelectNodes("TextPolicy"))
                {
                    if (cnx != null && !string.IsNullOrEmpty(cnx.InnerText))
                        roomtype.AdditionalDetails += (!string.IsNullOrEmpty(roomtype.AdditionalDetails) ? "<br/>" : "") + cnx.InnerText;
                }
            }
            node = CnxData.SelectSingleNode("DefaultPolicy");
            // DefaultPolicy and AutoCancellationText are appended only when their text is not
            // already in AdditionalDetails. The check is a substring test, so repeated calls for
            // rooms of one option add them once.
            if (node != null && (roomtype.AdditionalDetails == null || !roomtype.AdditionalDetails.Contains(node.InnerText)))
                roomtype.AdditionalDetails += (!string.IsNullOrEmpty(roomtype.AdditionalDetails) ? "<br/>" : "") + node.InnerText;
            node = CnxData.SelectSingleNode("AutoCancellationText");
            if (node != null && (roomtype.AdditionalDetails == null || !roomtype.AdditionalDetails.Contains(node.InnerText)))
                roomtype.AdditionalDetails += (!string.IsNullOrEmpty(roomtype.AdditionalDetails) ? "<br/>" : "") + node.InnerText;
            return cancelPenalties;
        }

        /// <summary>
        /// Works like ParseCancellationPolicy, but on a CancelPolicies node already inside the
        /// availability reply and without reading HotelNorms. NoShowPolicy nodes also become
        /// penalties, in the same list and under the same duplicate check.
        /// </summary>
        private List<CancelPenaltyType> ParseCancellationPolicies(XmlNode cnxPolicy, ref RoomsType roomtype, ref string supplierdeadline)
        {
            List<CancelPenaltyType> cancelPenalties = new List<CancelPenaltyType>();
            CancelPenaltiesType cancelPenalty = new CancelPenaltiesType();
            XmlNode node = null;
            // The room must carry CancelPolicies with a PolicyFormat attribute. Otherwise the
            // exception ends GetRoomRS, which then returns serialized error XML.
            if (cnxPolicy.Attributes["PolicyFormat"].Value == "Nodes")
            {
                XmlNodeList cnxPolicyData = cnxPolicy.SelectNodes("CancelPolicy");
                if (cnxPolicyData != null && cnxPolicyData.Count > 0)
                {
                    foreach (System.Xml.XmlNode cnxData in cnxPolicyData)
                    {
                        CancelPenaltyType panelty = new CancelPenaltyType();
                        panelty.AmountPercent = new AmountPercentType();
                        if (cnxData.Attributes["ChargeType"].InnerText == "Percentage")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.PercentOfRoomsRateOfStayDateRange;
                            panelty.AmountPercent.Percent = Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText);
                        }
                        else if (cnxData.Attributes["ChargeType"].InnerText == "Fixed")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.AmountRequiredToGuaranteeReservation;
                            panelty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(cnxData.Attributes["PrefCancellationCharge"] != null ? cnxData.Attributes["PrefCancellationCharge"].InnerText : cnxData.Attributes["CancellationCharge"].InnerText), 2);

                        }
                        else if (cnxData.Attributes["ChargeType"].InnerText == "Night")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.NightsAtRoomRateOfPartyRoomsPartyGuests;
                            panelty.AmountPercent.NmbrOfNights = Convert.ToInt32(Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText));
                        }
                        CancelPolicy.getCancelPolicyDeadLine(ref panelty, _searchRequest.Agent, Convert.ToDateTime(cnxData.Attributes["FromDate"].Value), Convert.ToDateTime(cnxData.Attributes["ToDate"].Value), traceid, "TBO");
                        if (cancelPenalties == null || cancelPenalties.Count == 0 || (cancelPenalties != null && cancelPenalties.Count > 0 && !cancelPenalties.Exists(p => p.Start == panelty.Start && p.End == panelty.End && p.AmountPercent.Amount == panelty.AmountPercent.Amount && p.AmountPercent.NmbrOfNights == panelty.AmountPercent.NmbrOfNights && p.AmountPercent.Percent == panelty.AmountPercent.Percent)))
                            cancelPenalties.Add(panelty);
                        if (string.IsNullOrEmpty(supplierdeadline))
                            supplierdeadline = panelty.Start.ToString();
                    }
                }
                // No-show rows use the same ChargeType mapping as cancellation rows but leave
                // supplierdeadline alone, so the deadline can only come from a CancelPolicy row.
                cnxPolicyData = cnxPolicy.SelectNodes("NoShowPolicy");
                if (cnxPolicyData != null && cnxPolicyData.Count > 0)
                {
                    foreach (System.Xml.XmlNode cnxData in cnxPolicyData)
                    {
                        CancelPenaltyType panelty = new CancelPenaltyType();
                        panelty.AmountPercent = new AmountPercentType();
                        if (cnxData.Attributes["ChargeType"].InnerText == "Percentage")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.PercentOfRoomsRateOfStayDateRange;
                            panelty.AmountPercent.Percent = Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText);
                        }
                        else if (cnxData.Attributes["ChargeType"].InnerText == "Fixed")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.AmountRequiredToGuaranteeReservation;
                            panelty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(cnxData.Attributes["PrefCancellationCharge"] != null ? cnxData.Attributes["PrefCancellationCharge"].InnerText : cnxData.Attributes["CancellationCharge"].InnerText), 2);
                        }
                        else if (cnxData.Attributes["ChargeType"].InnerText == "Night")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.NightsAtRoomRateOfPartyRoomsPartyGuests;
                            panelty.AmountPercent.NmbrOfNights = Convert.ToInt32(Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText));
                        }
                        CancelPolicy.getCancelPolicyDeadLine(ref panelty, _searchRequest.Agent, Convert.ToDateTime(cnxData.Attributes["FromDate"].Value), Convert.ToDateTime(cnxData.Attributes["ToDate"].Value), traceid, "TBO");
                        if (cancelPenalties == null || cancelPenalties.Count == 0 || (cancelPenalties != null && cancelPenalties.Count > 0 && !cancelPenalties.Exists(p => p.Start == panelty.Start && p.End == panelty.End && p.AmountPercent.Amount == panelty.AmountPercent.Amount && p.AmountPercent.NmbrOfNights == panelty.AmountPercent.NmbrOfNights && p.AmountPercent.Percent == panelty.AmountPercent.Percent)))
                            cancelPenalties.Add(panelty);
                    }
                }
                cnxPolicyData = cnxPolicy.SelectNodes("NoShowPolicy");
                if (cnxPolicyData != null && cnxPolicyData.Count > 0)
                {
                    foreach (System.Xml.XmlNode cnxData in cnxPolicyData)
                    {
                        CancelPenaltyType panelty = new CancelPenaltyType();
                        panelty.AmountPercent = new AmountPercentType();
                        if (cnxData.Attributes["ChargeType"].InnerText == "Percentage")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.PercentOfRoomsRateOfStayDateRange;
                            panelty.AmountPercent.Percent = Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText);
                        }
                        else if (cnxData.Attributes["ChargeType"].InnerText == "Fixed")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.AmountRequiredToGuaranteeReservation;
                            panelty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(cnxData.Attributes["PrefCancellationCharge"] != null ? cnxData.Attributes["PrefCancellationCharge"].InnerText : cnxData.Attributes["CancellationCharge"].InnerText), 2);
                        }
                        else if (cnxData.Attributes["ChargeType"].InnerText == "Night")
                        {
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.NightsAtRoomRateOfPartyRoomsPartyGuests;
                            panelty.AmountPercent.NmbrOfNights = Convert.ToInt32(Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText));
                        }
                        CancelPolicy.getCancelPolicyDeadLine(ref panelty, _searchRequest.Agent, Convert.ToDateTime(cnxData.Attributes["FromDate"].Value), Convert.ToDateTime(cnxData.Attributes["ToDate"].Value), traceid, "TBO");
                        if (cancelPenalties == null || cancelPenalties.Count == 0 || (cancelPenalties != null && cancelPenalties.Count > 0 && !cancelPenalties.Exists(p => p.Start == panelty.Start && p.End == panelty.End && p.AmountPercent.Amount == panelty.AmountPercent.Amount && p.AmountPercent.NmbrOfNights == panelty.AmountPercent.NmbrOfNights && p.AmountPercent.Percent == panelty.AmountPercent.Percent)))
                            cancelPenalties.Add(panelty);
                    }
                }
            }
            else
            {

                // For any PolicyFormat other than Nodes, no penalties are produced. The text
                // policies go to AdditionalDetails, and GetRoomRS falls back to the default
                // policy.
                foreach (System.Xml.XmlNode cnx in cnxPolicy.SelectNodes("TextPolicy"))
                {
                    if (cnx != null && !string.IsNullOrEmpty(cnx.InnerText))
                        roomtype.AdditionalDetails += (!string.IsNullOrEmpty(roomtype.AdditionalDetails) ? "<br/>" : "") + cnx.InnerText;
                }
            }
            node = cnxPolicy.SelectSingleNode("DefaultPolicy");
            if (node != null && (roomtype.AdditionalDetails == null || !roomtype.AdditionalDetails.Contains(node.InnerText)))
                roomtype.AdditionalDetails += (!string.IsNullOrEmpty(roomtype.AdditionalDetails) ? "<br/>" : "") + node.InnerText;
            node = cnxPolicy.SelectSingleNode("AutoCancellationText");
            if (node != null && (roomtype.AdditionalDetails == null || !roomtype.AdditionalDetails.Contains(node.InnerText)))
                roomtype.AdditionalDetails += (!string.IsNullOrEmpty(roomtype.AdditionalDetails) ? "<br/>" : "") + node.InnerText;
            return cancelPenalties;
        }
        #endregion

        #region Book Hotel
        /// <summary>
        /// Runs the pre-book step for a room option returned by Price. It rebuilds the supplier ids
        /// from the option's RoomTypeCode, calls AvailabilityAndPricing, saves request and reply
        /// under the trace id for Book to reload, and returns serialized CheckRatesRS. It does not
        /// set _searchRequest and works only from its argument and the trace id.
        /// </summary>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            string response = string.Empty;
            string status = string.Empty;
            traceid = CheckRatesRequest.TraceId;
            try
            {
                if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
                {
                    string request = string.Empty;
                    try
                    {
                        request = CheckRatesRQ(CheckRatesRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.HotelPreBook.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "TBO");
                    }

                    if (GetSupplierRS(ref request, ref status, "AvailabilityAndPricing"))
                    {
                        try
                        {
                            Audit.SaveXml("TBO/Cert/CheckRatesRQ_" + traceid, request);
                            Audit.SaveXml("TBO/Cert/CheckRatesRS_" + traceid, status);
                            response = CheckRatesRS(status, CheckRatesRequest);
                            Audit.Add(traceid, EventType.HotelPreBook.ToString(), "successfully done supplier prebooking", "Request:- " + request + " Response:-" + status, "TBO", true);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.HotelPreBook.ToString(), "exception while parsing prebooking response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + request, "TBO");
                        }
                    }
                    else
                    {
                        Audit.Add(traceid, EventType.HotelPreBook.ToString(), "exception while supplier booking interation", "Request:-" + request + " Response:-" + status, "TBO");
                    }
                }
                else
                    Audit.Add(traceid, EventType.HotelPreBook.ToString(), "Credentials Not Found", "", "TBO");
            }
            catch (Exception ex)
            {
                // If anything outside the inner handlers throws, the current reply text is parsed
                // anyway. The caller gets a serialized CheckRatesRS, or the parser's message when
                // that text is not valid XML.
                response = CheckRatesRS(status, CheckRatesRequest);
                Audit.Add(traceid, EventType.HotelPreBook.ToString(), ex.Message, ex.ToString(), "TBO");
            }

            return response;
        }

        /// <summary>
        /// Unpacks the RoomTypeCode like GetCancellationRQ and adds HotelCode from field 3 of the
        /// first ^ piece. Example: 1|7|S|1234|F|Name^2|... sends ResultIndex 7, HotelCode 1234,
        /// SessionId S, FixedFormat F and RoomIndex 1 and 2.
        /// </summary>
        private string CheckRatesRQ(CheckRatesRQ CheckRequest)
        {
            string[] data = CheckRequest.Accommodation.RoomTypeCode.Split('^');
            StringBuilder sXML = new StringBuilder();
            sXML.Append("<hot:AvailabilityAndPricingRequest>");
            sXML.Append("<hot:ResultIndex>" + data[0].Split('|')[1] + "</hot:ResultIndex>");
            sXML.Append("<hot:HotelCode>" + data[0].Split('|')[3] + "</hot:HotelCode>");
            sXML.Append("<hot:SessionId>" + data[0].Split('|')[2] + "</hot:SessionId>");
            sXML.Append("<hot:OptionsForBooking>");
            sXML.Append("<hot:FixedFormat>" + data[0].Split('|')[4] + "</hot:FixedFormat>");
            sXML.Append("<hot:RoomCombination>");
            for (int i = 0; i <= data.Length - 1; i++)
            {
                sXML.Append("<hot:RoomIndex>" + data[i].Split('|')[0] + "</hot:RoomIndex>");
            }
            sXML.Append("</hot:RoomCombination>");
            sXML.Append("</hot:OptionsForBooking>");
            sXML.Append("</hot:AvailabilityAndPricingRequest>");
            return sXML.ToString();
        }

        /// <summary>
        /// Builds the CheckRatesRS from the pre-book reply. Status starts as Fail and becomes
        /// Success only after the price check and all policy parsing finish; an exception inside
        /// sets Status to the exception message instead. TotalAmount is filled only when the
        /// supplier reports a price change.
        /// </summary>
        private string CheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            string finalRS = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(PreBookingRS);
                CheckRatesRS response = new CheckRatesRS();
                XmlNode root = doc.SelectSingleNode("AvailabilityAndPricingResponse");
                XmlNode node = null;
                CancelPenaltiesType cancelPenalty = new CancelPenaltiesType();
                response.TraceId = traceid;
                response.Status = "Fail";
                if (root != null)
                {
                    try
                    {
                        // PriceChanged must be present. The new total adds each room's PrefPrice,
                        // or TotalFare without it, rounded per room; rooms at 100.456 and 50.1
                        // give 150.56.
                        if (root.SelectSingleNode("PriceVerification/@PriceChanged").Value == "true")
                        {
                            foreach (XmlNode roomNode in root.SelectNodes("PriceVerification/HotelRooms/HotelRoom"))
                            {
                                node = roomNode.SelectSingleNode("RoomRate");
                                string amount = node.Attributes["PrefPrice"] != null ? node.Attributes["PrefPrice"].Value : node.Attributes["TotalFare"].Value;
                                // TotalAmount is held as a string, so the running sum is converted
                                // to decimal and back for each room.
                                response.TotalAmount = Convert.ToString(Convert.ToDecimal(response.TotalAmount) + Math.Round(Convert.ToDecimal(amount), 2));
                            }
                        }
                        cancelPenalty = new CancelPenaltiesType();
                        node = root.SelectSingleNode("HotelCancellationPolicies/HotelNorms");
                        if (node != null)
                            response.ImportantInfo = node.InnerText;
                        XmlNode CnxData = root.SelectSingleNode("HotelCancellationPolicies/CancelPolicies");
                        if (CnxData.Attributes["PolicyFormat"].Value == "Nodes")
                        {
                            XmlNodeList cnxPolicy = CnxData.SelectNodes("CancelPolicy");
                            List<CancelPenaltyType> cancelPenalties = new List<CancelPenaltyType>();
                            if (cnxPolicy != null && cnxPolicy.Count > 0)
                            {
                                foreach (System.Xml.XmlNode cnxData in cnxPolicy)
                                {
                                    CancelPenaltyType panelty = new CancelPenaltyType();
                                    panelty.AmountPercent = new AmountPercentType();
                                    if (cnxData.Attributes["ChargeType"].InnerText == "Percentage")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.PercentOfRoomsRateOfStayDateRange;
                                        panelty.AmountPercent.Percent = Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText);
                                    }
                                    else if (cnxData.Attributes["ChargeType"].InnerText == "Fixed")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.AmountRequiredToGuaranteeReservation;
                                        // Fixed charges on cancellation rows pick the field by
                                        // requested currency, not by presence. Non-USD requests
                                        // read PrefCancellationCharge, which must then exist, and
                                        // USD requests read CancellationCharge.
                                        panelty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(CheckRatesRequest.GeneralInfo.RequestedCurrency.ToUpper() != "USD" ? cnxData.Attributes["PrefCancellationCharge"].InnerText : cnxData.Attributes["CancellationCharge"].InnerText), 2);

                                    }
                                    else if (cnxData.Attributes["ChargeType"].InnerText == "Night")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.NightsAtRoomRateOfPartyRoomsPartyGuests;
                                        panelty.AmountPercent.NmbrOfNights = Convert.ToInt32(Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText));
                                    }
                                    CancelPolicy.getCancelPolicyDeadLine(ref panelty, CheckRatesRequest.Agent, Convert.ToDateTime(cnxData.Attributes["FromDate"].Value), Convert.ToDateTime(cnxData.Attributes["ToDate"].Value), traceid, "TBO");
                                    if (cancelPenalties == null || cancelPenalties.Count == 0 || (cancelPenalties != null && cancelPenalties.Count > 0 && !cancelPenalties.Exists(p => p.Start == panelty.Start && p.End == panelty.End && p.AmountPercent.Amount == panelty.AmountPercent.Amount && p.AmountPercent.NmbrOfNights == panelty.AmountPercent.NmbrOfNights && p.AmountPercent.Percent == panelty.AmountPercent.Percent)))
                                        cancelPenalties.Add(panelty);
                                }
                                // The array is assigned after the cancellation rows and again
                                // after the no-show rows, so it ends up holding both kinds from
                                // the one list.
                                cancelPenalty.CancelPenalties = cancelPenalties.ToArray();
                            }
                            cnxPolicy = CnxData.SelectNodes("NoShowPolicy");
                            if (cnxPolicy != null && cnxPolicy.Count > 0)
                            {
                                foreach (System.Xml.XmlNode cnxData in cnxPolicy)
                                {
                                    CancelPenaltyType panelty = new CancelPenaltyType();
                                    panelty.AmountPercent = new AmountPercentType();
                                    if (cnxData.Attributes["ChargeType"].InnerText == "Percentage")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.PercentOfRoomsRateOfStayDateRange;
                                        panelty.AmountPercent.Percent = Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText);
                                    }
                                    else if (cnxData.Attributes["ChargeType"].InnerText == "Fixed")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.AmountRequiredToGuaranteeReservation;
                                        panelty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(cnxData.Attributes["PrefCancellationCharge"] != null ? cnxData.Attributes["PrefCancellationCharge"].InnerText : cnxData.Attributes["CancellationCharge"].InnerText), 2);
                                    }
                                    else if (cnxData.Attributes["ChargeType"].InnerText == "Night")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.NightsAtRoomRateOfPartyRoomsPartyGuests;
                                        panelty.AmountPercent.NmbrOfNights = Convert.ToInt32(Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText));
                                    }
                                    CancelPolicy.getCancelPolicyDeadLine(ref panelty, CheckRatesRequest.Agent, Convert.ToDateTime(cnxData.Attributes["FromDate"].Value), Convert.ToDateTime(cnxData.Attributes["ToDate"].Value), traceid, "TBO");
                                    if (cancelPenalties == null || cancelPenalties.Count == 0 || (cancelPenalties != null && cancelPenalties.Count > 0 && !cancelPenalties.Exists(p => p.Start == panelty.Start && p.End == panelty.End && p.AmountPercent.Amount == panelty.AmountPercent.Amount && p.AmountPercent.NmbrOfNights == panelty.AmountPercent.NmbrOfNights && p.AmountPercent.Percent == panelty.AmountPercent.Percent)))
                                        cancelPenalties.Add(panelty);
                                }
                                cancelPenalty.CancelPenalties = cancelPenalties.ToArray();
                            }
                        }
                        else
                        {

                            foreach (System.Xml.XmlNode cnx in CnxData.SelectNodes("TextPolicy"))
                            {
                                if (cnx != null && !string.IsNullOrEmpty(cnx.InnerText))
                                    response.ImportantInfo = response.ImportantInfo + (!string.IsNullOrEmpty(response.ImportantInfo) ? "<br/>" : "") + cnx.InnerText;
                            }
                        }
                        node = CnxData.SelectSingleNode("DefaultPolicy");
                        if (node != null && (response.ImportantInfo == null || !response.ImportantInfo.Contains(node.InnerText)))
                            response.ImportantInfo = response.ImportantInfo + (!string.IsNullOrEmpty(response.ImportantInfo) ? "<br/>" : "") + node.InnerText;
                        node = CnxData.SelectSingleNode("AutoCancellationText");
                        if (node != null && (response.ImportantInfo == null || !response.ImportantInfo.Contains(node.InnerText)))
                            response.ImportantInfo = response.ImportantInfo + (!string.IsNullOrEmpty(response.ImportantInfo) ? "<br/>" : "") + node.InnerText;
                        response.CancelPolicies = cancelPenalty;
                        // Customer remarks are appended after all policy text, with a bold label
                        // and two line breaks, and without the duplicate check used for policy
                        // text.
                        if (!string.IsNullOrEmpty(CheckRatesRequest.Remarks))
                            response.ImportantInfo = response.ImportantInfo + "<b>Customer Remarks:</b>" + CheckRatesRequest.Remarks + "<br/><br/>";
                        response.Status = "Success";
                    }
                    catch (Exception ex)
                    {
                        response.Status = ex.Message;
                        Audit.Add(traceid, EventType.HotelPreBook.ToString(), ex.Message, ex.ToString(), "TBO");
                    }
                }

                finalRS = Core.Common.Serialize<CheckRatesRS>(response);
            }
            catch (Exception ex)
            {
                finalRS = ex.Message;
                Audit.Add(traceid, EventType.HotelPreBook.ToString(), ex.Message, ex.ToString(), "TBO");
            }

            return finalRS;
        }

        /// <summary>
        /// Sends the booking built from the saved pre-book reply. Returns serialized HotelBookRS,
        /// serialized Booking Expired error XML when the supplier refuses for any other reason, or
        /// an empty string when credentials are missing or parsing throws. The client reference is
        /// a ddMMyyHHmmssfff timestamp plus a fixed suffix.
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {
            string response = string.Empty;
            string request = string.Empty;
            string status = string.Empty;
            string IsVoucherd = "false";
            traceid = BookRequest.TraceId;
            string ClientRefNo = DateTime.Now.ToString("ddMMyyHHmmssfff") + "#brabeza";
            bool isBooked = false;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string bookRequest;
                // Loops until a reply is handled: a successful reply, or any refusal without the
                // UnderCancellation Booking message, ends it. With that message, a fresh timestamp
                // reference is made and the next attempt is sent with VoucherBooking true. The
                // loop ends only when the supplier stops returning that message.
                while (true)
                {
                    bookRequest = string.Empty;
                    try
                    {

                        // The pre-book reply saved by CheckRates under the same trace id is the
                        // source of room rates and of the cancellation data parsed after booking.
                        request = Core.Audit.FetchHotelXml("TBO/Cert/CheckRatesRS_" + traceid);
                        bookRequest = GetBookingRQ(BookRequest, request, ClientRefNo, IsVoucherd);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.HotelBook.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "TBO");
                    }

                    if (GetSupplierRS(ref bookRequest, ref status, "HotelBook"))
                    {
                        Audit.SaveXml("TBO/Cert/HotelBookRQ_" + traceid, bookRequest);
                        Audit.SaveXml("TBO/Cert/HotelBookRS_" + traceid, status);
                        try
                        {
                            // isBooked becomes true only when GetBookingRS finds a Confirmed or
                            // Vouchered status and finishes parsing the policies; the flag is then
                            // recorded with the booking detail.
                            response = GetBookingRS(request, status, BookRequest, ClientRefNo, ref isBooked);
                            Audit.Add(traceid, EventType.HotelBook.ToString(), "Booking Disabled", "Booking Disabled for UsedId:-" + _userName, "TBO", true);
                            Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "TBO", BookRequest.Agent.UserName, isBooked.ToString(), bookRequest, status, Core.Common.Serialize<HotelBookRQ>(BookRequest), response, "TBO");
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.HotelBook.ToString(), "exception while parsing booking response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + bookRequest, "TBO");
                        }
                        break;
                    }
                    else
                    {
                        // The reply text is checked for this phrase as a plain substring.
                        if (status.Contains("UnderCancellation Booking"))
                        {
                            ClientRefNo = DateTime.Now.ToString("ddMMyyHHmmssfff") + "#brabeza";
                            IsVoucherd = "true";
                        }
                        else
                        {
                            Audit.SaveXml("TBO/Cert/HotelBookRS_" + traceid, status);
                            response = Audit.SerializeError("Booking Expired", traceid);
                            Audit.Add(traceid, EventType.HotelBook.ToString(), "exception while supplier booking interation", "Request:-" + bookRequest + " Response:-" + status, "");
                            break;
                        }
                    }
                }
            }
            else
                Audit.Add(traceid, EventType.HotelBook.ToString(), "Credentials Not Found", "", "TBO");
            return response;
        }
        /// <summary>
        /// Takes the confirmation number from the booking reply, but cancellation policies and
        /// important info from the saved pre-book reply. Status becomes Success and the ref flag
        /// true only for BookingStatus Confirmed or Vouchered, once all parsing completes. Returns
        /// serialized HotelBookRS, or an empty string when the outer parse throws.
        /// </summary>
        private string GetBookingRS(string PreBookingRS, string BookingRS, HotelBookRQ BookingRQ, string ClientRefNo, ref bool status)
        {
            string finalRS = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                // An empty booking reply leaves doc empty, so root is null and the result stays
                // Fail.
                if (!string.IsNullOrEmpty(BookingRS))
                    doc.LoadXml(BookingRS);
                HotelBookRS response = new HotelBookRS();
                XmlNode root = doc.SelectSingleNode("HotelBookResponse");
                response.FileBookingId = BookingRQ.FileBookingId;
                response.Status = "Fail";
                // The supplier confirmation number also serves as the Payable_By locator.
                if (root != null && (root.SelectSingleNode("BookingStatus").InnerText == "Confirmed" || root.SelectSingleNode("BookingStatus").InnerText == "Vouchered"))
                {
                    try
                    {
                        response.SupplierRef = root.SelectSingleNode("ConfirmationNo").InnerText;
                        response.Payable_By = new Payable_By();
                        response.Payable_By.Locator = response.SupplierRef;
                        // The same XmlDocument is reloaded with the pre-book reply, so the booking
                        // reply is no longer in it after this line.
                        doc.LoadXml(PreBookingRS);
                        XmlNode preBookingRoot = doc.SelectSingleNode("AvailabilityAndPricingResponse");
                        CancelPenaltiesType cancelPenalty = new CancelPenaltiesType();
                        XmlNode node = preBookingRoot.SelectSingleNode("HotelCancellationPolicies/HotelNorms");
                        if (node != null)
                            response.ImportantInfo = node.InnerText;
                        XmlNode CnxData = preBookingRoot.SelectSingleNode("HotelCancellationPolicies/CancelPolicies");
                        if (CnxData.Attributes["PolicyFormat"].Value == "Nodes")
                        {
                            XmlNodeList cnxPolicy = CnxData.SelectNodes("CancelPolicy");
                            List<CancelPenaltyType> cancelPenalties = new List<CancelPenaltyType>();
                            if (cnxPolicy != null && cnxPolicy.Count > 0)
                            {
                                foreach (System.Xml.XmlNode cnxData in cnxPolicy)
                                {
                                    CancelPenaltyType panelty = new CancelPenaltyType();
                                    panelty.AmountPercent = new AmountPercentType();
                                    if (cnxData.Attributes["ChargeType"].InnerText == "Percentage")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.PercentOfRoomsRateOfStayDateRange;
                                        panelty.AmountPercent.Percent = Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText);
                                    }
                                    else if (cnxData.Attributes["ChargeType"].InnerText == "Fixed")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.AmountRequiredToGuaranteeReservation;
                                        // As in CheckRatesRS, fixed charges are read by requested
                                        // currency for cancellation rows but by presence of
                                        // PrefCancellationCharge for no-show rows.
                                        panelty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(BookingRQ.GeneralInfo.RequestedCurrency.ToUpper()!="USD"? cnxData.Attributes["PrefCancellationCharge"].InnerText : cnxData.Attributes["CancellationCharge"].InnerText), 2);
                                    }
                                    else if (cnxData.Attributes["ChargeType"].InnerText == "Night")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.NightsAtRoomRateOfPartyRoomsPartyGuests;
                                        panelty.AmountPercent.NmbrOfNights = Convert.ToInt32(Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText));
                                    }
                                    CancelPolicy.getCancelPolicyDeadLine(ref panelty, BookingRQ.Agent, Convert.ToDateTime(cnxData.Attributes["FromDate"].Value), Convert.ToDateTime(cnxData.Attributes["ToDate"].Value), traceid, "TBO");
                                    if (cancelPenalties == null || cancelPenalties.Count == 0 || (cancelPenalties != null && cancelPenalties.Count > 0 && !cancelPenalties.Exists(p => p.Start == panelty.Start && p.End == panelty.End && p.AmountPercent.Amount == panelty.AmountPercent.Amount && p.AmountPercent.NmbrOfNights == panelty.AmountPercent.NmbrOfNights && p.AmountPercent.Percent == panelty.AmountPercent.Percent)))
                                        cancelPenalties.Add(panelty);
                                }
                                cancelPenalty.CancelPenalties = cancelPenalties.ToArray();
                            }
                            cnxPolicy = CnxData.SelectNodes("NoShowPolicy");

                            if (cnxPolicy != null && cnxPolicy.Count > 0)
                            {
                                foreach (System.Xml.XmlNode cnxData in cnxPolicy)
                                {
                                    CancelPenaltyType panelty = new CancelPenaltyType();
                                    panelty.AmountPercent = new AmountPercentType();
                                    if (cnxData.Attributes["ChargeType"].InnerText == "Percentage")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.PercentOfRoomsRateOfStayDateRange;
                                        panelty.AmountPercent.Percent = Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText);
                                    }
                                    else if (cnxData.Attributes["ChargeType"].InnerText == "Fixed")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.AmountRequiredToGuaranteeReservation;
                                        panelty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(cnxData.Attributes["PrefCancellationCharge"] != null ? cnxData.Attributes["PrefCancellationCharge"].InnerText : cnxData.Attributes["CancellationCharge"].InnerText), 2);
                                    }
                                    else if (cnxData.Attributes["ChargeType"].InnerText == "Night")
                                    {
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.NightsAtRoomRateOfPartyRoomsPartyGuests;
                                        panelty.AmountPercent.NmbrOfNights = Convert.ToInt32(Convert.ToDecimal(cnxData.Attributes["CancellationCharge"].InnerText));
                                    }
                                    CancelPolicy.getCancelPolicyDeadLine(ref panelty, BookingRQ.Agent, Convert.ToDateTime(cnxData.Attributes["FromDate"].Value), Convert.ToDateTime(cnxData.Attributes["ToDate"].Value), traceid, "TBO");
                                    if (cancelPenalties == null || cancelPenalties.Count == 0 || (cancelPenalties != null && cancelPenalties.Count > 0 && !cancelPenalties.Exists(p => p.Start == panelty.Start && p.End == panelty.End && p.AmountPercent.Amount == panelty.AmountPercent.Amount && p.AmountPercent.NmbrOfNights == panelty.AmountPercent.NmbrOfNights && p.AmountPercent.Percent == panelty.AmountPercent.Percent)))
                                        cancelPenalties.Add(panelty);
                                }
                                cancelPenalty.CancelPenalties = cancelPenalties.ToArray();
                            }
                        }
                        else
                        {

                            foreach (System.Xml.XmlNode cnx in CnxData.SelectNodes("TextPolicy"))
                            {
                                if (cnx != null && !string.IsNullOrEmpty(cnx.InnerText))
                                    response.ImportantInfo = response.ImportantInfo + (!string.IsNullOrEmpty(response.ImportantInfo) ? "<br/>" : "") + cnx.InnerText;
                            }
                        }
                        node = CnxData.SelectSingleNode("DefaultPolicy");
                        if (node != null && (response.ImportantInfo == null || !response.ImportantInfo.Contains(node.InnerText)))
                            response.ImportantInfo = response.ImportantInfo + (!string.IsNullOrEmpty(response.ImportantInfo) ? "<br/>" : "") + node.InnerText;
                        node = CnxData.SelectSingleNode("AutoCancellationText");
                        if (node != null && (response.ImportantInfo == null || !response.ImportantInfo.Contains(node.InnerText)))
                            response.ImportantInfo = response.ImportantInfo + (!string.IsNullOrEmpty(response.ImportantInfo) ? "<br/>" : "") + node.InnerText;
                        response.CancelPolicies = cancelPenalty;
                        if (!string.IsNullOrEmpty(BookingRQ.Remarks))
                            response.ImportantInfo = response.ImportantInfo + "<b>Customer Remarks:</b>" + BookingRQ.Remarks + "<br/><br/>";
                        status = true;
                        response.Status = "Success";

                        HotelCancelRQRS cancelRequest = new HotelCancelRQRS();
                        cancelRequest.FileBookingId = response.SupplierRef;
                        cancelRequest.TraceId = BookingRQ.TraceId;
                        cancelRequest.AgentSupplierMapping = BookingRQ.AgentSupplierMapping;
                        cancelRequest.Agent = BookingRQ.Agent;
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.HotelBook.ToString(), ex.Message, ex.ToString(), "TBO");
                    }
                }
                finalRS = Core.Common.Serialize<HotelBookRS>(response);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.HotelBook.ToString(), ex.Message, ex.ToString(), "TBO");
            }

            return finalRS;
        }

        /// <summary>
        /// Builds the HotelBookRequest. Room rates come from the pre-book reply when it reports
        /// PriceChanged true, and otherwise from the availability reply saved by Price; ids come
        /// from the packed RoomTypeCode. Guest names, titles, address and hotel name go through
        /// SecurityElement.Escape, so characters such as &amp; and &lt; become XML entities.
        /// </summary>
        private string GetBookingRQ(HotelBookRQ BookRequest, string PreBookingRS, string ClientRefNo,string IsVoucherd = "false")
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(PreBookingRS);
            XmlNode roomsNode = null;
            roomsNode = doc.SelectSingleNode("AvailabilityAndPricingResponse");
            // A pre-book reply without AvailabilityAndPricingResponse also leads to the saved
            // availability reply, since roomsNode is then null.
            if (roomsNode != null && roomsNode.SelectSingleNode("PriceVerification/@PriceChanged").Value == "true")
            {
                roomsNode = roomsNode.SelectSingleNode("PriceVerification/HotelRooms");
            }
            else
            {
                doc.LoadXml(Core.Audit.FetchHotelXml("TBO/Cert/HotelRoomAvailabilityRS_" + traceid));
                roomsNode = doc.SelectSingleNode("HotelRoomAvailabilityResponse/HotelRooms");
            }
            string[] data = BookRequest.Accommodation.RoomTypeCode.Split('^');
            StringBuilder sXML = new StringBuilder();
            sXML.Append("<hot:HotelBookRequest>");
            sXML.Append("<hot:ClientReferenceNumber>" + ClientRefNo + "</hot:ClientReferenceNumber>");
            sXML.Append("<hot:GuestNationality>" + BookRequest.GeneralInfo.ClientNationality + "</hot:GuestNationality>");
            sXML.Append("<hot:Guests>");
            for (int i = 0; i <= BookRequest.Rooms.Count() - 1; i++)
            {
                for (int j = 0; j <= BookRequest.Rooms[i].TotalAdult - 1; j++)
                {
                    // The first adult of the first room is the lead guest. GuestInRoom is the
                    // 1-based room number, so the second room's guests carry 2.
                    sXML.Append("<hot:Guest " + (i == 0 && j == 0 ? "LeadGuest='true'" : "") + " GuestType='Adult' GuestInRoom='" + (i + 1) + "'>");
                    // Dots are stripped from titles, so Mr. is sent as Mr.
                    sXML.Append("<hot:Title>" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Adults[j].Title.Replace(".", "")) + "</hot:Title>");
                    sXML.Append("<hot:FirstName>" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Adults[j].FirstName) + "</hot:FirstName>");
                    sXML.Append("<hot:LastName>" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Adults[j].LastName) + "</hot:LastName>");
                    sXML.Append("<hot:Age>" + BookRequest.Rooms[i].Adults[j].Age + "</hot:Age>");
                    sXML.Append("</hot:Guest>");
                }
                if (BookRequest.Rooms[i].TotalChild > 0)
                {
                    for (int j = 0; j <= BookRequest.Rooms[i].TotalChild - 1; j++)
                    {
                        sXML.Append("<hot:Guest GuestType='Child' GuestInRoom='" + (i + 1) + "'>");
                        sXML.Append("<hot:Title>" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Childs[j].Title.Replace(".", "")) + "</hot:Title>");
                        sXML.Append("<hot:FirstName>" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Childs[j].FirstName) + "</hot:FirstName>");
                        sXML.Append("<hot:LastName>" + System.Security.SecurityElement.Escape(BookRequest.Rooms[i].Childs[j].LastName) + "</hot:LastName>");
                        sXML.Append("<hot:Age>" + BookRequest.Rooms[i].Childs[j].Age + "</hot:Age>");
                        sXML.Append("</hot:Guest>");
                    }
                }
            }
            sXML.Append("</hot:Guests>");
            sXML.Append("<hot:AddressInfo>");
            sXML.Append("<hot:AddressLine1>" + System.Security.SecurityElement.Escape(BookRequest.CustomerAddress.AddressLines[0]) + "</hot:AddressLine1>");
            sXML.Append("<hot:PhoneNo>" + System.Security.SecurityElement.Escape(BookRequest.MobileNo) + "</hot:PhoneNo>");
            sXML.Append("<hot:Email>" + System.Security.SecurityElement.Escape(BookRequest.EmailId) + "</hot:Email>");
            sXML.Append("<hot:City>" + System.Security.SecurityElement.Escape(BookRequest.CustomerAddress.CityName) + "</hot:City>");
            sXML.Append("<hot:State>" + System.Security.SecurityElement.Escape(BookRequest.CustomerAddress.Province) + "</hot:State>");
            sXML.Append("<hot:Country>" + System.Security.SecurityElement.Escape(BookRequest.CustomerAddress.Country) + "</hot:Country>");
            sXML.Append("<hot:ZipCode>" + System.Security.SecurityElement.Escape(BookRequest.CustomerAddress.PostalCode) + "</hot:ZipCode></hot:AddressInfo>");
            // VoucherBooking carries the flag from Book, which is true only on attempts after an
            // UnderCancellation Booking refusal.
            sXML.Append("<hot:PaymentInfo VoucherBooking='" + IsVoucherd + "' PaymentModeType='Limit'></hot:PaymentInfo>");
            sXML.Append("<hot:SessionId>" + data[0].Split('|')[2] + "</hot:SessionId>");
            sXML.Append("<hot:NoOfRooms>" + BookRequest.Rooms.Count() + "</hot:NoOfRooms>");
            sXML.Append("<hot:ResultIndex>" + data[0].Split('|')[1] + "</hot:ResultIndex>");
            sXML.Append("<hot:HotelCode>" + data[0].Split('|')[3] + "</hot:HotelCode>");
            sXML.Append("<hot:HotelName>" + System.Security.SecurityElement.Escape(data[0].Split('|')[5]) + "</hot:HotelName>");
            {
                sXML.Append("<hot:HotelRooms>");
                for (int i = 0; i <= data.Length - 1; i++)
                {
                    // Room data is found by matching RoomIndex text against each packed index, so
                    // the chosen rooms must exist in the selected source.
                    var room = roomsNode.SelectNodes("HotelRoom").Cast<XmlNode>().Where(n => n.SelectSingleNode("RoomIndex").InnerText == data[i].Split('|')[0]).FirstOrDefault();
                    sXML.Append("<hot:HotelRoom>");
                    sXML.Append("<hot:RoomIndex>" + data[i].Split('|')[0] + "</hot:RoomIndex>");
                    sXML.Append("<hot:RoomTypeName>" + System.Security.SecurityElement.Escape(room.SelectSingleNode("RoomTypeName").InnerText) + "</hot:RoomTypeName>");
                    sXML.Append("<hot:RoomTypeCode>" + room.SelectSingleNode("RoomTypeCode").InnerText + "</hot:RoomTypeCode>");
                    sXML.Append("<hot:RatePlanCode>" + room.SelectSingleNode("RatePlanCode").InnerText + "</hot:RatePlanCode>");
                    // RoomRate attributes are copied unchanged from the source reply; each one
                    // must be present or the lookup throws.
                    sXML.Append("<hot:RoomRate RoomFare='" + room.SelectSingleNode("RoomRate/@RoomFare").Value + "' Currency='" + room.SelectSingleNode("RoomRate/@Currency").Value + "' AgentMarkUp='" + room.SelectSingleNode("RoomRate/@AgentMarkUp").Value + "' RoomTax='" + room.SelectSingleNode("RoomRate/@RoomTax").Value + "' TotalFare='" + room.SelectSingleNode("RoomRate/@TotalFare").Value + "'/>");
                    XmlNode supplements = room.SelectSingleNode("Supplements");
                    if (supplements != null)
                    {
                        sXML.Append("<hot:Supplements>");
                        foreach (XmlNode supplement in supplements.SelectNodes("Supplement"))
                        {
                            // Only mandatory supplements are sent, marked as selected. The
                            // Supplements element is still written, possibly empty, whenever the
                            // room has one.
                            if (supplement.Attributes["SuppIsMandatory"].Value == "true")
                                sXML.Append("<hot:SuppInfo SuppID='" + supplement.Attributes["SuppID"].Value + "' SuppChargeType='" + supplement.Attributes["SuppChargeType"].Value + "' Price='" + supplement.Attributes["Price"].Value + "' SuppIsSelected='true'/>");
                        }
                        sXML.Append("</hot:Supplements>");
                    }
                    sXML.Append("</hot:HotelRoom>");
                }
            }
            sXML.Append("</hot:HotelRooms>");
            sXML.Append("</hot:HotelBookRequest>");

            return sXML.ToString();
        }

        #endregion

        #region Get Booking Details
        /// <summary>
        /// Asks the supplier for the booking detail by client reference and saves request and reply
        /// under the trace id; the reply is only saved, not parsed or returned.
        /// </summary>
        private void GetHotelBookingDetail(string ConfirmationNo)
        {
            string request = string.Empty;
            string status = string.Empty;
            try
            {
                request = GetHotelBookingDetailRQ(ConfirmationNo);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.HotelBook.ToString(), "error while generating book request: Exception - " + ex.Message, ex.ToString(), "TBO");
            }
            GetSupplierRS(ref request, ref status, "HotelBookingDetail");
            Audit.SaveXml("TBO/Cert/HotelBookingDetailRQ_" + traceid, request);
            Audit.SaveXml("TBO/Cert/HotelBookingDetailRS_" + traceid, status);
        }

        private string GetHotelBookingDetailRQ(string ClientReferenceNumber)
        {
            StringBuilder sXML = new StringBuilder();
            sXML.Append("<hot:HotelBookingDetailRequest>");
            sXML.Append("<hot:ClientReferenceNumber>" + ClientReferenceNumber + "</hot:ClientReferenceNumber>");
            sXML.Append("</hot:HotelBookingDetailRequest>");
            return sXML.ToString();
        }
        #endregion

        #region Cancel Booking
        /// <summary>
        /// Cancels the booking identified by SupplierRef and returns serialized HotelCancelRQRS;
        /// CancelStatus is Confirmed only when RequestStatus is Processed, and Fail otherwise. It
        /// then requests the booking detail for ClientReferenceNumber, which defaults to an empty
        /// string. Returns an empty string when credentials are missing or parsing throws, and the
        /// exception message if anything else throws.
        /// </summary>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest, string ClientReferenceNumber = "")
        {
            string status = string.Empty;
            string response = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    StringBuilder sXML = new StringBuilder();
                    sXML.Append("<hot:HotelCancelRequest>");
                    sXML.Append("<hot:ConfirmationNo>" + CancelRequest.SupplierRef + "</hot:ConfirmationNo>");
                    sXML.Append("<hot:RequestType>HotelCancel</hot:RequestType>");
                    sXML.Append("<hot:Remarks>cancel</hot:Remarks>");
                    sXML.Append("</hot:HotelCancelRequest>");
                    string request = sXML.ToString();
                    // Parsing below works on whatever text status holds, whether or not the call
                    // reported success.
                    GetSupplierRS(ref request, ref status, "HotelCancel");
                    try
                    {
                        Audit.SaveXml("TBO/Cert/HotelCancelRQ_" + traceid, request);
                        Audit.SaveXml("TBO/Cert/HotelCancelRS_" + traceid, status);
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(status);
                        HotelCancelRQRS chanelResponse = new HotelCancelRQRS();
                        chanelResponse.TraceId = traceid;
                        XmlNode root = doc.SelectSingleNode("HotelCancelResponse");
                        chanelResponse.CancelId = "1";
                        if (root != null && root.SelectSingleNode("RequestStatus").InnerText == "Processed")
                            chanelResponse.CancelStatus = "Confirmed";
                        else
                            chanelResponse.CancelStatus = "Fail";
                        GetHotelBookingDetail(ClientReferenceNumber);
                        response = Core.Common.Serialize<HotelCancelRQRS>(chanelResponse);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.CancelBook.ToString(), ex.Message, ex.ToString(), "TBO");
                    }
                }
                else
                    Audit.Add(traceid, EventType.CancelBook.ToString(), "Credentials Not Found", "", "TBO");
            }
            catch (Exception ex)
            {
                response = ex.Message;
            }
            return response;
        }

        #endregion

        #region Send SupplierRQ and Receive RS
        /// <summary>
        /// Sends one SOAP 1.2 call and returns true only when the reply text contains status code
        /// 01. The body is wrapped in an envelope carrying the credentials and a WS-Addressing
        /// Action built from MethodName. On return, pRequest holds that envelope with the password
        /// masked and pSearchRS the reply stripped of its envelope; on an exception, pSearchRS
        /// becomes serialized error XML and false is returned.
        /// </summary>
        private bool GetSupplierRS(ref string pRequest, ref string pSearchRS, string MethodName)
        {
            StringBuilder soapEnvelopeXml = new StringBuilder();
            try
            {
                soapEnvelopeXml.Append("<soap:Envelope xmlns:soap='http://www.w3.org/2003/05/soap-envelope' xmlns:hot ='http://TekTravel/HotelBookingApi'>");
                soapEnvelopeXml.Append("<soap:Header xmlns:wsa='http://www.w3.org/2005/08/addressing'>");
                soapEnvelopeXml.Append("<hot:Credentials UserName='" + _userName + "' Password='" + _password + "'>");
                soapEnvelopeXml.Append("</hot:Credentials>");
                // MethodName forms this Action and also the Response action that is stripped from
                // the reply, so it must match the supplier operation name exactly.
                soapEnvelopeXml.Append("<wsa:Action>http://TekTravel/HotelBookingApi/" + MethodName + "</wsa:Action>");
                soapEnvelopeXml.Append("<wsa:To>https://api.tbotechnology.in/hotelapi_v7/hotelservice.svc</wsa:To>");
                soapEnvelopeXml.Append("</soap:Header>");
                soapEnvelopeXml.Append("<soap:Body>");
                soapEnvelopeXml.Append(pRequest);
                soapEnvelopeXml.Append("</soap:Body>");
                soapEnvelopeXml.Append("</soap:Envelope>");

                // The masked copy goes back through the ref parameter for saving and logging,
                // while the unmasked text is what gets sent below. Masking is a text replace of
                // the exact attribute, so it depends on the same quoting as the header line.
                pRequest = soapEnvelopeXml.ToString().Replace("Password='" + _password + "'", "Password='*****'");
                // Sets TLS 1.2 on the process-wide ServicePointManager before the request is
                // created, which affects every later connection in the application, not only this
                // one.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                string h_content_type = "application/soap+xml; charset=UTF-8";

                // The base address comes from the TBOUrl app setting, or a built-in host when that
                // setting is absent; the service path is always appended.
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create((System.Configuration.ConfigurationManager.AppSettings["TBOUrl"] ?? "https://api.tbotechnology.in") + "/hotelapi_v7/hotelservice.svc");

                httpWebRequest.ContentType = h_content_type;
                httpWebRequest.Method = "POST";
                // Both gzip and deflate are offered, but only a gzip Content-Encoding is
                // decompressed below; any other reply is read as plain text.
                httpWebRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                byte[] bytes = Encoding.UTF8.GetBytes(soapEnvelopeXml.ToString());
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Close();
                }
                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    if (response.Headers.Get("Content-Encoding") != null && response.Headers.Get("Content-Encoding").ToLower() == "gzip")
                    {
                        StreamReader gzipReader = new StreamReader(new GZipStream(response.GetResponseStream(), CompressionMode.Decompress));
                        // Strips the SOAP envelope, the default namespace declaration and xsi:nil
                        // markers by exact text replacement. This leaves namespace-free XML, so
                        // the parsers' plain XPath such as HotelSearchResponse/SessionId can
                        // match. A reply formatted differently keeps its envelope, and those
                        // XPaths then find nothing.
                        pSearchRS = gzipReader.ReadToEnd().Replace(@"<s:Envelope xmlns:s=""http://www.w3.org/2003/05/soap-envelope"" xmlns:a=""http://www.w3.org/2005/08/addressing""><s:Header><a:Action s:mustUnderstand=""1"">http://TekTravel/HotelBookingApi/IHotelService/" + MethodName + @"Response</a:Action></s:Header><s:Body xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">", "").Replace(@"xmlns=""http://TekTravel/HotelBookingApi""", "").Replace(@"</s:Body></s:Envelope>", "").Replace(@" xsi:nil=""true""", "");
                    }
                    else
                    {
                        StreamReader respReader = new StreamReader(response.GetResponseStream());
                        pSearchRS = respReader.ReadToEnd().Replace(@"<s:Envelope xmlns:s=""http://www.w3.org/2003/05/soap-envelope"" xmlns:a=""http://www.w3.org/2005/08/addressing""><s:Header><a:Action s:mustUnderstand=""1"">http://TekTravel/HotelBookingApi/IHotelService/" + MethodName + @"Response</a:Action></s:Header><s:Body xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">", "").Replace(@"xmlns=""http://TekTravel/HotelBookingApi""", "").Replace(@"</s:Body></s:Envelope>", "").Replace(@" xsi:nil=""true""", "");
                    }
                    // Success is a substring test on the stripped reply. A reply without this
                    // status text returns false, and pSearchRS keeps it for logging and for Book's
                    // UnderCancellation check.
                    if (!pSearchRS.Contains("<StatusCode>01</StatusCode>"))
                        return false;
                }
            }
            catch (Exception ex)
            {
                pSearchRS = Core.Audit.SerializeError(ex.Message, traceid);
                // Every transport or parse exception is logged under HotelSearch, whichever
                // operation was called.
                Audit.Add(traceid, EventType.HotelSearch.ToString(), ex.Message, ex.ToString(), "TBO");
                return false;
            }

            return true;
        }
        #endregion

        #region Generic Functions
        /// <summary>
        /// Fills _userName, _password and _Branch by reference from the mapping and returns whether
        /// credentials were found; every public call checks this before sending anything. The
        /// current traceid field is passed along for auditing.
        /// </summary>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref _Branch, traceid, "TBO");
        }

        /// <summary>
        /// Encodes total|currency|penalty start with EncryptDecryptData.Encode, and the result
        /// becomes the last | field of RoomTypeCode. The penalty passed is the first one in the
        /// option's cancellation policy.
        /// </summary>
        private string GetInfo(decimal total, string currency, CancelPenaltyType Cancelpolicy)
        {
            return EncryptDecryptData.Encode(total + "|" + currency + "|" + Cancelpolicy.Start);
        }

        /// <summary>
        /// Maps the supplier's word ratings to digits, ignoring case, so FourStar and fourstar both
        /// give 4. Anything else gives an empty string, which leaves the rating blank.
        /// </summary>
        private string GetStar(string Rating)
        {
            string star = string.Empty;
            switch (Rating.ToLower())
            {
                case "onestar":
                    star = "1";
                    break;
                case "twostar":
                    star = "2";
                    break;
                case "threestar":
                    star = "3";
                    break;
                case "fourstar":
                    star = "4";
                    break;
                case "fivestar":
                    star = "5";
                    break;
                default:
                    star = "";
                    break;
            }
            return star;
        }
        #endregion
    }
}
