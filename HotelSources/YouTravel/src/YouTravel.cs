/*
 * Connects the booking engine to an external hotel supplier whose API takes query-string GET
 * requests and answers in XML, covering search, room pricing, cancellation-policy checks, booking
 * and cancellation. Each public entry point loads supplier credentials into instance fields,
 * builds a query string, sends it through GetSupplierRS, audits request and response with the
 * password masked, and maps the XML into the engine's response types. The calls are linked through
 * stored data. Search saves the raw response under the trace id, and Price reuses it to build room
 * combinations whose RoomTypeCode packs session, room ids, rates and cancel tokens. CheckRates
 * reads those tokens and patches the saved room response, and Book unpacks the same code. The
 * search request, trace id and currency rate live in fields that each entry point overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Core;
using System.Net;
using System.IO;
using System.Xml;
using HotelBookingEngine;

namespace HotelSources
{
    /// <summary>
    /// Implements IHotel; supplier rates are read as GBP and multiplied by ConversionRate when
    /// another currency is requested.
    /// </summary>
    public class YouTravel : IHotel
    {
        /// <summary>
        /// Filled by getCredentials through ref parameters; GetSearchRQ, GetBookingRQ and the
        /// cancel request put it into the query string.
        /// </summary>
        public string _userName = "";
        /// <summary>
        /// Filled alongside the username; HidePassword masks this exact value in text written to
        /// the audit log, so it must be loaded before anything is logged.
        /// </summary>
        public string _password = "";
        /// <summary>
        /// Base address for search and cancellation-policy calls, read once from the YouTravelUrl
        /// app setting with a built-in fallback; booking and cancellation use the separate
        /// YouTravelBookUrl setting.
        /// </summary>
        public static string HotelActionURL = System.Configuration.ConfigurationManager.AppSettings["YouTravelUrl"] ?? "http://xmlapi.youtravel.com/webservices/";
        /// <summary>
        /// Set by Search and Price and read by the request builders and parsers, which therefore
        /// depend on one of those two entry points having run first.
        /// </summary>
        private HotelSearchRQ _searchRequest;
        /// <summary>
        /// Key for audit entries and saved XML names; each entry point overwrites it from its own
        /// request.
        /// </summary>
        private string traceid = string.Empty;
        /// <summary>
        /// Multiplier from GBP to the requested currency; 1 on a new instance and replaced only
        /// when a non-GBP currency is requested.
        /// </summary>
        private decimal ConversionRate = 1;
        public YouTravel()
        { }

        #region search method
        /// <summary>
        /// Loads credentials, builds and sends the search query, saves the raw response under
        /// YouTravel/Search/RS_ plus the trace id, then appends hotels to the caller's response.
        /// Price later reads that saved file, which lets room pricing skip a second supplier call.
        /// Failures at every stage are logged rather than thrown.
        /// </summary>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            try
            {
                // Credentials must load first because GetSearchRQ reads _userName and _password.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    string request = string.Empty;
                    string searchRS = string.Empty;
                    // Stored in fields before the request is built, since GetSearchRQ and
                    // GetSearchRS read them instead of taking parameters.
                    _searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;

                    try
                    {
                        request = GetSearchRQ();
                        Audit.SaveXml("YouTravel/Search/RQ_" + traceid, HidePassword(request));

                    }
                    catch (Exception ex)
                    { Audit.Add(traceid, EventType.SearchRequest.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), "YouTravel", false); }

                    // GetSupplierRS returns false on transport errors and on a body reporting
                    // <Success>False</Success>; either way searchRS still holds the body or a
                    // serialized error for the log line.
                    if (GetSupplierRS(HotelActionURL + "index.asp?" + request, out searchRS))
                    {
                        // Saving Response Xml
                        try
                        {
                            Audit.SaveXml("YouTravel/Search/RS_" + traceid, searchRS);

                            GetSearchRS(searchRS, ref response);
                            Audit.Add(traceid, EventType.SearchRequest.ToString(), "successfull supplier interation", "Request:- " + HidePassword(request) + " Response:-" + searchRS, "YouTravel", true);

                        }

                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.SearchRequest.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + HidePassword(request), "YouTravel", false);
                        }
                    }

                    else
                        Audit.Add(traceid, EventType.SearchRequest.ToString(), "exception while supplier interation", "Request:-" + HidePassword(request) + " Response:-" + searchRS, "YouTravel", false);
                }
                else
                    Audit.Add(traceid, EventType.SearchRequest.ToString(), "Credentials Not Found", "", "YouTravel", false);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.SearchRequest.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
            }
        }

        /// <summary>
        /// Returns a serialized HotelRoomRS for one hotel, built from the saved search response
        /// when one exists for the trace id and from a fresh supplier search otherwise. The result
        /// is saved as Rooms/ParseRS_ plus trace id and source, which CheckRatesRS later reads back
        /// and rewrites. Returns an empty string when credentials are missing or the supplier call
        /// fails.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest)
        {
            string roomRS = string.Empty;

            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                string request = string.Empty;
                string searchRS = string.Empty;
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;

                try
                {
                    // Reuses the response Search stored; an empty result means nothing was saved,
                    // so a new query is built for the supplier call below.
                    searchRS = Audit.FetchHotelXml("YouTravel/Search/RS_" + traceid);
                    if (searchRS == "")
                    {
                        searchRS = string.Empty;
                        request = GetSearchRQ();
                    }
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.Room.ToString(), "error while generating search request:-" + ex.Message, ex.ToString(), "YouTravel", false);
                }

                // Short-circuits, so the supplier is called only when no saved response was found.
                if (searchRS != string.Empty || GetSupplierRS(HotelActionURL + "index.asp?" + request, out searchRS))
                {
                    try
                    {
                        // The engine's hotel id carries the supplier id as its second '|' part,
                        // e.g. "12|3456" gives "3456", which GetRoomRS compares with each Hotel
                        // node's ID attribute.
                        roomRS = GetRoomRS(searchRS, pSearchRequest.Request.HotelRef.HotelId.Split('|')[1]);
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.YouTravel, roomRS);
                        Audit.Add(traceid, EventType.Room.ToString(), "successfull supplier interation", "Request:- " + HidePassword(request) + " Response:-" + searchRS, "YouTravel", true);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.Room.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
                    }
                }
                else
                    Audit.Add(traceid, EventType.Room.ToString(), "exception while supplier interation", "Request:-" + HidePassword(request) + " Response:-" + searchRS, "YouTravel", false);
            }
            else
                Audit.Add(traceid, EventType.Room.ToString(), "Credentials Not Found", "", "YouTravel", false);

            return roomRS;
        }

        //search request generating method
        private string GetSearchRQ()
        {
            // Builds the search query string from _searchRequest and the loaded credentials. Rooms
            // are numbered from 1 in request order, matching the Room_1, Room_2 nodes the parsers
            // read back.
            StringBuilder request = new StringBuilder();
          

            // In a custom format '/' is the culture's date separator, so Replace turns output from
            // cultures that use '-' back into dd/MM/yyyy.
            request.Append("Checkin_Date=" + _searchRequest.Request.StayDateRange.Start.ToString("dd/MM/yyyy").Replace("-", "/") + "&");
            request.Append("Username=" + _userName + "&");
            request.Append("Password=" + _password + "&");
            // Night count from the date difference, e.g. a stay from the 1st to the 4th gives
            // Nights=3.
            request.Append("Nights=" + ((_searchRequest.Request.StayDateRange.End - _searchRequest.Request.StayDateRange.Start).TotalDays).ToString() + "&");
            request.Append("LangID=EN&");
            request.Append("Rooms=" + _searchRequest.Request.Rooms.Count() + "&");

            int roomcount = 0;
            foreach (RoomStayCandidatesType room in _searchRequest.Request.Rooms)
            {
                roomcount++;
                int childcount = 0;

                // Adult count is the Count of the first guest entry with code "10"; a room without
                // one throws, which Search logs.
                request.Append("ADLTS_" + roomcount + "=" + room.GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault().Count + "&");
                // Child count is the number of guest entries with code "8", one entry per child,
                // each carrying its own age below.
                request.Append("CHILD_" + roomcount + "=" + room.GuestCounts.Where(a => a.PaxCode == "8").Count() + "&");

                // Example: room 2 with children aged 5 and 9 adds ChildAgeR2C1=5&ChildAgeR2C2=9.
                foreach (GuestCountType noOfChild in room.GuestCounts.Where(x => x.PaxCode == "8").ToList())
                {
                    childcount++;
                    request.Append("ChildAgeR" + roomcount + "C" + childcount + "=" + noOfChild.Age + "&");
                }

            }

            // An EchoToken of SEARCH in any case asks for a whole destination by city code; any
            // other token asks for the single hotel in HotelRef.
            if (_searchRequest.EchoToken.ToUpper() == "SEARCH")
                request.Append("DSTN=" + _searchRequest.Request.HotelCity.YouTravelCode + "&");
            else
                request.Append("HID=" + _searchRequest.Request.HotelRef.HotelId + "&");

            // Currency is sent as requested; GetRoomRS later reads the response's Currency node
            // back into the booking token.
            request.Append("Currency=" + _searchRequest.GeneralInfo.RequestedCurrency + "&");
            request.Append("StarCatAll=1&");
            request.Append("BT=1&");
            request.Append("SBT=1&");
            request.Append("YTS=1&");
            request.Append("CanxPol=1");

            return request.ToString();
        }

        // parsing search response method
        private void GetSearchRS(string searchRS, ref HotelSearchRS response)
        {
           
            // Adds one HotelStay per Hotel node in the response. A hotel's price is the sum over
            // the requested rooms of the cheapest option in each Room_n node, converted from GBP.
            // An exception is logged and ends the loop, keeping hotels already added.
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(searchRS);

                // A response without a session node adds nothing and is not reported as an error
                // here.
                XmlNode searchRes = doc.SelectSingleNode("HtSearchRq/session");
                if (searchRes != null)
                {
                    List<string> deadLine = new List<string>();
                    XmlNodeList hotels = doc.SelectNodes("HtSearchRq/session/Hotel");
                    // For a non-GBP currency the rate comes from the request's GBP conversion
                    // entry; without such an entry the lookup throws into the catch below.
                    if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP")
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;

                    // City static data is loaded once and cached on the request, so later parsing
                    // of the same request object reuses it.
                    if (_searchRequest.dsHotelData == null)
                    {
                        HotelStaticData hsData = new HotelStaticData();
                        hsData.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                        _searchRequest.dsHotelData = hsData.GetHotelDetail();
                    }

                    foreach (XmlNode hotel in hotels)
                    {
                        XmlNode HotelNode = hotel;
                        HotelStay hotelres = new HotelStay();
                        hotelres.SourceId = Convert.ToInt32(HotelSource.YouTravel);
                        hotelres.BasicPropertyInfo = new BasicPropertyInfoType();
                        hotelres.BasicPropertyInfo.HotelCode = HotelNode.Attributes["ID"].InnerText;
                        // Fills name, rating and pictures from static data first; the supplier
                        // values below only fill fields left empty.
                        HotelProperty.GetCommonHotelInfo(_searchRequest.dsHotelData, HotelSource.YouTravel.ToString(), ref response, ref hotelres);

                        searchRes = HotelNode.SelectSingleNode("Hotel_Name");
                        if (searchRes != null && string.IsNullOrEmpty(hotelres.BasicPropertyInfo.HotelName))
                            hotelres.BasicPropertyInfo.HotelName = searchRes.InnerText;

                        searchRes = HotelNode.SelectSingleNode("Youtravel_Rating");
                        if (searchRes != null && string.IsNullOrEmpty(hotelres.BasicPropertyInfo.StarRating))
                        {   hotelres.BasicPropertyInfo.StarRating = HotelProperty.GetStarRating(searchRes.InnerText);
                            // Filter values are comma-separated lists, and a value is added only
                            // when the list does not already contain it.
                            if (response.Filter.HotelRating == null || !response.Filter.HotelRating.Contains(hotelres.BasicPropertyInfo.StarRating))
                                response.Filter.HotelRating += ((!string.IsNullOrEmpty(response.Filter.HotelRating)) ? "," : "") + hotelres.BasicPropertyInfo.StarRating;
                        }

                        searchRes = HotelNode.SelectSingleNode("Image");
                        if (searchRes != null && string.IsNullOrEmpty(hotelres.BasicPropertyInfo.HotelPictures))
                            hotelres.BasicPropertyInfo.HotelPictures = searchRes.InnerText;

                        decimal totalrate = 0;
                        decimal originalrate = 0;
                        decimal MinimumRoomRate = 0;
                        decimal OriginalMinimumRoomRate = 0;
                        string meal = string.Empty;
                        string bedtype = string.Empty;
                        decimal roomRate = 0;
                        int roomCount = 1;
                        // Requested rooms are matched to nodes by position: the first reads
                        // Room_1, the second Room_2, and so on.
                        foreach (RoomStayCandidatesType room in _searchRequest.Request.Rooms)
                        {
                            var roomNode = hotel.SelectSingleNode("Room_" + roomCount);
                            // Reset per room so each Room_n contributes its own cheapest option.
                            MinimumRoomRate = 0;
                            foreach (XmlNode room_1 in roomNode.SelectNodes("Room"))
                            {
                                bedtype = string.Empty;
                                bedtype = room_1.SelectSingleNode("Type").InnerText.ToUpper();
                                if (response.Filter.BedType == null || !response.Filter.BedType.Contains(bedtype))
                                    response.Filter.BedType += ((!string.IsNullOrEmpty(response.Filter.BedType)) ? "," : "") + bedtype;

                                if (hotelres.BasicPropertyInfo.BedType == null || !hotelres.BasicPropertyInfo.BedType.Contains(bedtype))
                                    hotelres.BasicPropertyInfo.BedType += ((!string.IsNullOrEmpty(hotelres.BasicPropertyInfo.BedType)) ? "," : "") + bedtype;

                                meal = string.Empty;
                                meal = MapHotelBoardBasis.GetMappedBoardBasis(room_1.SelectSingleNode("Board").InnerText);
                                // Only mapped master board bases go into the response filter,
                                // while the hotel's own meal list takes every mapped value.
                                if ((response.Filter.Meals == null || !response.Filter.Meals.Contains(meal)) && MapHotelBoardBasis.IsMasterBoardBasis(meal))
                                    response.Filter.Meals += ((!string.IsNullOrEmpty(response.Filter.Meals)) ? "," : "") + meal;

                                if ((hotelres.BasicPropertyInfo.Meals == null || !hotelres.BasicPropertyInfo.Meals.Contains(meal)))
                                    hotelres.BasicPropertyInfo.Meals += ((!string.IsNullOrEmpty(hotelres.BasicPropertyInfo.Meals)) ? "," : "") + meal;

                                roomRate = Convert.ToDecimal(room_1.SelectSingleNode("Rates/@Final_Rate").Value);
                                // Zero marks no rate yet; the lowest Final_Rate wins and its
                                // Original_Rate is kept with it.
                                if (MinimumRoomRate == 0 || MinimumRoomRate > roomRate)
                                {
                                    MinimumRoomRate = Math.Round(roomRate, 2);
                                    OriginalMinimumRoomRate = Convert.ToDecimal(room_1.SelectSingleNode("Rates/@Original_Rate").Value);
                                }
                            }

                            // Adds this room's cheapest option, so the hotel price is the lowest
                            // combination across rooms.
                            totalrate += MinimumRoomRate;
                            originalrate += OriginalMinimumRoomRate;
                            roomCount++;
                        }

                        // Example: Room_1 options 120 and 95 and Room_2 option 80 give totalrate
                        // 175; with ConversionRate 1.2 TotalAmount becomes 210.00.
                        hotelres.TotalAmount = Math.Round((totalrate * ConversionRate), 2);
                        hotelres.OriginalAmount = Math.Round((originalrate * ConversionRate), 2);                       
                        response.HotelStays.Add(hotelres);
                    }
                }

            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.SearchRequest.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
            }
        }
        #endregion

        #region Room Price Method
        // get room prices
        private string GetRoomRS(string pPriceRS,string hotelId)
        {
            // Builds a HotelRoomRS for the Hotel node whose ID equals hotelId and serializes it;
            // if no node matches, the result stays empty. Without the HtSearchRq root the input is
            // returned unchanged, and an exception returns a serialized error.
            string priceRS = string.Empty;

            try
            {
                string roomCode = string.Empty,bookingtoken = string.Empty,supplierdeadline=string.Empty;

                HotelRoomRS roomPriceRS = new HotelRoomRS();
                List<RoomsType> listRoomType = new List<RoomsType>();
                List<RoomsType> listfilterRoomType = new List<RoomsType>();

                BasicAmenity RoomAmenities = new BasicAmenity();
                string OtherAmenities = string.Empty;
                List<string> OtherFacilities = null;

                XmlDocument itemRS = new XmlDocument();
                itemRS.LoadXml(pPriceRS);

                Image images = new Image();

                roomPriceRS.EchoToken = _searchRequest.EchoToken;
                roomPriceRS.TransactionIdentifier = traceid;
                roomPriceRS.TimeStamp = DateTime.Now;
                roomPriceRS.SourceId = Convert.ToInt32(HotelSource.YouTravel);

                var request = _searchRequest.Request;

                var roomNodes = itemRS.SelectSingleNode("HtSearchRq");
                string BookingToken = string.Empty;

                // Sets the shared rate that GetRoomType applies to every room price, so it must
                // run before GetRoomTypes.
                if (_searchRequest.GeneralInfo.RequestedCurrency != "GBP")
                    ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;

                if (roomNodes != null)
                {
                    XmlNodeList hotelNodes = itemRS.SelectNodes("HtSearchRq/session/Hotel");
                    foreach (XmlNode hotel in hotelNodes)
                    {
                        if (hotel.Attributes["ID"].InnerText == hotelId)
                        {
                            roomPriceRS.HotelCode = hotel.Attributes["ID"].InnerText;

                            // Same lazy load of city static data as in GetSearchRS, for a request
                            // that never went through Search.
                            if (_searchRequest.dsHotelData == null)
                            {
                                HotelStaticData hsData = new HotelStaticData();
                                hsData.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                                _searchRequest.dsHotelData = hsData.GetHotelDetail();
                            }

                            if (_searchRequest.dsHotelData != null)
                                HotelProperty.GetHotelData(ref roomPriceRS, _searchRequest.dsHotelData, roomPriceRS.HotelCode, HotelSource.YouTravel.ToString(), ref RoomAmenities, ref OtherAmenities);

                            roomNodes = hotel.SelectSingleNode("Hotel_Name");
                            if (roomNodes != null && string.IsNullOrEmpty(roomPriceRS.HotelName))
                                roomPriceRS.HotelName = roomNodes.InnerText;

                            roomNodes = hotel.SelectSingleNode("Youtravel_Rating");
                            if (roomNodes != null && string.IsNullOrEmpty(roomPriceRS.StarRating))
                                roomPriceRS.StarRating = HotelProperty.GetStarRating(roomNodes.InnerText);

                            HotelProperty.GetCityInfo(ref roomPriceRS, _searchRequest.Request.HotelCity);

                            XmlNode sessionId = itemRS.SelectSingleNode("HtSearchRq/session/@id");
                            // Booking token is session id and response currency joined by '|';
                            // GetRoomTypes puts the first part at the front of each RoomTypeCode
                            // and encodes the second with the total.
                            BookingToken = (sessionId != null ? sessionId.Value : "") + "|" + itemRS.SelectSingleNode("HtSearchRq/session/Currency").InnerText; 

                            listRoomType = new List<RoomsType>();
                            GetRoomTypes(hotel, ref  listRoomType, BookingToken, ref RoomAmenities, ref OtherAmenities);

                            roomPriceRS.RoomTypes = listRoomType.ToArray();
                            priceRS = Common.Serialize<HotelRoomRS>(roomPriceRS);
                        }
                    }
                }

                else
                    priceRS = pPriceRS; // error message
            }
            catch (Exception ex)
            {
                priceRS = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, EventType.Room.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
            }

            return priceRS;
        }

        /// <summary>
        /// Produces one RoomsType for every combination of options across the requested rooms: each
        /// Room_1 option, times each Room_2 option when two or more rooms were requested, times
        /// each Room_3 option when three or more were. Example: 3, 2 and 4 options give 24 room
        /// types. For a single room both inner loops run once with i and j at 0, and only the first
        /// three rooms take part.
        /// </summary>
        private void GetRoomTypes(XmlNode hotel, ref List<RoomsType> listRoomType, string sessionID, ref BasicAmenity RoomAmenities, ref string OtherAmenities)
        {
            string RoomId = string.Empty;
            string RoomPrice = string.Empty;
            string CancelTokenId = string.Empty;
            List<string> roomtype = new List<string>();
            List<string> boardBasis = new List<string>();

            RoomsType roomType = new RoomsType();
            foreach (XmlNode room_1 in hotel.SelectNodes("Room_1/Room"))
            {
                // Upper bound is the Room_2 option count minus one, or 0 for one room, so the body
                // runs at least once.
                for (int i = 0; i <= (_searchRequest.Request.Rooms.Count() > 1 ? (hotel.SelectNodes("Room_2/Room").Count - 1) : 0); i++)
                {
                    for (int j = 0; j <= (_searchRequest.Request.Rooms.Count() > 2 ? (hotel.SelectNodes("Room_3/Room").Count - 1) : 0); j++)
                    {
                        // All accumulators are reset per combination because GetRoomType appends
                        // to them through ref.
                        roomType = new RoomsType();
                        roomtype = new List<string>();
                        boardBasis = new List<string>();

                        RoomId = string.Empty;
                        RoomPrice = string.Empty;
                        CancelTokenId = string.Empty;

                        roomType.Status = "CheckRates";
                        roomType.CheckCNX = true;
                        roomType.CheckRatesMandatory = false;

                        // Called once per room in room order, so ids, prices, tokens and names in
                        // the joined strings line up by position.
                        GetRoomType(ref roomType, room_1, sessionID, ref RoomId, ref RoomPrice, ref CancelTokenId);

                        if (_searchRequest.Request.Rooms.Count() > 1)
                        {
                            GetRoomType(ref roomType, hotel.SelectNodes("Room_2/Room").Item(i), sessionID, ref RoomId, ref RoomPrice, ref CancelTokenId);

                            if (_searchRequest.Request.Rooms.Count() > 2)
                            {
                                GetRoomType(ref roomType, hotel.SelectNodes("Room_3/Room").Item(j), sessionID, ref RoomId, ref RoomPrice, ref CancelTokenId);
                            }
                        }

                        roomType.RoomAmenities = RoomAmenities;
                        roomType.OtherFacilities = OtherAmenities;

                        // GetRoomType joined room names with '^' and board bases with ','; they
                        // are split back into lists for GetHotelRoomInfo.
                        roomtype = roomType.RoomType.Split('^').ToList();
                        boardBasis = roomType.BoardBasis.Split(',').ToList();

                        roomType.RoomType = HotelRoomsInfo.GetHotelRoomInfo(roomtype);
                        roomType.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(boardBasis);
                        // Layout: session id | room ids joined by '^' | supplier Final_Rate values
                        // joined by '^' | one cancel-token part per room | source id | encoded
                        // total, currency and deadline placeholder. GetBookingRQ reads parts 0 to
                        // 2, and CheckRatesRS finds the token parts by counting from both ends.
                        roomType.RoomTypeCode = sessionID.Split('|')[0] + "|" + RoomId + "|" + RoomPrice + "|" + CancelTokenId
                            + "|" + (int)HotelSource.YouTravel + "|" + GetInfo(roomType.TotalPrice.ToString(), sessionID.Split('|')[1]);

                        listRoomType.Add(roomType);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one supplier room option to the combination being built: offers, id, raw rate,
        /// cancel token, type, mapped board basis and converted totals. Callers pass the same ref
        /// strings for every room of a combination, so each call adds one position to them.
        /// </summary>
        private void GetRoomType(ref RoomsType roomtype, XmlNode room, string sessionID, ref string RoomId, ref string RoomPrice, ref string CancelTokenId)
        {
            string offer = string.Empty;
            // Each Offers node adds at most one label, the first flag set to "1" in the order
            // checked; labels from several nodes are comma-separated.
            foreach (XmlNode offers in room.SelectNodes("Offers"))
            {
                offer += !string.IsNullOrEmpty(offer) ? "," : "";

                if (offers.Attributes["Gala_Meals"] != null && offers.Attributes["Gala_Meals"].Value == "1")
                    offer += "Gala Meals inclued";
                else if (offers.Attributes["Lastminute_offer"] != null && offers.Attributes["Lastminute_offer"].Value == "1")
                    offer += "Lastminute_offer inclued";
                else if (offers.Attributes["Early_Booking_Discount"] != null && offers.Attributes["Early_Booking_Discount"].Value == "1")
                    offer += "Early Booking Discount inclued";
                else if (offers.Attributes["Free_Stay"] != null && offers.Attributes["Free_Stay"].Value == "1")
                    offer += "Free Stay inclued";
                else if (offers.Attributes["Free_Transfer"] != null && offers.Attributes["Free_Transfer"].Value == "1")
                    offer += "Free Transfer inclued";
            }

            // The offer text is added to the room type only when its Offer does not already
            // contain it.
            if(!string.IsNullOrEmpty(offer))
                roomtype.Offer += (!string.IsNullOrEmpty(roomtype.Offer) ? "," : "") + ((roomtype.Offer != null && roomtype.Offer.Contains(offer)) ? "" : offer);

            // '^' separates rooms, e.g. ids 11 and 22 become "11^22"; GetBookingRQ splits on '^'
            // and picks by room index.
            RoomId += (string.IsNullOrEmpty(RoomId) ? "" : "^") + room.Attributes["Id"].InnerText;
            // Keeps the unconverted supplier rate, which the booking request sends back as the
            // room's rate.
            RoomPrice += (string.IsNullOrEmpty(RoomPrice) ? "" : "^") + room.SelectSingleNode("Rates/@Final_Rate").InnerText;
            // Tokens are '|'-separated, and a repeated token adds only the separator, leaving an
            // empty part; the number of parts thus follows the room count, and CheckRatesRS skips
            // the empty ones.
            CancelTokenId += (string.IsNullOrEmpty(CancelTokenId) ? "" : "|") + ((CancelTokenId != null && CancelTokenId.Contains(room.SelectSingleNode("CanxPolicy/@token").InnerText)) ? "" : room.SelectSingleNode("CanxPolicy/@token").InnerText);
            roomtype.RoomType += (string.IsNullOrEmpty(roomtype.RoomType) ? "" : "^") + room.SelectSingleNode("Type").InnerText;
            // Board codes go through getMealType here, so an unknown code is recorded as Room
            // Only.
            roomtype.BoardBasis += (string.IsNullOrEmpty(roomtype.BoardBasis) ? "" : ",") + getMealType(room.SelectSingleNode("Board").InnerText);

            // Converted and rounded per room before adding, e.g. a Final_Rate of 80 at rate 1.25
            // adds 100.00 to TotalPrice.
            roomtype.TotalPrice += Math.Round((Convert.ToDecimal(room.SelectSingleNode("Rates/@Final_Rate").Value) * ConversionRate), 2);
            roomtype.OriginalAmount += Math.Round((Convert.ToDecimal(room.SelectSingleNode("Rates/@Original_Rate").Value) * ConversionRate), 2);
        }

        #endregion

        #region Cancel Details
        /// <summary>
        /// Requests the cancellation policy for each '|'-separated token, saving each URL and
        /// response with a 1-based room number, and merges the parsed penalties into listPanelity.
        /// The final call parses the last response once more; the duplicate check in
        /// ParseCancellationPolicy keeps it from adding entries twice. Any failure is logged and
        /// returns null.
        /// </summary>
        private List<CancelPenaltyType> GetCancellationPolicy(string cancelTokens,ref RoomsType roomtype,ref List<CancelPenaltyType> listPanelity, ref string supplierdeadline )
        { 
            string canRS = string.Empty;
            try
            {


                int dirnum = 1;
                for (int i = 0; i < cancelTokens.Split('|').Length; i++)
                {
                    string url = HotelActionURL + "get_canx_policy.asp?token=" + cancelTokens.Split('|')[i];
                    Audit.SaveXml("YouTravel/Search/CancelRQ_Room" + dirnum + "_" + cancelTokens.Split('|')[i] + "_" + traceid, url);
                    if (GetSupplierRS(url, out canRS))
                    {
                        Audit.SaveXml("YouTravel/Search/CancelRS_Room" + dirnum + "_" + cancelTokens.Split('|')[i] + "_" + traceid, canRS);
                        ParseCancellationPolicy(canRS,ref roomtype,ref listPanelity,ref supplierdeadline);
                    }
                    dirnum++;
                }
                return ParseCancellationPolicy(canRS, ref roomtype, ref listPanelity, ref supplierdeadline);

            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
            }
            return null;
        }
        
        /// <summary>
        /// Adds one penalty per Policy node with non-zero Fees and returns the same list it was
        /// given. The fee becomes the penalty amount, and getCancelPolicyDeadLine sets the dates
        /// from the policy's FromDate and the stay end.
        /// </summary>
        private List<CancelPenaltyType> ParseCancellationPolicy(string pResponse,ref RoomsType roomtype, ref List<CancelPenaltyType> listPanelity, ref string supplierdeadline)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(pResponse);
            CancelPenaltiesType cancelPenalities = new CancelPenaltiesType();

            XmlNode root = doc.SelectSingleNode("HtSearchRq");
            XmlNode cnxList = doc.SelectSingleNode("HtSearchRq/Policies");

            // Success must read exactly True; anything else returns the list untouched.
            if (root.SelectSingleNode("Success").InnerText == "True")
            {
                XmlNodeList cancelPolicies = cnxList.SelectNodes("Policy");
                if (cancelPolicies != null && cancelPolicies.Count > 0)
                {
                    foreach (XmlNode cnxPolicy in cancelPolicies)
                    {
                        if (cnxPolicy["Fees"].InnerText != "0")
                        {
                            CancelPenaltyType panelty = new CancelPenaltyType();

                            panelty.AmountPercent = new AmountPercentType();
                            panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.FirstNightRoomAndTax;
                            panelty.AmountPercent.Amount = Convert.ToDecimal(cnxPolicy.SelectSingleNode("Fees").InnerText);

                            CancelPolicy.getCancelPolicyDeadLine(ref panelty,_searchRequest.Agent, Convert.ToDateTime(cnxPolicy.SelectSingleNode("FromDate").InnerText), _searchRequest.Request.StayDateRange.End, traceid, "YouTravel");

                            // A penalty is skipped when one with the same start, end, amount and
                            // night count is already present, so overlapping responses do not
                            // duplicate entries.
                            if (listPanelity == null || listPanelity.Count == 0 || (listPanelity != null && listPanelity.Count > 0 && !listPanelity.Exists(p => (p.Start == panelty.Start && p.End == panelty.End && p.AmountPercent.Amount == panelty.AmountPercent.Amount && p.AmountPercent.NmbrOfNights == panelty.AmountPercent.NmbrOfNights))))
                                listPanelity.Add(panelty);

                            // Keeps the start of the first penalty parsed as the supplier
                            // deadline.
                            if (string.IsNullOrEmpty(supplierdeadline))
                                supplierdeadline = panelty.Start.ToString(); 
                        }
                    }
                }
            }

            return listPanelity;
        }
        #endregion

        #region checkRates
        /// <summary>
        /// Loads credentials and returns the serialized result of CheckRatesRS, or an empty string
        /// when credentials are missing. If loading credentials throws, CheckRatesRS still runs and
        /// its result is returned.
        /// </summary>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            string CheckRates = string.Empty;
            traceid = CheckRatesRequest.TraceId;
            try
            {
                if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
                {
                    CheckRates = CheckRatesRS(CheckRatesRequest);

                }
                else
                    Audit.Add(traceid, EventType.CheckRate.ToString(), "Credentials Not Found", "", "YouTravel", false);
            }
            catch (Exception ex)
            {
                CheckRates = CheckRatesRS(CheckRatesRequest);
                Audit.Add(traceid, EventType.CheckRate.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
            }

            return CheckRates;
        }

        /// <summary>
        /// Fetches the cancellation policy for each room token in the chosen RoomTypeCode, turns
        /// every policy into a penalty, and returns a serialized CheckRatesRS whose Status is
        /// Success only when at least one penalty was found. It then writes the first policy's
        /// FromDate into the room response saved by Price.
        /// </summary>
        private string CheckRatesRS(CheckRatesRQ CheckRatesRequest)
        {
            string checkRates = string.Empty;

            try
            {
                if (CheckRatesRequest.GeneralInfo.RequestedCurrency != "GBP")
                    ConversionRate = CheckRatesRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;

                string supplierdeadline = string.Empty;
                CheckRatesRS baseRes = new CheckRatesRS();
                baseRes.TraceId = traceid;
                baseRes.Status = "Fail";

                CancelPenaltiesType cnxPanelty = new CancelPenaltiesType();
                List<CancelPenaltyType> listPanelity= new List<CancelPenaltyType>();

                // The rooms' cancel tokens: the '|' parts between the room prices and the source id.
                string[] code = CheckRatesRequest.Accommodation.RoomTypeCode.Split('|');
                // Example: "S|11^22|80^60|t1|t2|src|info" has 7 parts, and Skip(3).Take(2) yields
                // t1 and t2.
                string[] token = code.Skip(3).Take(code.Length - 5).ToArray();
                for (int i = 0; i < token.Length; i++)
                {
                    // Empty parts belong to rooms that shared a token with an earlier room and
                    // need no second call.
                    if (token[i] != "")
                    {
                        string canxURL = HotelActionURL + "get_canx_policy.asp?token=" + token[i];
                        Audit.SaveXml("YouTravel/Search/CheckRates_RQ__" + token[i] + "_" + traceid, canxURL);

                        string canRS = string.Empty;

                        if (GetSupplierRS(canxURL, out canRS))
                        {
                            XmlDocument xmldoc = new XmlDocument();
                            xmldoc.LoadXml(canRS);

                            XmlNode root = xmldoc.SelectSingleNode("HtSearchRq/Policies");
                            if (xmldoc.SelectSingleNode("HtSearchRq/Success").InnerText == "True" && root != null)
                            {
                                XmlNodeList cancelPolicies = root.SelectNodes("Policy");
                                if (cancelPolicies != null && cancelPolicies.Count > 0)
                                {
                                    int policynum= 0;
                                    foreach (XmlNode cnxPolicy in cancelPolicies)
                                    {
                                        CancelPenaltyType panelty = new CancelPenaltyType();

                                        panelty.AmountPercent = new AmountPercentType();
                                        panelty.AmountPercent.BasisType = AmountPercentTypeBasisType.FirstNightRoomAndTax;
                                        panelty.AmountPercent.Amount = Convert.ToDecimal(cnxPolicy["Fees"].InnerText);

                                       // Each policy runs until the day before the next policy's
                                       // FromDate, and the last one up to check-in; e.g. FromDate
                                       // values of the 10th and 15th give periods ending the 14th
                                       // and at the stay start.
                                       DateTime endDate = CheckRatesRequest.StayDateRange.Start;
                                        if (cancelPolicies.Count > 0 && policynum != cancelPolicies.Count - 1 )
			                                 endDate = Convert.ToDateTime(cancelPolicies[policynum+1]["FromDate"].InnerText).AddDays(-1);
 
                                        CancelPolicy.getCancelPolicyDeadLine(ref panelty, CheckRatesRequest.Agent, Convert.ToDateTime(cnxPolicy["FromDate"].InnerText), endDate, traceid, "YouTravel");

                                        // Duplicate check across all rooms as in
                                        // ParseCancellationPolicy; unlike that method, zero-fee
                                        // policies are kept here.
                                        if (listPanelity == null || listPanelity.Count == 0 || (listPanelity != null && listPanelity.Count > 0 && !listPanelity.Exists(p => (p.Start == panelty.Start && p.End == panelty.End && p.AmountPercent.Amount == panelty.AmountPercent.Amount && p.AmountPercent.NmbrOfNights == panelty.AmountPercent.NmbrOfNights))))
                                            listPanelity.Add(panelty);

                                        // Keeps the raw FromDate text of the first policy seen; it
                                        // replaces the placeholder in the saved room codes below.
                                        if (string.IsNullOrEmpty(supplierdeadline))
                                            supplierdeadline = cnxPolicy.SelectSingleNode("FromDate").InnerText;

                                        policynum++;
                                      }
                                }
                            }
                        }
                    }
                }

                if (listPanelity != null && listPanelity.Count > 0)
                {

                    cnxPanelty.CancelPenalties = listPanelity.ToArray();
                    
                    baseRes.CancelPolicies = cnxPanelty;

                    if (!string.IsNullOrEmpty(supplierdeadline))
                    {
                        try
                        {
                            // Reads back the room response Price saved, decodes the last '|' part
                            // of every RoomTypeCode, swaps the supplierdeadline placeholder for
                            // the deadline, re-encodes it and saves the file again. A missing file
                            // or other error is only logged and leaves the Success status
                            // unchanged.
                            var xmlFile = Audit.FetchHotelXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.YouTravel);
                            var hotelRoomResponse = Common.Deserialize<HotelRoomRS>(xmlFile);
                            hotelRoomResponse.RoomTypes = hotelRoomResponse.RoomTypes.Select(c => { c.RoomTypeCode = c.RoomTypeCode.Replace(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1], EncryptDecryptData.Encode(EncryptDecryptData.Decode(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1]).Replace("supplierdeadline", supplierdeadline)));  return c; }).ToArray();
                            Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.YouTravel, Common.Serialize<HotelRoomRS>(hotelRoomResponse)); 
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.CheckRate.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
                        }
                    }

                    // Success depends only on having at least one penalty.
                    baseRes.Status = "Success";
                }

                checkRates = Common.Serialize<CheckRatesRS>(baseRes);
            }
            catch (Exception ex)
            {
                // On failure the raw exception message is returned instead of XML.
                checkRates = ex.Message;
                Audit.Add(traceid, EventType.CheckRate.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
            }

            return checkRates;
            
        }
        #endregion

        #region Booking
        /// <summary>
        /// Builds the booking URL from the chosen RoomTypeCode and guest details, sends it only
        /// when the IsBookingLive setting is "1", and maps the reply. The booking record stores the
        /// URL with the password masked. When booking is not live the response stays empty, so
        /// GetBookingRS returns a Fail result.
        /// </summary>
        public string Book(HotelBookRQ BookRequest)
        {
            string bookResult = string.Empty;
           
            bool status = false;

            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string bookingURL = string.Empty, bookingRS = string.Empty;
                traceid = BookRequest.TraceId;

                try
                {
                    bookingURL = (System.Configuration.ConfigurationManager.AppSettings["YouTravelBookUrl"] ?? "http://book.youtravel.com/webservices/") + "bookings.asp?" + GetBookingRQ(BookRequest);
                    if (Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["IsBookingLive"]) == "1")
                        GetSupplierRS(bookingURL, out bookingRS);
                    // Masked after sending and before storing, so the catch below also logs the
                    // masked form once this line has run.
                    bookingURL = HidePassword(bookingURL);
                    bookResult = GetBookingRS(bookingRS, BookRequest, ref status);
                    Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "YouTravel", BookRequest.Agent.UserName, status.ToString(), bookingURL, bookingRS, Common.Serialize(BookRequest), bookResult, "YouTravel");

                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.Booking.ToString(), "exception while parsing booking response: Exception- " + ex.Message, ex.ToString() + " | Request:-" + bookingURL, "YouTravel", false);
                }
            }
            else
                Audit.Add(traceid, EventType.Booking.ToString(), "Credentials Not Found", "", "YouTravel", false);

            return bookResult;
        }

        /// <summary>
        /// Builds the booking query from the RoomTypeCode made by GetRoomTypes: part 0 is the
        /// session, part 1 the '^'-joined room ids and part 2 the '^'-joined rates, each picked by
        /// room index. Values taken from the request are escaped with QueryValue.
        /// </summary>
        public string GetBookingRQ(HotelBookRQ BookRequest)
        {
            StringBuilder request = new StringBuilder();

            request.Append("Session_ID=" + QueryValue(BookRequest.Accommodation.RoomTypeCode.Split('|')[0]) + "&");
            request.Append("Checkin_Date=" + BookRequest.StayDateRange.Start.ToString("dd/MM/yyyy").Replace("-", "/") + "&");
            request.Append("Username=" + _userName + "&");
            request.Append("Password=" + _password + "&");
            request.Append("Nights=" + ((BookRequest.StayDateRange.End - BookRequest.StayDateRange.Start).TotalDays).ToString() + "&");
            request.Append("LangID=EN&");
            request.Append("HID=" + QueryValue(BookRequest.Accommodation.HotelId) + "&");
            request.Append("Rooms=" + BookRequest.Rooms.Count() + "&");

            int rIndex = 0;
            for (int j = 0; j <= BookRequest.Rooms.Length - 1; j++)
            {
                rIndex++;
                int childIndex = 0;

                // The first room's id goes in RID and later ones in RID_2, RID_3 and so on; e.g.
                // part 1 "11^22" gives RID=11 and RID_2=22.
                request.Append((rIndex == 1 ? ("RID=" + QueryValue(BookRequest.Accommodation.RoomTypeCode.Split('|')[1].Split('^')[j]) + "&") : ("RID_" + rIndex + "=" + QueryValue(BookRequest.Accommodation.RoomTypeCode.Split('|')[1].Split('^')[j]) + "&")));
                request.Append("Room" + rIndex + "_Rate=" + QueryValue(BookRequest.Accommodation.RoomTypeCode.Split('|')[2].Split('^')[j]) + "&");
                request.Append("ADLTS_" + rIndex + "=" + BookRequest.Rooms[j].TotalAdult + "&");
                request.Append("CHILD_" + rIndex + "=" + BookRequest.Rooms[j].TotalChild + "&");

                if (BookRequest.Rooms[j].Childs != null && BookRequest.Rooms[j].Childs.Length != 0)
                {
                    for (int k = 0; k <= BookRequest.Rooms[j].Childs.Length - 1; k++)
                    {
                        childIndex++;
                        request.Append("ChildAgeR" + rIndex + "C" + childIndex + "=" + BookRequest.Rooms[j].Childs[k].Age + "&");
                    }
                }
            }

            // The lead customer is the first adult of the first room; a request with no room or no
            // adult there throws, which Book logs.
            request.Append("Customer_title=" + QueryValue(BookRequest.Rooms[0].Adults[0].Title) + "&Customer_firstname=" + QueryValue(BookRequest.Rooms[0].Adults[0].FirstName) + "&Customer_Lastname=" + QueryValue(BookRequest.Rooms[0].Adults[0].LastName) + "&");
            request.Append("Email=" + QueryValue(BookRequest.EmailId));

            return request.ToString();
        }

        /// <summary>
        /// Turns the booking reply into a serialized HotelBookRS, setting status true only when
        /// Success reads true in any case and Booking_ref is present. An empty reply leaves the
        /// document without a root and yields Status Fail; a missing Booking_ref puts the exception
        /// message in Status.
        /// </summary>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            string bookingRes = string.Empty;
            try
            {
                XmlDocument doc = new XmlDocument();
                if (!string.IsNullOrEmpty(BookingRS))
                    doc.LoadXml(BookingRS);

                HotelBookRS baseRes = new HotelBookRS();
                XmlNode root = doc.SelectSingleNode("HtSearchRq");

                baseRes.FileBookingId = BookingRQ.FileBookingId;
                baseRes.Status = "Fail";

                decimal currencyRate = 1;

                if (BookingRQ.GeneralInfo.RequestedCurrency != "GBP")
                    currencyRate = BookingRQ.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;

                if (root != null && string.Equals(root.SelectSingleNode("Success").InnerText, "true", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        baseRes.SupplierRef = root.SelectSingleNode("Booking_ref").InnerText;
                        // Voucher address is optional and stored as the payable-by locator when
                        // present.
                        if (root.SelectSingleNode("Voucher_Url") != null)
                        {
                            baseRes.Payable_By = new Payable_By();
                            baseRes.Payable_By.Locator = root.SelectSingleNode("Voucher_Url").InnerText;
                        }
                        status = true;
                        baseRes.Status = "Success";
                    }
                    catch (Exception ex)
                    {
                        baseRes.Status = ex.Message;
                        Audit.Add(traceid, EventType.Booking.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
                    }
                }
                bookingRes = Common.Serialize(baseRes);
            }
            catch (Exception ex)
            {
                bookingRes = ex.Message;
                Audit.Add(traceid, EventType.Booking.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
            }

            return bookingRes;

        }
        #endregion

        #region Cancellation
        /// <summary>
        /// Sends the supplier booking reference to the cancel endpoint and returns a serialized
        /// HotelCancelRQRS with CancelStatus Confirmed or Fail. Returns an empty string when
        /// credentials are missing, the supplier call fails or parsing throws; an exception outside
        /// those steps returns its message.
        /// </summary>
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string cancelRS = string.Empty;
            string cancelResult = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    StringBuilder cancelURL = new StringBuilder();
                    cancelURL.Append("Booking_ref=" + QueryValue(CancelRequest.SupplierRef) + "&Username=" + _userName + "&Password=" + _password);

                    Audit.SaveXml("YouTravel/Cancel/RQ_" + traceid, HidePassword(cancelURL.ToString()));

                    if (GetSupplierRS((System.Configuration.ConfigurationManager.AppSettings["YouTravelBookUrl"] ?? "http://book.youtravel.com/webservices/") + "cancel.asp?" + cancelURL.ToString(), out cancelRS))
                    {
                        try
                        {
                            Audit.SaveXml("YouTravel/Cancel/RS_" + traceid, cancelRS);

                            XmlDocument doc = new XmlDocument();
                            doc.LoadXml(cancelRS);

                            HotelCancelRQRS appliRes = new HotelCancelRQRS();
                            XmlNode root = doc.SelectSingleNode("HtSearchRq");

                            appliRes.CancelId = CancelRequest.FileBookingId;

                            // Convert.ToBoolean accepts True or False in any case; other text
                            // throws into the catch below and leaves the result empty.
                            if (root != null && Convert.ToBoolean(root.SelectSingleNode("Success").InnerText))
                            {
                                appliRes.CancelStatus = "Confirmed";
                                // FileBookingId carries the supplier's Booking_ref from the reply,
                                // while CancelId keeps the engine's file booking id.
                                appliRes.FileBookingId = root.SelectSingleNode("Booking_ref").InnerText;
                            }
                            else
                                appliRes.CancelStatus = "Fail";
                            cancelResult = Common.Serialize<HotelCancelRQRS>(appliRes);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
                        }
                    }
                }
                else
                    Audit.Add(traceid, EventType.Cancel.ToString(), "Credentials Not Found", "", "YouTravel", false);
            }
            catch (Exception ex)
            {
                cancelResult = ex.Message;
            }

            return cancelResult;
        }
        #endregion

        /// <summary>
        /// Looks up credentials with the "UTR" code and fills _userName and _password through ref;
        /// the session id output is discarded. Each entry point calls this before building a
        /// request.
        /// </summary>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            string sessionId = string.Empty;

            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password,ref sessionId, traceid, "UTR", true);
        }

        private void BookingDetails(string Code)
        {
            string bookRS = string.Empty;
            GetSupplierRS(HotelActionURL + "confirmations/get_agent_bookings.aspx?LangID=EN&Username=" + _userName + "&Password=" + _password + "&Booking_ref=" + QueryValue(Code) + "", out bookRS);
        }

        /// <summary>
        /// Percent-encodes a value for a query string, e.g. "A&amp;B" becomes "A%26B"; null becomes
        /// an empty string through Convert.ToString.
        /// </summary>
        private static string QueryValue(object value)
        {
            return Uri.EscapeDataString(Convert.ToString(value) ?? string.Empty);
        }

        /// <summary>
        /// Sends a GET to the full URL and returns the body through pSearchRS, unpacking gzip by
        /// hand when the Content-Encoding header says so. Returns false when the body contains
        /// &lt;Success&gt;False&lt;/Success&gt; or when anything throws; in the latter case
        /// pSearchRS holds a serialized error and the failure is logged under the search event
        /// type.
        /// </summary>
        private bool GetSupplierRS(string pRequest, out string pSearchRS)
        {
            pSearchRS = string.Empty;

            try
            {
                HttpWebRequest post = (HttpWebRequest)WebRequest.Create(new Uri(pRequest));
                post.ContentType = "text/XML";
                post.Method = "GET";
                post.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");

                using (HttpWebResponse httpRes = (HttpWebResponse)post.GetResponse())
                {
                    if (httpRes.Headers.Get("Content-Encoding") != null && httpRes.Headers.Get("Content-Encoding").ToLower() == "gzip")
                    {
                        StreamReader reader = new StreamReader(new System.IO.Compression.GZipStream(httpRes.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress));
                        pSearchRS = reader.ReadToEnd();
                    }
                    else
                    {
                        StreamReader reader = new StreamReader(httpRes.GetResponseStream());
                        pSearchRS = reader.ReadToEnd();
                    }

                    // Only this exact text counts as failure; a body reporting failure in another
                    // form still returns true.
                    if (pSearchRS.Contains("<Success>False</Success>"))
                        return false;
                }
            }
            catch (Exception ex)
            {
                pSearchRS = Audit.SerializeError(ex.Message, traceid);
                Audit.Add(traceid, EventType.SearchRequest.ToString(), ex.Message, ex.ToString(), "YouTravel", false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces the exact Password= text followed by the loaded password with asterisks; with
        /// no password loaded the input is returned unchanged.
        /// </summary>
        private string HidePassword(string request)
        {
            if (string.IsNullOrEmpty(request) || string.IsNullOrEmpty(_password))
                return request;

            return request.Replace("Password=" + _password, "Password=*****");
        }

        #region
        /// <summary>
        /// Maps supplier board codes to display names, e.g. "HB" gives "Half Board"; codes match
        /// case-sensitively, and anything unlisted, null included, becomes Room Only.
        /// </summary>
        public string getMealType(string MealType)
        {
            string mealtype="";
            switch (MealType)
            {
                case "RO":
                    mealtype = "Room Only";
                    break;
                case "SC":
                    mealtype = "Self Catering";
                    break;
                case "BB":
                    mealtype = "Bed And Breakfast";
                    break;
                case "HB":
                    mealtype = "Half Board";
                    break;
                case "FB":
                    mealtype = "Full Board";
                    break;
                case "AI":
                    mealtype = "All Inclusive";
                    break;
                case "FB-LE":
                    mealtype = "Full Board With Light Excursions";
                    break;
                case "FB-FE":
                    mealtype = "Full Board With Full Excursions";
                    break;
                default : 
                    mealtype = "Room Only";
                    break;
            }
            return mealtype;
        }
        /// <summary>
        /// Encodes total, currency and the literal placeholder supplierdeadline joined by '|';
        /// CheckRatesRS later decodes this part and replaces the placeholder with the real
        /// deadline.
        /// </summary>
        private string GetInfo(string total, string currency)
        {
            return EncryptDecryptData.Encode(total + "|" + currency + "|" + "supplierdeadline");
        }
        #endregion
    }
}
