/*
 * Connects the booking engine's IHotel operations (hotel search, room pricing, booking and
 * cancellation) to a SOAP hotel service. Each operation builds its XML envelope as a string, posts
 * it through GetSupplierRS and deserializes the reply into engine types such as HotelSearchRS,
 * HotelRoomRS, HotelBookRS and HotelCancelRQRS. Search and Price first load credentials, then
 * store the incoming request in _searchRequest and traceid, which the builders and parsers read,
 * so those fields must be set before any builder runs. Search responses are saved through Audit
 * under the trace id, and a later search that carries a meal type re-parses that saved text
 * instead of calling the service again. Room codes produced by GetRoomRS carry the service's
 * request id and accommodation serial, which GetBookingRQ splits back out when booking. Prices are
 * treated as GBP and multiplied by a conversion factor taken from the request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Configuration;
using Core;
using System.Xml;
using System.Threading.Tasks;
using System.Data;
using HotelBookingEngine;

namespace HotelSources
{
    /// <summary>
    /// Keeps per-call state in instance fields (credentials, current request, trace id, conversion
    /// rate, endpoint), so one instance follows one request flow at a time; the multi-city search
    /// runs its per-city work in parallel on this same instance and shares these fields.
    /// </summary>
    public class Lantenix : IHotel
    {
        #region Variables

        /// <summary>
        /// Filled by getCredentials through a ref argument and written as plain text into every
        /// request envelope; empty until a public operation has loaded credentials.
        /// </summary>
        public string _userName = string.Empty;
        public string _password = string.Empty;
        /// <summary>
        /// Holds three '^'-separated parts that every builder writes out as SecStr, AccountName and
        /// AgentID, in that order. For "a^b^c" the envelope gets SecStr a, AccountName b and
        /// AgentID c; a value with fewer than three parts makes the index throw inside the builder.
        /// </summary>
        public string _Branch = string.Empty;
        /// <summary>
        /// Keys every Audit entry and the names of the saved XML files. Search_Filter rebuilds the
        /// saved search response name from this value, so it must hold the same id that the earlier
        /// search used.
        /// </summary>
        private string traceid = string.Empty;
        /// <summary>
        /// Assigned by Search and Price and then read by GetSearchRQ, GetPriceRQ, GetSearchRS and
        /// GetRoomRS, so those helpers only work after one of the two public methods has stored a
        /// request here.
        /// </summary>
        private HotelSearchRQ _searchRequest;
        /// <summary>
        /// Starts at 1 and is overwritten by GetSearchRS and GetRoomRS when the requested currency
        /// is not GBP; when it is GBP, the value already on the instance is kept as it is.
        /// </summary>
        private decimal ConversionRate = 1;
        /// <summary>
        /// GetSupplierRS assigns this field on every call before it creates the web request, so the
        /// initial value is never the address a request is posted to.
        /// </summary>
        public string HotelActionURL = "http://xml.hotelresb2b.com/xml/listen_xml.jsp?";

        #endregion

        #region Constructor

        /// <summary>
        /// Loads no credentials here; each public operation calls getCredentials itself before it
        /// builds any envelope.
        /// </summary>
        public Lantenix()
        {
        }

        #endregion

        #region IHotel members

        /// <summary>
        /// Tp Retrive HotelList
        /// </summary>
        /// <returns></returns>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            // Any exception that escapes the inner handlers is logged as a search event and
            // swallowed, so the caller sees only the stays and filter values already added to
            // response.
            try
            {
                // When no credentials are found for the agent mapping, only a "Credentials Not
                // Found" event is logged and response is left untouched.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    _searchRequest = pSearchRequest;
                    // The trace id is set before the meal type check so that the Search_Filter
                    // branch can find the response saved by the earlier search under the same id.
                    traceid = _searchRequest.TraceId;
                    // Both counters go by ref into GetSearchRS, which adds one to ParseCount for
                    // each stay it appends; their final values are passed to Audit.Add.
                    int SupplierCount = 0;
                    int ParseCount = 0;
                    // An empty meal type means a fresh call to the service. A non-empty one
                    // re-filters the response already saved for this trace id through
                    // Search_Filter, without contacting the service.
                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType))
                    {
                        string searchRQ = string.Empty;
                        string searchRS = string.Empty;


                        try
                        {
                            //For Multiple City
                            if (pSearchRequest.Request.HotelCity.LantenixCode.Contains(","))
                            {
                                // Accumulate every city's request and response text so the whole
                                // multi-city search can be saved and logged as one combined entry.
                                string ResponseXml = string.Empty;
                                string RequestXml = string.Empty;
                                // Parallel results are collected in a separate response object and
                                // only appended to the caller's response after all cities have
                                // finished; it starts from the caller's Filter value so the rating
                                // and meal filters build on it.
                                HotelSearchRS response_multi = new HotelSearchRS();
                                response_multi.HotelStays = new List<HotelStay>();
                                response_multi.Filter = response.Filter;
                                // Each comma-separated city code gets its own request, sent in
                                // parallel. For a code list "11,12" two envelopes are built, with
                                // CityID 11 and CityID 12.
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.LantenixCode.Split(','), (string CityCode) =>
                                {
                                    // Passing the single code makes GetSearchRQ write that code as
                                    // CityID instead of the whole comma list.
                                    string cityRQ = GetSearchRQ(CityCode);
                                    string cityRS = string.Empty;

                                    if (GetSupplierRS(cityRQ, "CheckAvailability_ViaPropertiesIds_WithFullResponseControl", ref cityRS))
                                    {
                                        // The lock serializes the string appends, the parsing into
                                        // the shared HotelStays list and the counter updates,
                                        // because several city threads finish at the same time.
                                        lock (response_multi)
                                        {
                                            // Removes an XML declaration if one is present, so the
                                            // concatenated requests can sit inside one root
                                            // element in the combined audit entry.
                                            RequestXml += cityRQ.Replace("<?xml version='1.0' encoding='utf-8'?>", "");
                                            ResponseXml += cityRS;
                                            GetSearchRS(cityRS, ref response_multi, ref SupplierCount, ref ParseCount);
                                        }
                                    }
                                    else
                                    { 
                                        //Audit 
                                        Audit.SaveXml("Lantenix/Search/RQ_" + CityCode + traceid, cityRQ, "");
                                        // A failed city is only logged under names prefixed with
                                        // its code; the remaining cities continue and their
                                        // results are still merged.
                                        Audit.SaveXml("Lantenix/Search/RS_" + CityCode + traceid, cityRS, "");
                                        Audit.Add(traceid, EventType.HotelSearch.ToString(), "supplier interation failed", string.Empty, HotelSource.Lantenix.ToString(), false, cityRQ, cityRS, 0, 0);
                                    }
                                });

                                // The combined audit and the merge into response happen only when
                                // at least one stay was parsed; if no city produced a stay,
                                // nothing is logged as a success.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {

                                    Audit.SaveXml("Lantenix/Search/RQ_" + traceid, "<HotelRequests>" + RequestXml + "</HotelRequests>", "");
                                    // The saved response wraps all city replies in one
                                    // HotelResults root. Search_Filter later reads this exact
                                    // text, and GetSearchRS then leaves it as it is because the
                                    // meal type is set.
                                    Audit.SaveXml("Lantenix/Search/RS_" + traceid, "<HotelResults>" + ResponseXml + "</HotelResults>", "");

                                    //Concat the hotelstaydetails
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();
                                    Audit.Add(traceid, EventType.HotelSearch.ToString(), "successfull supplier interation", string.Empty, HotelSource.Lantenix.ToString(), true, "<HotelRequests>" + RequestXml + "</HotelRequests>", "<HotelResults>" + ResponseXml + "</HotelResults>", SupplierCount, ParseCount);
                                }
                            }
                            else
                            {
                                // In the single-city case the request is built only when no
                                // specific hotel is referenced; otherwise searchRQ stays empty.
                                if (_searchRequest.Request.HotelRef == null)
                                    searchRQ = GetSearchRQ();
                                //Audit 
                                Audit.SaveXml("Lantenix/Search/RQ_" + traceid, searchRQ, "");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while building the request is logged here, and control
                            // still continues to the single-city check below.
                            Audit.Add(traceid, EventType.HotelSearch.ToString(), "error while generating search request:-" + ex.Message, ex.ToString(), HotelSource.Lantenix.ToString(), false, "", "", 0, 0);
                        }

                        //For Single City
                        if (!pSearchRequest.Request.HotelCity.LantenixCode.Contains(",") && GetSupplierRS(searchRQ, "CheckAvailability_ViaPropertiesIds_WithFullResponseControl", ref searchRS))
                        {
                            try
                            {
                                //Audit 
                                Audit.SaveXml("Lantenix/Certification/Scenario2/CheckAvailability_ViaPropertiesIds_WithFullResponseControlRQ.xml", searchRQ.ToString(), "");
                                // These fixed-name copies are overwritten on every call, in
                                // addition to the trace-keyed copy saved next.
                                Audit.SaveXml("Lantenix/Certification/Scenario2/CheckAvailability_ViaPropertiesIds_WithFullResponseControlRS.xml", searchRS.ToString(), "");
                                // Saved with a HotelResults root so Search_Filter can feed it
                                // straight back to GetSearchRS on a later meal-type search.
                                Audit.SaveXml("Lantenix/Search/RS_" + traceid, "<HotelResults>" + searchRS + "</HotelResults>", "");

                                // GetSearchRS adds the HotelResults root to this raw reply itself,
                                // because the meal type is empty on this path.
                                GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                                Audit.Add(traceid, EventType.HotelSearch.ToString(), "successfull supplier interation", string.Empty, HotelSource.Lantenix.ToString(), true, searchRQ, searchRS, SupplierCount, ParseCount);

                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, EventType.HotelSearch.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString(), HotelSource.Lantenix.ToString(), false, searchRQ, "", 0, 0);
                            }
                        }
                        else
                        {
                            // This else branch is also reached on the multi-city path; the check
                            // keeps the single-city failure entry from being logged then.
                            if (!pSearchRequest.Request.HotelCity.LantenixCode.Contains(","))
                            {
                                //Audit 
                                Audit.SaveXml("Lantenix/Search/RS_" + traceid, searchRS, "");
                                Audit.Add(traceid, EventType.HotelSearch.ToString(), "supplier interation failed", string.Empty, HotelSource.Lantenix.ToString(), false, searchRQ, searchRS, 0, 0);
                            }

                        }
                    }
                    else
                    {
                        // Re-parses the saved response with the requested meal types applied,
                        // instead of calling the service again.
                        Search_Filter(ref response);
                    }

                }
                else
                    Audit.Add(traceid, EventType.HotelSearch.ToString(), "Credentials Not Found", string.Empty, HotelSource.Lantenix.ToString(), false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.HotelSearch.ToString(), ex.Message, ex.ToString(), HotelSource.Lantenix.ToString(), false, "", "", 0, 0);
            }



        }

        /// <summary>
        /// Tp Retrive the Filteration Values
        /// </summary>
        /// <returns></returns>
        public void Search_Filter(ref HotelSearchRS response)
        {
            // Two nested handlers: the inner one logs the serialized search request along with the
            // error, and the outer one catches anything else.
            try
            {
                string searchRS = string.Empty;

                try
                {
                    int SupplierCount = 0;
                    int ParseCount = 0;

                    // Loads the text saved by the earlier Search under this trace id. Because the
                    // meal type is now set, GetSearchRS does not wrap it again and keeps only the
                    // matching board codes.
                    searchRS = Audit.FetchHotelXml("Lantenix/Search/RS_" + traceid, "");
                    GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                }
                catch (Exception ex)
                {
                    // Serializing _searchRequest here records which meal types were asked for when
                    // the re-filter failed.
                    Audit.Add(traceid, EventType.HotelSearch.ToString(), "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), HotelSource.Lantenix.ToString(), false, Common.Serialize<HotelSearchRQ>(_searchRequest), "", 0, 0);
                }

            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.HotelSearch.ToString(), ex.Message, ex.ToString(), HotelSource.Lantenix.ToString(), false, "", "", 0, 0);
            }
        }

        /// <summary>
        /// To Retrive Rate & Availability for Selected Hotel
        /// </summary>
        /// <returns></returns>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            // Stays empty, and is returned empty, on missing credentials, a failed call to the
            // service or a parse error; only a successful GetRoomRS fills it.
            string roomRS = string.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {


                string room_pricingRQ = string.Empty;
                string room_pricingRS = string.Empty;

                // Stores the request and trace id first, because GetPriceRQ and GetRoomRS both
                // read _searchRequest and traceid.
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;
                try
                {
                    //Room
                    room_pricingRQ = GetPriceRQ(HotelId);
                    //Audit 
                    Audit.SaveXml("Lantenix/Rooms/RQ_" + traceid, room_pricingRQ, "");
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.Room.ToString(), "error while generating search request: Exception- " + ex.Message, ex.ToString(), HotelSource.Lantenix.ToString(), false, "", "", 0, 0);
                }
                // GetSupplierRS fills room_pricingRS with the reply, or with a serialized error
                // when it returns false; the failure branch below logs whichever text it holds.
                if (room_pricingRS != string.Empty || GetSupplierRS(room_pricingRQ, "CheckAvailabilityWithCancellation_NoCache_LiveCalculation", ref room_pricingRS))
                {
                    try
                    {
                        //Audit 
                        Audit.SaveXml("Lantenix/Certification/Scenario2/CheckAvailabilityWithCancellation_NoCache_LiveCalculationRQ.xml", room_pricingRQ.ToString(), "");
                        // The fixed-name copies are replaced on every pricing call; the
                        // trace-keyed copy on the next line is kept per search.
                        Audit.SaveXml("Lantenix/Certification/Scenario2/CheckAvailabilityWithCancellation_NoCache_LiveCalculationRS.xml", room_pricingRS.ToString(), "");

                        Audit.SaveXml("Lantenix/Rooms/RS_" + traceid, room_pricingRS, "");
                        // HotelId is passed through so GetRoomRS can read the extra '|' parts of
                        // the code.
                        roomRS = GetRoomRS(room_pricingRS, HotelId);
                        // The parsed room list is saved as well, so the engine-side result for
                        // this trace id can be compared with the raw reply.
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.Lantenix, roomRS, "");
                        Audit.Add(traceid, EventType.Room.ToString(), "successfull supplier interation", string.Empty, HotelSource.Lantenix.ToString(), true, room_pricingRQ, room_pricingRS, 0, 0);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.Room.ToString(), "exception while parsing response: Exception- " + ex.Message, ex.ToString(), HotelSource.Lantenix.ToString(), false, room_pricingRQ, "", 0, 0);
                    }
                }
                else
                    Audit.Add(traceid, EventType.Room.ToString(), "exception while supplier interation", string.Empty, HotelSource.Lantenix.ToString(), false, room_pricingRQ, room_pricingRS, 0, 0);
            }
            else
            {
                Audit.Add(traceid, EventType.Room.ToString(), "Credentials Not Found", string.Empty, HotelSource.Lantenix.ToString(), false, "", "", 0, 0);
            }



            // Returns the serialized HotelRoomRS, or an empty string when any step failed.
            return roomRS;
        }

        /// <summary>
        /// Constructs the Price RQ
        /// </summary>
        /// <returns></returns>
        private string GetPriceRQ(string HotelId)
        {
            // Reads dates, rooms and guest counts from the request stored by Price, so Price must
            // run before this builder.
            Request Hotel = _searchRequest.Request;

            StringBuilder Request = new StringBuilder();
            Request.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            Request.Append("<soap:Body>");
            Request.Append("<CheckAvailabilityWithCancellation_NoCache_LiveCalculation xmlns=\"http://travelcontrol.softexsw.us/\">");
            Request.Append("<UserName>" + _userName + "</UserName>");
            Request.Append("<Password>" + _password + "</Password>");
            // Each '^'-separated part of _Branch goes into its own element; three parts are
            // required.
            Request.Append("<SecStr>" + _Branch.Split('^')[0] + "</SecStr>");
            Request.Append("<AccountName>" + _Branch.Split('^')[1] + "</AccountName>");
            Request.Append("<AgentID>" + _Branch.Split('^')[2] + "</AgentID>");
            // Dates are written day first; for example, the fifth of the month shows as 05 in the
            // first position.
            Request.Append("<FromDate>" + Hotel.StayDateRange.Start.ToString("dd/MM/yyyy") + "</FromDate>");
            Request.Append("<ToDate>" + Hotel.StayDateRange.End.ToString("dd/MM/yyyy") + "</ToDate>");
            // The hotel code built by GetSearchRS has the form "0|id", so index 1 picks the id:
            // "0|345" gives 345. A code without a '|' makes this index throw.
            Request.Append("<HotelID>" + HotelId.Split('|')[1] + "</HotelID>");
            Request.Append("<MealPlan>0</MealPlan>");
            // Meal plan and occupancy are sent as 0 here, and the room list comes back in full;
            // GetRoomRS then reads board, price and cancellation for each returned option.
            Request.Append("<OccupancyID>0</OccupancyID>");

            int roomCount = 1;

            foreach (RoomStayCandidatesType room in Hotel.Rooms)
            {
                // Adults and children are picked out of each room's guest counts by pax code "10"
                // and "8"; a missing entry is written as 0.
                GuestCountType guestAdult = room.GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault();
                GuestCountType guestChilds = room.GuestCounts.Where(c => c.PaxCode == "8").FirstOrDefault();
                Request.Append("<AdultPax>" + (guestAdult == null ? "0" : guestAdult.Count) + "</AdultPax>");
                Request.Append("<ChildPax>" + (guestChilds == null ? "0" : guestChilds.Count) + "</ChildPax>");
                // Unlike the search request, the ChildrenAges element is written for every room
                // here and is simply left empty when the room has no children.
                Request.Append("<ChildrenAges>");
                if (guestChilds != null)
                {
                    // Ages come as one comma-separated string, so "5,8" produces two int elements,
                    // 5 and 8.
                    foreach (string age in guestChilds.Age.Split(','))
                    {
                        Request.Append("<int>" + age + "</int>");
                    }
                }

                roomCount++;
                Request.Append("</ChildrenAges>");
            }
            // The extra-bed flags, nationality, currency, availability and link options are
            // constant for every pricing request.
            Request.Append("<ExtraBedAdult>false</ExtraBedAdult>");
            Request.Append("<ExtraBedChild>false</ExtraBedChild>");
            Request.Append("<Nationality_CountryID>12</Nationality_CountryID>");
            Request.Append("<CurrencyID>1</CurrencyID>");
            Request.Append("<Availability>ShowAvailableOnly</Availability>");
            Request.Append("<GetHotelImageLink>true</GetHotelImageLink>");
            Request.Append("<GetHotelMapLink>true</GetHotelMapLink>");
            Request.Append("<Source>0</Source>");
            Request.Append("</CheckAvailabilityWithCancellation_NoCache_LiveCalculation>");
            Request.Append("</soap:Body>");
            Request.Append("</soap:Envelope>");

            return Request.ToString();
        }

        /// <summary>
        /// Constructs the Search RQ
        /// </summary>
        /// <returns></returns>
        private string GetSearchRQ(string CityCode = "")
        {
            // Reads from the request stored by Search; a non-empty CityCode from the multi-city
            // loop replaces the city code below.
            Request Hotel = _searchRequest.Request;
            StringBuilder Request = new StringBuilder();
            Request.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"");
            Request.Append(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"");
            Request.Append(" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            Request.Append("<soap:Body>");
            Request.Append("<CheckAvailability_ViaPropertiesIds_WithFullResponseControl xmlns=\"http://travelcontrol.softexsw.us/\">");
            Request.Append("<UserName>" + _userName + "</UserName>");
            Request.Append("<Password>" + _password + "</Password>");
            Request.Append("<SecStr>" + _Branch.Split('^')[0] + "</SecStr>");
            Request.Append("<AccountName>" + _Branch.Split('^')[1] + "</AccountName>");
            Request.Append("<AgentID>" + _Branch.Split('^')[2] + "</AgentID>");
            Request.Append("<FromDate>" + Hotel.StayDateRange.Start.ToString("dd/MM/yyyy") + "</FromDate>");
            Request.Append("<ToDate>" + Hotel.StayDateRange.End.ToString("dd/MM/yyyy") + "</ToDate>");
            // Uses the single code from the parallel loop when one is given, otherwise the
            // request's whole city code value.
            Request.Append("<CityID>" + (string.IsNullOrEmpty(CityCode) ? Hotel.HotelCity.LantenixCode.ToString() : CityCode) + "</CityID>");
            int roomCount = 1;
            foreach (RoomStayCandidatesType room in Hotel.Rooms)
            {
                // The same pax codes as in the pricing request choose adults ("10") and children
                // ("8"), and missing counts are written as 0.
                GuestCountType guestAdult = room.GuestCounts.Where(a => a.PaxCode == "10").FirstOrDefault();
                GuestCountType guestChilds = room.GuestCounts.Where(c => c.PaxCode == "8").FirstOrDefault();
                Request.Append("<AdultPax>" + (guestAdult == null ? "0" : guestAdult.Count) + "</AdultPax>");
                Request.Append("<ChildPax>" + (guestChilds == null ? "0" : guestChilds.Count) + "</ChildPax>");
                // ChildrenAges is written only when the room has a child entry; its
                // comma-separated ages become one int element each.
                if (guestChilds != null)
                {
                    Request.Append("<ChildrenAges>");
                    foreach (string age in guestChilds.Age.Split(','))
                    {
                        Request.Append("<int>" + age + "</int>");
                    }
                    Request.Append("</ChildrenAges>");
                }
                roomCount++;
            }
            // The nationality, currency, price cap, meal plan, room type and response options are
            // constant; both refundable and non-refundable rates are asked for, and a total per
            // night is requested too.
            Request.Append("<Nationality_CountryID>12</Nationality_CountryID>");
            Request.Append("<CurrencyID>1</CurrencyID>");
            Request.Append("<MaxOverallPrice>0</MaxOverallPrice>");
            Request.Append("<Availability>ShowAvailableOnly</Availability>");
            Request.Append("<OccupancyID>0</OccupancyID>");
            Request.Append("<RoomType>0</RoomType>");
            Request.Append("<MealPlan>0</MealPlan>");
            Request.Append("<GetHotelImageLink>true</GetHotelImageLink>");
            Request.Append("<GetHotelMapLink>false</GetHotelMapLink>");
            Request.Append("<MarkNonRefundableRates>true</MarkNonRefundableRates>");
            Request.Append("<GetFullCancellationText>true</GetFullCancellationText>");
            Request.Append("<GetAvailabilityColumn>true</GetAvailabilityColumn>");
            Request.Append("<ShowRefundableRates>true</ShowRefundableRates>");
            Request.Append("<ShowNonRefundableRates>true</ShowNonRefundableRates>");
            Request.Append("<ShowRatePerNight>true</ShowRatePerNight>");
            Request.Append("</CheckAvailability_ViaPropertiesIds_WithFullResponseControl>");
            Request.Append("</soap:Body>");
            Request.Append("</soap:Envelope>");


            return Request.ToString();
        }

        /// <summary>
        /// Parse the API Results Returns HotelResult
        /// </summary>
        /// <returns></returns>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {

            try
            {
                // The dataset starts empty, so the check below always loads the static hotel list
                // for this source on each call.
                DataSet tempHoteldata = new DataSet();
                //Replace Extra Wrappes with Root Tag For De-Serialization
                if (string.IsNullOrEmpty(_searchRequest.Request.MealType))
                    searchRS = "<HotelResults>" + searchRS.Replace("\n\n", "").Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "") + "</HotelResults>";

                //getting Conversion Rate
                if (_searchRequest.GeneralInfo.RequestedCurrency.ToUpper() != "GBP")
                    ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;

                //Serialization Assembly
                SerializeDeserialize<LantenixParse.HotelResults> serilizeHotelResults = new SerializeDeserialize<LantenixParse.HotelResults>();
                // Strips the short XML declaration before deserializing.
                var hotelResults = serilizeHotelResults.DeserializeData(searchRS.Replace("<?xml version=\"1.0\"?>", ""));

                //Xml Document Assembly
                XmlDocument xmldoc = new XmlDocument();
                // A null deserialization result adds nothing to response.
                if (hotelResults != null)
                {
                    List<string> HotelCodes = new List<string>();
                    if (tempHoteldata == null || tempHoteldata.Tables.Count == 0 || tempHoteldata.Tables[0].Rows.Count == 0)
                    {
                        HotelStaticData staticData = new HotelStaticData();
                        staticData.HotelSource = HotelSource.Lantenix;
                        // Loads the static rows for this source; each stay below takes its name,
                        // address, description, picture and star rating from them.
                        tempHoteldata = staticData.GetTempHotelList();
                    }
                    List<LantenixParse.Hotels> hotelList = hotelResults.Envelope.Body.CheckAvailability_ViaPropertiesIds_WithFullResponseControlResponse.CheckAvailability_ViaPropertiesIds_WithFullResponseControlResult.D.Hotels.ToList();

                    //iterate filtered Hotels
                    foreach (LantenixParse.Hotels filterHotel in hotelList)
                    {

                        // Keeps only the cheapest rate for each hotel, ordered by RatePerStay:
                        // rates of 150.00 and 120.00 leave 120.00. A hotel with no rate entry is
                        // skipped.
                        LantenixParse.AccRates hotel = (hotelResults.Envelope.Body.CheckAvailability_ViaPropertiesIds_WithFullResponseControlResponse.CheckAvailability_ViaPropertiesIds_WithFullResponseControlResult.D.AccRates.Where(x => x.Hotel == filterHotel.HotelID))
                                                                                                       .OrderBy(x => Convert.ToDecimal(x.RatePerStay)).Take(1).FirstOrDefault();

                        if (hotel != null)
                        {
                            //create the HotelStay
                            HotelStay stay = new HotelStay();
                            stay.SourceId = Convert.ToInt32(HotelSource.Lantenix);
                            stay.BasicPropertyInfo = new BasicPropertyInfoType();
                            // The stored code is "0|" followed by the hotel id, for example
                            // "0|345"; GetPriceRQ and GetRoomRS later take index 1 of this code.
                            if (hotel.Hotel.ToString() != "")
                                stay.BasicPropertyInfo.HotelCode = "0" + "|" + hotel.Hotel;

                            // The matching hotel entry in the reply supplies a fallback name and
                            // the large image link; a static row found below overrides both.
                            var HotelImages = hotelResults.Envelope.Body.CheckAvailability_ViaPropertiesIds_WithFullResponseControlResponse.CheckAvailability_ViaPropertiesIds_WithFullResponseControlResult.D.Hotels.FirstOrDefault(x => x.HotelID == hotel.Hotel);

                            if (!string.IsNullOrEmpty(HotelImages.Name))
                                stay.BasicPropertyInfo.HotelName = HotelImages.Name;

                            //Hotel Images
                            stay.BasicPropertyInfo.HotelPictures = HotelImages.LargeImgLink;

                            //Gets Temp Hotel Details
                            DataRow row = tempHoteldata.Tables[0].Select("HotelCode='" + hotel.Hotel + "'").FirstOrDefault();
                            // The static row is looked up by hotel id. When it exists, its name,
                            // address, description, picture and star rating replace the values
                            // from the reply, with the name written only when the column is not
                            // null.
                            if (row != null)
                            {
                                //update the HotelStay object for making the search Objects
                                stay.BasicPropertyInfo.HotelName = Convert.ToString(row["HotelName"]);

                                if (row["Address"] != DBNull.Value)
                                {
                                    stay.BasicPropertyInfo.Address = new AddressType();
                                    stay.BasicPropertyInfo.Address.AddressLines = new string[1];
                                    stay.BasicPropertyInfo.Address.AddressLines[0] = Convert.ToString(row["Address"]);
                                }

                                if (row["Description"] != DBNull.Value)
                                    stay.BasicPropertyInfo.HotelDescription = Convert.ToString(row["Description"]);

                                if (row["HotelPicture"] != DBNull.Value)
                                    stay.BasicPropertyInfo.HotelPictures = Convert.ToString(row["HotelPicture"]);

                                if (row["HotelName"] != DBNull.Value)
                                    stay.BasicPropertyInfo.HotelName = Convert.ToString(row["HotelName"]);

                                if (row["StarRating"] != DBNull.Value)
                                {
                                    stay.BasicPropertyInfo.StarRating = Convert.ToString(row["StarRating"]);

                                    //To Bind StarRating  Filters
                                    if (response.Filter.HotelRating == null || !(response.Filter.HotelRating.Contains(stay.BasicPropertyInfo.StarRating)))
                                        response.Filter.HotelRating += (!string.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + stay.BasicPropertyInfo.StarRating;
                                }
                            }



                            //To Restrict Hotel without Description
                            if (string.IsNullOrEmpty(stay.BasicPropertyInfo.HotelDescription))
                            {
                                // Only the static row supplies a description, so a hotel missing
                                // from the static data, or one with an empty description, is left
                                // out of the results.
                                continue;
                            }


                            decimal totalPrice = 0;
                            decimal price = 0;
                            string boardCode = string.Empty;
                            string bedType = string.Empty;
                            DateTime[] CheckinCheckOutDates = new DateTime[_searchRequest.Request.Rooms.Count()];

                            // The meal plan code is turned into a description by getMealType and
                            // then into the engine's board code by MapHotelBoardBasis.
                            boardCode = HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(getMealType(hotel.MealPlan.ToString()));


                            // Passes when no meal type was requested or when the upper-cased,
                            // comma-split request list contains the mapped code. With a request of
                            // "x,y", only stays whose code is X or Y get a price; the others keep
                            // a total of 0 and are dropped below.
                            if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(',').Contains(boardCode))
                            {
                                //To Bind Meal Filter

                                if (response.Filter.Meals == null || !(response.Filter.Meals.Contains(boardCode)))
                                {

                                    // Only codes that MapHotelBoardBasis reports as master board
                                    // codes are added to the meal filter; the stay's own Meals
                                    // list takes any matching code.
                                    if (HotelBookingEngine.MapHotelBoardBasis.IsMasterBoardBasis(boardCode))
                                        response.Filter.Meals += (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + boardCode;
                                }

                                if (stay.BasicPropertyInfo.Meals == null || !(stay.BasicPropertyInfo.Meals.Contains(boardCode)))
                                    stay.BasicPropertyInfo.Meals += (!string.IsNullOrEmpty(stay.BasicPropertyInfo.Meals) ? "," : "") + boardCode;

                                string amount = string.Empty;


                                //calculate the total amount of the hotel
                                if ((Convert.ToDecimal(hotel.RatePerStay)).ToString() != null)
                                    amount = (Convert.ToDecimal(hotel.RatePerStay)).ToString();


                                bedType += HotelBookingEngine.MapHotelBoardBasis.GetMappedBoardBasis(getMealType(hotel.MealPlan.ToString()));

                                decimal basePrice = 0;

                                // Rounds to two decimals before the total is built, for example
                                // 120.456 becomes 120.46.
                                basePrice = Math.Round(Convert.ToDecimal(amount), 2);

                                totalPrice += basePrice;

                            }

                            // Stays whose price is zero, or whose board code was filtered out
                            // above, are not added.
                            if (totalPrice > 0)
                            {

                                // BedType receives the mapped board code once. The total is then
                                // multiplied by ConversionRate and rounded, so 120.00 at a factor
                                // of 1.1 is stored as 132.00.
                                if (stay.BasicPropertyInfo.BedType == null || !(stay.BasicPropertyInfo.BedType.Contains(bedType)))
                                    stay.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(stay.BasicPropertyInfo.BedType) ? "," : "") + bedType;

                                //Total Amount added in Hotelstay
                                stay.TotalAmount = Math.Round(totalPrice * ConversionRate, 2);

                                // Counted only for stays actually appended, so ParseCount equals
                                // the number of stays this call added to response.
                                ParseCount++;
                                response.HotelStays.Add(stay);
                            }

                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // A parse failure is logged and swallowed; stays appended before the failure stay
                // in response.
                Audit.Add(traceid, EventType.HotelSearch.ToString(), ex.Message, ex.ToString(), HotelSource.Lantenix.ToString(), false, "", "", 0, 0);
            }

        }

        /// <summary>
        /// Turns a pricing reply into a serialized HotelRoomRS with hotel details from the static
        /// data and one entry per priced room option; it returns an empty string when any step
        /// throws.
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            string roomStaticData = string.Empty;
            try
            {
                DataSet _tempHoteldata = new DataSet();

                SerializeDeserialize<LantenixParse.Envelope> serilizeLantenix = new SerializeDeserialize<LantenixParse.Envelope>();
                // The pricing reply is deserialized straight into an envelope, without the
                // HotelResults wrapper that the search reply gets.
                var hotelResults = serilizeLantenix.DeserializeData(pPriceRS.Replace("<?xml version=\"1.0\"?>", ""));
                string[] hotels = hotelId.Split('|');
                string hotelCode = string.Empty;
                if (hotelId.Split('|').Length > 2)
                {
                    hotelCode = !string.IsNullOrEmpty(hotelId.Split('|')[2]) ? hotelId.Split('|')[2] : "";
                }
                // Uses the same GBP-based conversion rule as GetSearchRS; a request without a GBP
                // entry throws here and ends with an empty result.
                if (_searchRequest.GeneralInfo.RequestedCurrency.ToUpper() != "GBP")
                    ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                string RPHDates = string.Empty;
                string totalFare = string.Empty;
                HotelRoomRS roomRS = new HotelRoomRS();
                List<RoomsType> rooms = new List<RoomsType>();
                List<RoomsType> roomColl = new List<RoomsType>();
                // Copies the echo token and trace id so the room result can be matched to its
                // request.
                roomRS.EchoToken = _searchRequest.EchoToken;
                roomRS.TransactionIdentifier = traceid;
                roomRS.TimeStamp = DateTime.Now;
                roomRS.SourceId = Convert.ToInt32(HotelSource.Lantenix);
                Request reqObj = _searchRequest.Request;

                BasicAmenity basicAmenity = new BasicAmenity();
                string otherAmenities = "";

                BasicPropertyInfoType hotelinfo = new BasicPropertyInfoType();

                // The stored code is the referenced hotel id with a leading '|'.
                if (_searchRequest.Request.HotelRef.HotelId != null)
                    roomRS.HotelCode = "|" + _searchRequest.Request.HotelRef.HotelId; 

                // The name is taken from the first hotel in the reply; a reply without hotels
                // throws and gives an empty result.
                roomRS.HotelName = hotelResults.Body.CheckAvailabilityWithCancellation_NoCache_LiveCalculationResponse.CheckAvailabilityWithCancellation_NoCache_LiveCalculationResult.D.Hotels[0].Name;

                HotelBookingEngine.HotelStaticData temphotel = new HotelBookingEngine.HotelStaticData();
                temphotel.HotelSource = HotelSource.Lantenix;
                // Index 1 of the referenced code "0|345" selects 345 to load that hotel's static
                // rows.
                temphotel.Id = _searchRequest.Request.HotelRef.HotelId.Split('|')[1];
                _tempHoteldata = temphotel.GetTempHotelList_HotelWise();

                // Details are read from row 0 of the first table, so an empty table makes the row
                // index throw and the whole room result is lost.
                if (_tempHoteldata.Tables[0] != null)
                {
                    if (_tempHoteldata.Tables[0].Rows[0]["OtherImages"] != DBNull.Value)
                    {

                        // OtherImages is a comma-separated list of links, and each entry becomes
                        // one Image; two comma-separated links give an array of length 2.
                        roomRS.Images = new Image[Convert.ToString(_tempHoteldata.Tables[0].Rows[0]["OtherImages"]).Split(',').Length];
                        for (int j = 0; j <= Convert.ToString(_tempHoteldata.Tables[0].Rows[0]["OtherImages"]).Split(',').Length - 1; j++)
                        {
                            roomRS.Images[j] = new Image();
                            roomRS.Images[j].Url = Convert.ToString(_tempHoteldata.Tables[0].Rows[0]["OtherImages"]).Split(',')[j];
                        }
                    }
                    // Description, address, latitude and longitude are copied only when the column
                    // is neither null nor empty.
                    if (_tempHoteldata.Tables[0].Rows[0]["Description"] != DBNull.Value && Convert.ToString(_tempHoteldata.Tables[0].Rows[0]["Description"]) != "")
                        roomRS.HotelDescription = Convert.ToString(_tempHoteldata.Tables[0].Rows[0]["Description"]);
                    if (_tempHoteldata.Tables[0].Rows[0]["Address"] != DBNull.Value && Convert.ToString(_tempHoteldata.Tables[0].Rows[0]["Address"]) != "")
                        roomRS.Address = Convert.ToString(_tempHoteldata.Tables[0].Rows[0]["Address"]);

                    if (_tempHoteldata.Tables[0].Rows[0]["Latitude"] != DBNull.Value && Convert.ToString(_tempHoteldata.Tables[0].Rows[0]["Latitude"]) != "")
                        roomRS.Latitude = Convert.ToString(_tempHoteldata.Tables[0].Rows[0]["Latitude"]);
                    if (_tempHoteldata.Tables[0].Rows[0]["Longitude"] != DBNull.Value && Convert.ToString(_tempHoteldata.Tables[0].Rows[0]["Longitude"]) != "")
                        roomRS.Longitude = Convert.ToString(_tempHoteldata.Tables[0].Rows[0]["Longitude"]);

                    //Facilities add
                    if (_tempHoteldata.Tables[1] != null)
                    {
                        string RoomAmenities = string.Empty;
                        BasicAmenity RoomAmen = new BasicAmenity();
                        string OtherAmenities = string.Empty;
                        roomRS.Facilities = new List<HotelFacilities>();
                        // Rows in a "ROOM FACILITIES" section whose Value is "true" or empty are
                        // joined with '|' into a room amenity list; all other rows become
                        // facilities. A "distances" row with Value 5 and Unit km is stored with
                        // the value "5 km".
                        foreach (DataRow dr in _tempHoteldata.Tables[1].Rows)
                        {
                            //to add Newly added attributes
                            if (dr["SectionName"].ToString().ToUpper().Contains("ROOM FACILITIES") && string.IsNullOrEmpty(dr["Value"].ToString() == "true" ? string.Empty : dr["Value"].ToString()))
                                RoomAmenities += (RoomAmenities != "" ? "|" : "") + Convert.ToString(dr["FacilityName"]);
                            else
                                roomRS.Facilities.Add(new HotelFacilities() { Type = Convert.ToString(dr["SectionName"]), Description = Convert.ToString(dr["FacilityName"]), Value = Convert.ToString(dr["Value"]) + (Convert.ToString(dr["SectionName"]).ToLower() == "distances" ? " " + Convert.ToString(dr["Unit"]) : "") });
                        }
                        basicAmenity = new BasicAmenity();
                        if (RoomAmenities != "")
                        {
                            // FilterRoomAmenities fills basicAmenity from the '|' list, and the
                            // raw list is kept as well; both are attached to every room type
                            // below.
                            FilterHotelAmenity.FilterRoomAmenities(RoomAmenities, ref basicAmenity);
                            otherAmenities = RoomAmenities;
                        }
                    }
                }

                //To Get City Info
                HotelProperty.GetCityInfo(ref roomRS, _searchRequest.Request.HotelCity);
                // The city id and country code come from the request's city, after GetCityInfo has
                // filled the other city fields.
                roomRS.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                roomRS.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                List<RoomsType> roomResults = new List<RoomsType>();

           
                //For Roomwise Price breakup
                foreach (LantenixParse.Analysis room in hotelResults.Body.CheckAvailabilityWithCancellation_NoCache_LiveCalculationResponse.CheckAvailabilityWithCancellation_NoCache_LiveCalculationResult.D.Analysis)
                {
                    // Each Analysis entry in the reply becomes one room option carrying its own
                    // price, board and cancellation terms.
                    RoomsType roomType = new RoomsType();
                    List<string> preferedAddOnTypes = new List<string>();
                    // The room type is matched by RoomTypeID; when nothing matches, reading the
                    // name throws and the whole result is lost.
                    var RoomType = hotelResults.Body.CheckAvailabilityWithCancellation_NoCache_LiveCalculationResponse.CheckAvailabilityWithCancellation_NoCache_LiveCalculationResult.D.RoomTypes.FirstOrDefault(x => x.RoomTypeID == room.RoomType);
                    decimal basePrice = 0;
                    // roomType is freshly created, so its RoomType is still empty and no '^'
                    // prefix is added.
                    roomType.RoomType = (string.IsNullOrEmpty(roomType.RoomType) ? "" : "^") + RoomType.RoomTypeName;

                    var accRates = hotelResults.Body.CheckAvailabilityWithCancellation_NoCache_LiveCalculationResponse.CheckAvailabilityWithCancellation_NoCache_LiveCalculationResult.D.AccRates.Where(x => x.Serial == room.Acc_Serial).FirstOrDefault();
                    // The option code starts as RequestID^Acc_Serial, for example "R9^4";
                    // GetBookingRQ later reads both parts back from this format.
                    roomType.RoomTypeCode = accRates.RequestID + "^" + room.Acc_Serial;
                    if (!string.IsNullOrEmpty(room.MealPlan))
                    {
                        // Stores the meal description from getMealType; with no meal plan,
                        // BoardBasis stays empty.
                        roomType.BoardBasis += (string.IsNullOrEmpty(roomType.BoardBasis) ? "" : ",") + getMealType(room.MealPlan);
                    }
                    roomType.TotalPrice = Math.Round(Convert.ToDecimal(room.Price), 2);
                    // Rounded before and after conversion: a price of 100.004 becomes 100.00, and
                    // at a factor of 1.1 it becomes 110.00.
                    roomType.TotalPrice = Math.Round(roomType.TotalPrice * ConversionRate, 2);

                    if (_searchRequest.Request.Rooms.Count() >= 1)
                    {
                        // FilterMealType is mapped from the first comma-separated board basis,
                        // upper-cased; an empty basis maps an empty string.
                        roomType.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis((roomType.BoardBasis ?? "").Split(',')[0].ToUpper());
                    }

                    //FOR CANCELATION POLICY
                    var cancelData = (hotelResults.Body.CheckAvailabilityWithCancellation_NoCache_LiveCalculationResponse.CheckAvailabilityWithCancellation_NoCache_LiveCalculationResult.D.Cancellation.Where(x => x.Acc_Serial == room.Acc_Serial)).ToList();

                    CancelPenaltyType[] cancelPolicy = null;
                    CancelPenaltiesType cancelPenalty = new CancelPenaltiesType();

                    // Cancellation rows are matched to this option by Acc_Serial; without any,
                    // CancelPolicies stays null.
                    if (cancelData != null && cancelData.Count > 0)
                    {
                        cancelPolicy = new CancelPenaltyType[1];
                        int j = 0;
                        List<CancelPenaltyType> CancelPenalityList = new List<CancelPenaltyType>();

                        if (hotelResults != null  && cancelData.Count > 0)
                        {
                            foreach (var item in cancelData)
                            {
                                CancelPenaltyType cancelpenalty = new CancelPenaltyType();
                                cancelpenalty.AmountPercent = new AmountPercentType();

                                if (!string.IsNullOrEmpty(item.AmountType) && item.AmountType == "Percentage")
                                {
                                    cancelpenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.TotalStayValue;
                                    // A comma in the amount is changed to a dot before conversion,
                                    // so an amount written as 12,5 is read with a dot separator.
                                    cancelpenalty.AmountPercent.Percent = Convert.ToDecimal(item.Amount.Replace(",", "."));
                                    // The date text is split on '/' and its first three parts are
                                    // joined back, then parsed by Convert.ToDateTime under the
                                    // current culture.
                                    cancelpenalty.End = Convert.ToDateTime(item.ToDate.Split('/')[0] + "/" + item.ToDate.Split('/')[1] + "/" + item.ToDate.Split('/')[2]);
                                    cancelpenalty.Start = Convert.ToDateTime(item.FromDate.Split('/')[0] + "/" + item.FromDate.Split('/')[1] + "/" + item.FromDate.Split('/')[2]);
                                }
                                else if (!string.IsNullOrEmpty(item.AmountType) && item.AmountType == "Night")
                                {
                                    // "Night" rows are stored on a nights basis, but the amount is
                                    // put in Percent rather than in NmbrOfNights.
                                    cancelpenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.NightsValue;
                                    cancelpenalty.AmountPercent.Percent = Convert.ToDecimal(item.Amount.Replace(",", "."));
                                    cancelpenalty.End = Convert.ToDateTime(item.ToDate.Split('/')[0] + "/" + item.ToDate.Split('/')[1] + "/" + item.ToDate.Split('/')[2]);
                                    cancelpenalty.Start = Convert.ToDateTime(item.FromDate.Split('/')[0] + "/" + item.FromDate.Split('/')[1] + "/" + item.FromDate.Split('/')[2]);
                                }
                                else if (!string.IsNullOrEmpty(item.AmountType))
                                {
                                    cancelpenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.NightsValue;
                                    // Any other non-empty type treats the amount as a whole number
                                    // of nights; an amount with a fraction makes Convert.ToInt32
                                    // throw and ends the whole result.
                                    cancelpenalty.AmountPercent.NmbrOfNights = Convert.ToInt32(item.Amount.Replace(",", "."));
                                    cancelpenalty.End = Convert.ToDateTime(item.ToDate.Split('/')[0] + "/" + item.ToDate.Split('/')[1] + "/" + item.ToDate.Split('/')[2]);
                                    cancelpenalty.Start = Convert.ToDateTime(item.FromDate.Split('/')[0] + "/" + item.FromDate.Split('/')[1] + "/" + item.FromDate.Split('/')[2]);
                                }
                                else
                                {
                                    // A row without a type is stored as deadline based with zero
                                    // nights, using only its dates.
                                    cancelpenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.DeadlineBased;
                                    cancelpenalty.AmountPercent.NmbrOfNights = 0;
                                    cancelpenalty.End = Convert.ToDateTime(item.ToDate.Split('/')[0] + "/" + item.ToDate.Split('/')[1] + "/" + item.ToDate.Split('/')[2]);
                                    cancelpenalty.Start = Convert.ToDateTime(item.FromDate.Split('/')[0] + "/" + item.FromDate.Split('/')[1] + "/" + item.FromDate.Split('/')[2]);
                                }
                                CancelPenalityList.Add(cancelpenalty);
                            }
                            // All converted rows become this option's penalty list, in the order
                            // the reply gave them.
                            cancelPenalty.CancelPenalties = CancelPenalityList.ToArray();
                        }
                        else
                        {
                            CancelPenaltyType cancelpenalty = new CancelPenaltyType();
                            cancelpenalty.AmountPercent = new AmountPercentType();
                            cancelpenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.TotalStayValue;
                            cancelpenalty.AmountPercent.Percent = Convert.ToDecimal("100");
                            cancelpenalty.End = _searchRequest.Request.StayDateRange.End;
                            cancelpenalty.Start =_searchRequest.Request.StayDateRange.Start;
                            CancelPenalityList.Add(cancelpenalty);
                        }
                        // The policy is attached only when at least one cancellation row matched
                        // this option.
                        roomType.CancelPolicies = cancelPenalty;
                    }

                    DateTime expiryDate = new DateTime();
                    // A row counts as in force when its start date is today or earlier and its
                    // amount is not zero; any such row makes the option non-refundable, expiring
                    // today.
                    var chargesInForce = cancelData.Where(o => Convert.ToDateTime(o.FromDate.Split('/')[0] + "/" + o.FromDate.Split('/')[1] + "/" + o.FromDate.Split('/')[2]) <= DateTime.Now.Date && Convert.ToDecimal(o.Amount) != 0).ToList();
                    if (chargesInForce.Count() > 0)
                    {
                        roomType.CnxPolicy = "Non Refundable";
                        expiryDate = DateTime.Now.Date;
                    }
                    else
                    {

                        // Otherwise the first row with a zero amount whose end date is today or
                        // later gives the free cancellation deadline; for a zero-charge row ending
                        // in three days, the text reads "Free CLX until" followed by that end
                        // date.
                        var freeCancellation = cancelData.Where(o => Convert.ToDateTime(o.ToDate.Split('/')[0] + "/" + o.ToDate.Split('/')[1] + "/" + o.ToDate.Split('/')[2]) >= DateTime.Now.Date && Convert.ToDecimal(o.Amount) == 0).FirstOrDefault();

                        // With no free row, the expiry falls back to today and the option is
                        // labelled non-refundable.
                        expiryDate = freeCancellation == null ? DateTime.Now.Date : Convert.ToDateTime(freeCancellation.ToDate.Split('/')[0] + "/" + freeCancellation.ToDate.Split('/')[1] + "/" + freeCancellation.ToDate.Split('/')[2]);
                        roomType.CnxPolicy = freeCancellation == null ? "Non Refundable" : "Free CLX until " + expiryDate.ToString("dd/MM/yyyy");
                    }

                    // The converted total, a "GBP" label and the expiry date are encoded together
                    // and carried inside the room code to later steps.
                    string info = "|" + EncryptInfo(Convert.ToString(roomType.TotalPrice), "GBP", expiryDate);

                    // Final code format: RequestID^Acc_Serial|source id|encoded info. GetBookingRQ
                    // reads RequestID before the '^' and Acc_Serial between the '^' and the first
                    // '|'.
                    roomType.RoomTypeCode += "|" + Convert.ToInt32(HotelSource.Lantenix) + info;
                    roomType.RoomAmenities = basicAmenity;
                    roomType.OtherFacilities = otherAmenities;
                    roomResults.Add(roomType);
                }
                roomRS.RoomTypes = roomResults.ToArray();
                // Only a fully built result is serialized; any exception above leaves
                // roomStaticData empty.
                roomStaticData = Common.Serialize<HotelRoomRS>(roomRS);
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.Room.ToString(), ex.Message, ex.ToString(), HotelSource.Lantenix.ToString(), false, "", "", 0, 0);
            }
            return roomStaticData;
        }
        //To encrypt the sensitive details while passing forward
        private string EncryptInfo(string total, string currency, DateTime dateTime)
        {
            // Encodes "total|currency|yyyy-MM-dd", for example 132.00|GBP followed by the expiry
            // date in that format.
            return EncryptDecryptData.Encode(total + "|" + currency + "|" + dateTime.ToString("yyyy-MM-dd"));
        }

        public string Book(HotelBookRQ BookRequest)
        {
            string bookingRS = string.Empty;
            string searchRS = string.Empty;
            string searchRQ = string.Empty;
            // The trace id is set before credentials are loaded, so every log entry from this
            // booking uses it.
            traceid = BookRequest.TraceId;
            bool bookingStatus = false;
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string bookingRQ = string.Empty;
                try
                {
                    //Booking Request Construction
                    bookingRQ = GetBookingRQ(BookRequest);
                    //Auditing The Hotel Booking Request
                    Audit.SaveXml("Lantenix/Booking/RQ_" + traceid, bookingRQ, "");
                }
                catch (Exception ex)
                {
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "Lantenix Book:- error while generating book request: Exception- " + ex.Message, "", "", false);
                }



                // The booking is sent only when a request was built, the IsBookingLive setting is
                // "1" and the call succeeds; any other case is logged as a failed interaction.
                if (bookingRQ != string.Empty && Convert.ToString(System.Configuration.ConfigurationManager.AppSettings["IsBookingLive"]) == "1" && GetSupplierRS(bookingRQ, "SubmitBooking_Accomodation", ref searchRS))
                {
                    try
                    {
                        //Audit 
                        Audit.SaveXml("Lantenix/Certification/Scenario2/SubmitBooking_AccomodationRQ.xml", bookingRQ.ToString(), "");
                        Audit.SaveXml("Lantenix/Certification/Scenario2/SubmitBooking_AccomodationRS.xml", searchRS.ToString(), "");
                        // GetBookingRS also confirms the booking with the service and sets
                        // bookingStatus through its ref parameter.
                        bookingRS = GetBookingRS(searchRS, BookRequest, ref bookingStatus);
                        //Inserting the Details
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "Lantenix", BookRequest.Agent.UserName, bookingStatus.ToString(), bookingRQ, searchRS, Common.Serialize<HotelBookRQ>(BookRequest), bookingRS, "Lantenix");
                    }
                    catch (Exception ex)
                    {
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "exception while parsing booking response: Exception - " + ex.Message, ex.ToString() + " | Request:-" + bookingRQ, "Lantenix", false);
                    }
                }
                else
                {
                    // Logs both the request and whatever reply text was received, which is empty
                    // when the booking was not sent.
                    Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "exception while supplier booking interation", "Request:-" + bookingRQ + " Response:-" + searchRS, "Lantenix", false);
                }
                //Auditing The Hotel Booking Response
                Audit.SaveXml("Lantenix/Booking/RS_" + traceid, searchRS, "");

            }
            else
                Audit.HotelBookingLog(traceid, EventType.Book.ToString(), "Credentials Not Found", "", "Lantenix", false);
            // An empty string means the booking response could not be built.
            return bookingRS;
        }

        /// <summary>
        /// To Parse the Booking Response
        /// </summary>
        /// <returns></returns>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            // Stays empty when the reply cannot be deserialized or loaded, so Book returns an
            // empty string in that case.
            string bookingRS = string.Empty;
            try
            {
                //Serialization Assembly
                SerializeDeserialize<LantenixParse.Envelope> serilizeLantenix = new SerializeDeserialize<LantenixParse.Envelope>();
                var lantenixRes = serilizeLantenix.DeserializeData(BookingRS.Replace("<?xml version=\"1.0\"?>", ""));

                XmlDocument xmldoc = new XmlDocument();
                // With no resolver set, loading the reply does not fetch any external DTD or
                // entity it refers to.
                xmldoc.XmlResolver = null;
                // A reply that is not well-formed XML makes LoadXml throw, and the outer handler
                // then leaves the result empty.
                if (!string.IsNullOrEmpty(BookingRS))
                    xmldoc.LoadXml(BookingRS);


                HotelBookRS BookingResponse = new HotelBookRS();
                XmlNode xmlReservation = xmldoc.SelectSingleNode("respuesta");

                BookingResponse.FileBookingId = BookingRQ.FileBookingId;
                // The status starts as "Fail" and changes only after a positive confirmation
                // below.
                BookingResponse.Status = "Fail";

                if (lantenixRes != null)
                {
                    //generate a requestxml for GetHotelsConfirmationDetails_ViaFileID to confirm the booking is complete
                    try
                    {
                        // The file id from the booking reply becomes SupplierRef, which
                        // CancelBookingRQRS later sends as FileID; it is set even if the
                        // confirmation below fails.
                        BookingResponse.SupplierRef = lantenixRes.Body.SubmitBooking_AccomodationResponse.SubmitBooking_AccomodationResult.Booking_Accommodation_Result.FileID;
                        string confirmationRes = string.Empty;
                        StringBuilder searchRQ = new StringBuilder();
                        searchRQ.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                        searchRQ.Append("<soap:Body>");
                        searchRQ.Append("<GetHotelsConfirmationDetails_ViaFileID xmlns=\"http://travelcontrol.softexsw.us/\">");
                        searchRQ.Append("<UserName>" + _userName + "</UserName>");
                        searchRQ.Append("<Password>" + _password + "</Password>");
                        searchRQ.Append("<SecStr>" + _Branch.Split('^')[0] + "</SecStr>");
                        searchRQ.Append("<AccountName>" + _Branch.Split('^')[1] + "</AccountName>");
                        searchRQ.Append("<AgentID>" + _Branch.Split('^')[2] + "</AgentID>");
                        searchRQ.Append("<FileID>" + lantenixRes.Body.SubmitBooking_AccomodationResponse.SubmitBooking_AccomodationResult.Booking_Accommodation_Result.FileID + "</FileID>");
                        searchRQ.Append("</GetHotelsConfirmationDetails_ViaFileID>");
                        searchRQ.Append("</soap:Body>");
                        searchRQ.Append("</soap:Envelope>");
                        // A second call looks up the booked file by its id to check whether the
                        // booking is actually confirmed.
                        if (GetSupplierRS(searchRQ.ToString(), "GetHotelsConfirmationDetails_ViaFileID", ref confirmationRes))
                        {
                            //Audit 
                            Audit.SaveXml("Lantenix/Certification/Scenario2/GetHotelsConfirmationDetails_ViaFileIDRQ.xml", searchRQ.ToString(), "");
                            Audit.SaveXml("Lantenix/Certification/Scenario2/GetHotelsConfirmationDetails_ViaFileDRS.xml", confirmationRes.ToString(), "");

                            SerializeDeserialize<LantenixParse.Envelope> confirmationRs = new SerializeDeserialize<LantenixParse.Envelope>();
                            var confirmation = confirmationRs.DeserializeData(confirmationRes.Replace("<?xml version=\"1.0\"?>", ""));

                            // Only an IsConfirmed value of "1" marks success and sets the caller's
                            // status flag; any other value keeps "Fail".
                            if (confirmation.Body.GetHotelsConfirmationDetails_ViaFileIDResponse.GetHotelsConfirmationDetails_ViaFileIDResult.File.D.IsConfirmed == "1")
                            {
                                status = true;
                                BookingResponse.Status = "Success";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed confirmation is logged here, and the response is still
                        // serialized with the file id and a "Fail" status.
                        Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "Lantenix", false);
                    }
                }
                bookingRS = Common.Serialize<HotelBookRS>(BookingResponse);

            }
            catch (Exception ex)
            {
                Audit.HotelBookingLog(traceid, EventType.Book.ToString(), ex.Message, ex.ToString(), "Lantenix", false);
            }

            return bookingRS;
        }



        private string GetBookingRQ(HotelBookRQ BookRequest)
        {

            StringBuilder sb = new StringBuilder();
            // This is the only builder that writes an XML declaration at the start of its
            // envelope.
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"");
            sb.Append(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"");
            sb.Append(" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            sb.Append("<soap:Body>");
            sb.Append("<SubmitBooking_Accomodation xmlns=\"http://travelcontrol.softexsw.us/\">");
            sb.Append("<UserName>" + _userName + "</UserName>");
            sb.Append("<Password>" + _password + "</Password>");
            sb.Append("<SecStr>" + _Branch.Split('^')[0] + "</SecStr>");
            sb.Append("<AccountName>" + _Branch.Split('^')[1] + "</AccountName>");
            sb.Append("<AgentID>" + _Branch.Split('^')[2] + "</AgentID>");
            sb.Append("<FromDate>" + BookRequest.StayDateRange.Start.ToString("dd/MM/yyyy") + "</FromDate>");
            sb.Append("<ToDate>" + BookRequest.StayDateRange.End.ToString("dd/MM/yyyy") + "</ToDate>");
            // The agent reference is escaped so characters such as '&' or '<' in the id cannot
            // break the envelope.
            sb.Append("<AgentRef>" + SecurityElement.Escape(Convert.ToString(BookRequest.FileBookingId)) + "</AgentRef>");
            sb.Append("<CurrencyID>1</CurrencyID>");
            sb.Append("<Nationality_CountryID>12</Nationality_CountryID>");
            // The top-level adult and child counts and ages come from the first room only; the
            // passenger list below covers every room.
            sb.Append("<AdultPax>" + BookRequest.Rooms[0].Adults.Length + "</AdultPax>");
            sb.Append("<ChildPax>" + (BookRequest.Rooms[0].Childs == null ? 0 : BookRequest.Rooms[0].Childs.Length) + "</ChildPax>");
            sb.Append("<ChildrenAges>");
            // A null child array is replaced by an empty one, leaving ChildrenAges empty.
            foreach (Paxinfo childAge in BookRequest.Rooms[0].Childs ?? new Paxinfo[0])
            {
                sb.Append("<int>" + childAge.Age + "</int>");
            }
            sb.Append("</ChildrenAges>");
            sb.Append("<Remarks></Remarks>");
            sb.Append("<Passengers>");
            for (int i = 0; i < BookRequest.Rooms.Length; i++)
            {
                // Serial numbering restarts at 1 for each room, so the first adult of every room
                // is marked primary: a room with two adults and one child gets serials 1, 2 and 3,
                // with only serial 1 primary.
                int paxCount = 1;
                for (int j = 0; j < BookRequest.Rooms[i].Adults.Length; j++)
                {
                    sb.Append("<PassInfo>");
                    sb.Append("<Serial xmlns=\"http://dtcws.softexsw.us\">" + paxCount + "</Serial>");
                    // Acc_Serial is taken from the room code: "R9^4|x|y" gives 4. Every passenger
                    // gets the same serial, whatever room they are in.
                    sb.Append("<Acc_Serial xmlns=\"http://dtcws.softexsw.us\">" + BookRequest.Accommodation.RoomTypeCode.Split('^')[1].Split('|')[0] + "</Acc_Serial>");
                    // Names are escaped before being written into the XML.
                    sb.Append("<Name xmlns=\"http://dtcws.softexsw.us\">" + SecurityElement.Escape(BookRequest.Rooms[i].Adults[j].FirstName + " " + BookRequest.Rooms[i].Adults[j].LastName) + "</Name>");
                    sb.Append("<Type xmlns=\"http://dtcws.softexsw.us\">Adult</Type>");
                    sb.Append("<Primary xmlns=\"http://dtcws.softexsw.us\">" + (paxCount == 1 ? "true" : "false") + "</Primary>");
                    // Adults are always sent with an age of 25; children below use their own age.
                    sb.Append("<Age xmlns=\"http://dtcws.softexsw.us\">25</Age>");
                    sb.Append("<NeedVisa xmlns=\"http://dtcws.softexsw.us\">false</NeedVisa>");
                    sb.Append("</PassInfo>");
                    paxCount++;
                }
                // Children are written only when the room has a child array and a positive
                // TotalChild.
                if (BookRequest.Rooms[i].Childs != null && BookRequest.Rooms[i].TotalChild > 0)
                {
                    for (int k = 0; k < BookRequest.Rooms[i].Childs.Length; k++)
                    {
                        sb.Append("<PassInfo>");
                        sb.Append("<Serial xmlns=\"http://dtcws.softexsw.us\">" + paxCount + "</Serial>");
                        sb.Append("<Acc_Serial xmlns=\"http://dtcws.softexsw.us\">" + BookRequest.Accommodation.RoomTypeCode.Split('^')[1].Split('|')[0] + "</Acc_Serial>");
                        sb.Append("<Name xmlns=\"http://dtcws.softexsw.us\">" + SecurityElement.Escape(BookRequest.Rooms[i].Childs[k].FirstName + " " + BookRequest.Rooms[i].Childs[k].LastName) + "</Name>");
                        sb.Append("<Type xmlns=\"http://dtcws.softexsw.us\">Child</Type>");
                        sb.Append("<Primary xmlns=\"http://dtcws.softexsw.us\">false</Primary>");
                        sb.Append("<Age xmlns=\"http://dtcws.softexsw.us\">" + BookRequest.Rooms[i].Childs[k].Age + "</Age>");
                        sb.Append("<NeedVisa xmlns=\"http://dtcws.softexsw.us\">false</NeedVisa>");
                        sb.Append("</PassInfo>");
                        paxCount++;
                    }
                }
            }
            sb.Append("</Passengers>");
            // The part before '^' in the room code is the request id from pricing: "R9^4|x|y"
            // gives R9.
            sb.Append("<RequestID>" + BookRequest.Accommodation.RoomTypeCode.Split('^')[0] + "</RequestID>");
            sb.Append("<IsTest>false</IsTest>");
            sb.Append("</SubmitBooking_Accomodation>");
            sb.Append("</soap:Body>");
            sb.Append("</soap:Envelope>");

            return sb.ToString();
        }
        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            // Stays empty when credentials are missing or the first lookup fails; it holds the
            // exception message when the outer handler catches one.
            string returnRS = string.Empty;
            string searchRS = string.Empty;
            traceid = CancelRequest.TraceId;
            //Auditing The Hotel Booking Response
            Audit.SaveXml("Lantenix/Cancel/RS_" + traceid, searchRS, "");
            // Keeps its default status unless the final cancellation reply reports success.
            HotelCancelRQRS hotelCancel = new HotelCancelRQRS();
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                {
                    StringBuilder searchRQ = new StringBuilder();
                    searchRQ.Append("");
                    searchRQ.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                    searchRQ.Append("<soap:Body>");
                    searchRQ.Append("<GetFileDetails xmlns=\"http://travelcontrol.softexsw.us/\">");
                    searchRQ.Append("<UserName>" + _userName + "</UserName>");
                    searchRQ.Append("<Password>" + _password + "</Password>");
                    searchRQ.Append("<SecStr>" + _Branch.Split('^')[0] + "</SecStr>");
                    searchRQ.Append("<AccountName>" + _Branch.Split('^')[1] + "</AccountName>");
                    searchRQ.Append("<AgentID>" + _Branch.Split('^')[2] + "</AgentID>");
                    // SupplierRef is the file id that GetBookingRS stored from the booking reply.
                    searchRQ.Append("<FileID>" + CancelRequest.SupplierRef.ToString() + "</FileID>");
                    searchRQ.Append("</GetFileDetails>");
                    searchRQ.Append("</soap:Body>");
                    searchRQ.Append("</soap:Envelope>");
                    //Auditing The Hotel Booking Request
                    Audit.SaveXml("Lantenix/Cancel/RQ_" + traceid, searchRQ.ToString(), "");
                    // Step one of three: reads the file details to find the service to cancel.
                    if (GetSupplierRS(searchRQ.ToString(), "GetFileDetails", ref searchRS))
                    {
                        try
                        {
                            SerializeDeserialize<LantenixParse.Envelope> serilizeFileDetails = new SerializeDeserialize<LantenixParse.Envelope>();
                            var res = serilizeFileDetails.DeserializeData(searchRS.Replace("<?xml version=\"1.0\"?>", ""));
                            //Audit 
                            Audit.SaveXml("Lantenix/Certification/Scenario2/GetFileDetailsRQ.xml", searchRQ.ToString(), "");
                            Audit.SaveXml("Lantenix/Certification/Scenario2/GetFileDetailsRS.xml", searchRS.ToString(), "");
                            // The builder and the reply string are reused for each step, so each
                            // request replaces the previous text.
                            searchRQ.Clear();
                            searchRQ.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                            searchRQ.Append("<soap:Body>");
                            searchRQ.Append("<CheckHotelCancellationCharges xmlns=\"http://travelcontrol.softexsw.us/\">");
                            searchRQ.Append("<UserName>" + _userName + "</UserName>");
                            searchRQ.Append("<Password>" + _password + "</Password>");
                            searchRQ.Append("<SecStr>" + _Branch.Split('^')[0] + "</SecStr>");
                            searchRQ.Append("<AccountName>" + _Branch.Split('^')[1] + "</AccountName>");
                            searchRQ.Append("<AgentID>" + _Branch.Split('^')[2] + "</AgentID>");
                            searchRQ.Append("<FileID>" + CancelRequest.SupplierRef.ToString() + "</FileID>");
                            // Only the first service in the file is cancelled; a file without
                            // services makes this index throw, which is logged by the handler
                            // below.
                            searchRQ.Append("<ServiceID>" + res.Body.GetFileDetailsResponse.GetFileDetailsResult.File.Services.ServiceInfo[0].Serial + "</ServiceID>");
                            searchRQ.Append("</CheckHotelCancellationCharges>");
                            searchRQ.Append("</soap:Body>");
                            searchRQ.Append("</soap:Envelope>");


                            // Step two asks for the cancellation charges, whose reply carries the
                            // CancelCode needed by step three.
                            if (GetSupplierRS(searchRQ.ToString(), "CheckHotelCancellationCharges", ref searchRS))
                            {
                                //Audit 
                                Audit.SaveXml("Lantenix/Certification/Scenario2/CheckHotelCancellationChargesRQ.xml", searchRQ.ToString(), "");
                                Audit.SaveXml("Lantenix/Certification/Scenario2/CheckHotelCancellationChargesRS.xml", searchRS.ToString(), "");

                                SerializeDeserialize<LantenixParse.Envelope> serilizeLantenix = new SerializeDeserialize<LantenixParse.Envelope>();
                                var hotelRes = serilizeLantenix.DeserializeData(searchRS.Replace("<?xml version=\"1.0\"?>", ""));

                                searchRQ.Clear();
                                searchRQ.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
                                searchRQ.Append("<soap:Body>");
                                searchRQ.Append("<CancelHotelReservation xmlns=\"http://travelcontrol.softexsw.us/\">");
                                searchRQ.Append("<UserName>" + _userName + "</UserName>");
                                searchRQ.Append("<Password>" + _password + "</Password>");
                                searchRQ.Append("<SecStr>" + _Branch.Split('^')[0] + "</SecStr>");
                                searchRQ.Append("<AccountName>" + _Branch.Split('^')[1] + "</AccountName>");
                                searchRQ.Append("<AgentID>" + _Branch.Split('^')[2] + "</AgentID>");
                                searchRQ.Append("<FileID>" + CancelRequest.SupplierRef.ToString() + "</FileID>");
                                searchRQ.Append("<ServiceID>" + res.Body.GetFileDetailsResponse.GetFileDetailsResult.File.Services.ServiceInfo[0].Serial + "</ServiceID>");
                                // The cancel code from step two must be sent back together with
                                // the same file id and service id.
                                searchRQ.Append("<CancelCode>" + hotelRes.Body.CheckHotelCancellationChargesResponse.CheckHotelCancellationChargesResult.CancelCode.Text + "</CancelCode>");
                                searchRQ.Append("</CancelHotelReservation>");
                                searchRQ.Append("</soap:Body>");
                                searchRQ.Append("</soap:Envelope>");
                                // Step three performs the cancellation itself.
                                if (GetSupplierRS(searchRQ.ToString(), "CancelHotelReservation", ref searchRS))
                                {
                                    //Audit 
                                    Audit.SaveXml("Lantenix/Certification/Scenario2/CancelHotelReservationRQ.xml", searchRQ.ToString(), "");
                                    Audit.SaveXml("Lantenix/Certification/Scenario2/CancelHotelReservationRS.xml", searchRS.ToString(), "");

                                    SerializeDeserialize<LantenixParse.Envelope> serilizeLantenixRes = new SerializeDeserialize<LantenixParse.Envelope>();
                                    var cancelBookRes = serilizeLantenixRes.DeserializeData(searchRS.Replace("<?xml version=\"1.0\"?>", ""));

                                    // Only a result text of exactly "Success" fills CancelId and
                                    // CancelStatus.
                                    if (cancelBookRes.Body.CancelHotelReservationResponse.CancelHotelReservationResult == "Success")
                                    {
                                        hotelCancel.CancelId = CancelRequest.SupplierRef.ToString();
                                        hotelCancel.CancelStatus = "Success";
                                    }
                                }
                            }
                            // Serialized even when step two or three failed, in which case the
                            // result keeps its default, unset status.
                            returnRS = Common.Serialize<HotelCancelRQRS>(hotelCancel);

                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.Cancel.ToString(), ex.Message, ex.ToString(), HotelSource.Lantenix.ToString(), false, "", "", 0, 0);
                        }
                    }
                }
                else
                    Audit.Add(traceid, EventType.Cancel.ToString(), "Credentials Not Found", "", HotelSource.Lantenix.ToString(), false, "", "", 0, 0);
            }
            catch (Exception ex) { returnRS = ex.Message; }
            // The caller must tell an empty string, a serialized result and a plain exception
            // message apart.
            return returnRS;
        }

        #endregion

        #region private Methods

        /// <summary>
        /// Posts the SOAP Request to the Supplier
        /// </summary>
        /// <param name="pRequest"></param>
        /// <param name="Method"></param>
        /// <returns></returns>
        private bool GetSupplierRS(string pRequest, string Method, ref string pSearchRS)
        {
            try
            {


                // Selects the endpoint by method name: the valuation setting for the no-cache
                // pricing check and for booking, and the LantenixUrl setting for all other
                // methods, with a built-in host used when a setting is missing.
                if (Method == "CheckAvailability_ViaPropertiesIds_WithFullResponseControl")
                    HotelActionURL = (ConfigurationManager.AppSettings["LantenixUrl"] ?? "http://api.darinab2b.com") + "/service_v4.asmx";

                if (Method == "CheckAvailabilityWithCancellation_NoCache_LiveCalculation" || Method == "SubmitBooking_Accomodation")
                    HotelActionURL = (ConfigurationManager.AppSettings["LantenixValuationUrl"] ?? "http://valuation.darinab2b.com") + "/Service_V4_NoCache.asmx";
                else
                    HotelActionURL = (ConfigurationManager.AppSettings["LantenixUrl"] ?? "http://api.darinab2b.com") + "/service_v4.asmx";

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(HotelActionURL);



                // The body is encoded as UTF-8 so ContentLength matches the number of bytes
                // actually written.
                byte[] pRQ = System.Text.Encoding.UTF8.GetBytes(pRequest);
                request.Method = "POST";
                request.ContentType = "text/xml;charset=utf-8";
                // The SOAPAction header is the service namespace followed by the method name.
                request.Headers.Add("SOAPAction", "http://travelcontrol.softexsw.us/" + Method ?? "");
                request.ContentLength = pRQ.Length;
                // The request stream is written and closed before GetResponse is called.
                Stream newStream = request.GetRequestStream();
                newStream.Write(pRQ, 0, pRQ.Length);
                newStream.Close();

                // The reply is cleaned of empty namespace declarations, an ISO-8859-1 declaration
                // and a DOCTYPE line before the callers deserialize it.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    //reading the response
                    pSearchRS = reader.ReadToEnd().Replace(" xmlns=\"\"", "").Replace("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>", "").Replace(@"<!DOCTYPE respuesta SYSTEM ""http://xml.hotelresb2b.com/xml/dtd/res_disponibilidad_110.dtd"">", "");
                }
                // A reply containing either of these texts is treated as a failure even though the
                // call itself succeeded; pSearchRS still holds the reply.
                if (pSearchRS.Contains("Check-in date cannot be earlier than the current date.") || pSearchRS.Contains("Internal Error"))
                    return false;
            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Close();
                // On any exception the reply text becomes a serialized error and false is
                // returned; a web exception's response is closed first.
                pSearchRS = Audit.SerializeError(ex.Message, traceid);
                return false;
            }
            return true;
        }

        /// <summary>
        /// To retrive Supplier Credentials Spec.
        /// </summary>
        /// <returns></returns>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            // Fills _userName, _password and _Branch through ref arguments and logs under the
            // current traceid; returns false when no matching mapping is found.
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref _Branch, traceid, "DRN", true);
        }
        private string getMealType(string code)
        {
            // The lookup ignores case, so "bb" and "BB" both give "Bed & Breakfast"; any unknown
            // or empty code gives "Room Only", and a null code throws.
            switch (code.ToUpper())
            {
                case "AM":
                    return "Bed & Breakfast and 1 day Half Board";
                case "BB":
                    return "Bed & Breakfast";
                case "CA":
                    return "ADDITIONAL MEAL";
                case "FB":
                    return "Full Board";
                case "FI":
                    return "New Year Eve Dinner & Cotillion";
                case "GC":
                    return "Cancellation Fees";
                case "HB":
                    return "Half Board";
                case "HC":
                    return "Half Board (Dinner)";
                case "JB":
                    return "ALL INCLUSIVE W/O ALCOHOL";
                case "NS":
                    return "NO SHOW";
                case "OB":
                    return "Only Bed";
                // Three different codes map to the same "Only Bed" description.
                case "RO":
                    return "Only Bed";
                case "TI":
                    return "Only Bed";

                default:
                    return "Room Only";
            }
        }

        private string GetInfo(string total, string currency)
        {
            // Encodes "total|currency|supplierdeadline", with a fixed word in place of the date
            // that EncryptInfo writes.
            return EncryptDecryptData.Encode(total + "|" + currency + "|supplierdeadline");
        }


        private string get(test BookRequest)
        {
            // Overwrites both ids on the passed object and always returns "1".
            BookRequest.FileBookingId = "1";
            BookRequest.BookingId = "2";
            return BookRequest.FileBookingId;
        }

        #endregion

    }
}
