/*
 * Implements the IHotel search and price steps for the HotelsPro supplier. It builds a
 * query-string request, sends it through GetSupplierRS and turns the JSON reply into the engine's
 * response types. Search saves the raw reply under "HP/Search/RS_" plus the trace id, and
 * Search_Filter and Price later read that saved reply back. The fields _searchRequest and traceid
 * are set by Search or Price and read by GetSearchRQ and Search_Filter, so those helpers depend on
 * an entry point running first on the same instance.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using HotelBookingEngine;
using Core;
using Newtonsoft.Json;


namespace HotelSources
{
    public partial class HotelsPro : IHotel
    {
        /// <summary>
        /// Request of the latest Search or Price call; GetSearchRQ reads its rooms, dates, city
        /// codes and general info from here.
        /// </summary>
        private HotelSearchRQ _searchRequest = null;

        /// <summary>
        /// Key suffix for saved request and reply data and the id on every Audit entry; it stays
        /// empty until Search or Price assigns it.
        /// </summary>
        private string traceid = string.Empty;

        public HotelsPro()
        {
        }

        public void Search(HotelBookingEngine.HotelSearchRQ pSearchRequest, ref HotelBookingEngine.HotelSearchRS response)
        {
            try
            {
                // When getCredentials rejects the mapping, the audit entry below uses whatever
                // traceid an earlier call left, or an empty one.
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {
                    string searchRQ = string.Empty, searchRS = string.Empty;
                    int supplierCount=0,parseCount=0;
                    this._searchRequest = pSearchRequest;
                    traceid = _searchRequest.TraceId;

                    // An empty MealType means a fresh supplier call; any meal type instead
                    // re-parses the reply saved by the earlier search under this trace id, so the
                    // supplier is not contacted again.
                    if (string.IsNullOrEmpty(this._searchRequest.Request.MealType))
                    {
                        try
                        {
                            // generation of request
                            searchRQ = GetSearchRQ();
                            Audit.SaveXml("HP/Search/RQ_" + traceid, searchRQ, "json");
                        }
                        catch (Exception ex)
                        {
                            // After this failure searchRQ stays empty and the code still goes on
                            // to GetSupplierRS with it.
                            Audit.Add(traceid, EventType.SearchRQHotel.ToString(), "error while generating search request: Exception - " + ex.Message, ex.ToString(), "HotelsPro");
                        }

                        // supplier interation using generated request
                        if (GetSupplierRS(searchRQ, ref searchRS))
                        {
                            // The reply is saved before parsing, so it is kept even when
                            // GetSearchRS throws, and Search_Filter and Price can still read it.
                            try
                            {
                                // parsing the supplier returned response using common Search Response
                                Audit.SaveXml("HP/Search/RS_" + traceid, searchRS, "json");
                                // GetSearchRS fills the counts through ref, and the audit
                                // entry below records them.
                                GetSearchRS(searchRS, ref response, ref supplierCount, ref parseCount);
                                Audit.Add(traceid, EventType.SearchRQHotel.ToString(), "successfull supplier interation", string.Empty, HotelSource.HotelsPro.ToString(), true, searchRQ, searchRS, supplierCount, parseCount);
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, EventType.SearchRQHotel.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString(), "HotelsPro", false, searchRQ, "", 0, 0);
                            }
                        }
                        else
                            Audit.Add(traceid, EventType.SearchRQHotel.ToString(), "exception while supplier interation: Exception", string.Empty, "HotelsPro", false, searchRQ, searchRS, 0, 0);
                    }
                    else
                        this.Search_Filter(ref response);
                }
                else
                    Audit.Add(traceid, EventType.SearchRQHotel.ToString(), "Credentials Not Found", string.Empty, "HotelsPro");

            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.SearchRQHotel.ToString(), ex.Message, ex.ToString(), "HotelsPro");
            }

        }

        public void Search_Filter(ref HotelBookingEngine.HotelSearchRS response)
        {
            try
            {
                string searchRS = string.Empty;

                /* Retrieve the search RS for mealtype filter */
                try
                {
                    int supplierCount = 0, parseCount = 0;
                    // This depends on traceid already holding the id of the original search, as it
                    // does when Search calls this method; the counts are filled but not used.
                    searchRS = Audit.FetchHotelXml("HP/Search/RS_" + traceid, "json");
                    GetSearchRS(searchRS, ref response, ref supplierCount, ref parseCount);

                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.SearchRQHotel.ToString(), "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), HotelSource.HotelsPro.ToString(), false, Common.Serialize(this._searchRequest));
                }

            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.SearchRQHotel.ToString(), ex.Message, ex.ToString(), HotelSource.HotelsPro.ToString());
            }
        }

        /// <summary>
        /// Returns what GetRoomRS builds for HotelId from the search reply, or an empty string when
        /// credentials are missing or parsing fails.
        /// </summary>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            string parseResponse = string.Empty;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                string searchRQ = string.Empty, searchRS = string.Empty;
                this._searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;

                try
                {
                    searchRS = Audit.FetchHotelXml("HP/Search/RS_" + traceid, "json");
                    // A new request is built only when no saved reply exists; if the fetch throws,
                    // searchRQ stays empty.
                    if (searchRS == string.Empty)
                        searchRQ = GetSearchRQ();
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.PriceRQ.ToString(), "error while generating search request: Exception - " + ex.Message, ex.ToString(), "HotelsPro");
                }

                // Because of short-circuit evaluation, GetSupplierRS runs only when no saved reply
                // was found, and it fills searchRS through ref.
                if (searchRS != string.Empty || GetSupplierRS(searchRQ, ref searchRS))
                {
                    try
                    {
                        parseResponse = GetRoomRS(searchRS, HotelId);
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.HotelsPro.ToString(), parseResponse, "");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.PriceRQ.ToString(), "exception while parsing response: Exception - " + ex.Message, ex.ToString(), "HotelsPro", false, searchRQ, "", 0, 0);
                    }
                }
                else
                    Audit.Add(traceid, EventType.PriceRQ.ToString(), "exception while supplier interation", string.Empty, "HotelsPro", false, searchRQ, searchRS, 0, 0);
            }
            else
                Audit.Add(traceid, EventType.PriceRQ.ToString(), "Credentials Not Found", string.Empty, "HotelsPro", false, "", "", 0, 0);

            return parseResponse;

        }

        private string GetSearchRQ()
        {
            Request request = _searchRequest.Request;

            // A single hotel with no HotelsProHC code gets an empty request rather than a
            // destination search.
            if (request.HotelRef != null && !string.IsNullOrEmpty(request.HotelRef.HotelId))
                if (string.IsNullOrEmpty(request.HotelCity.HotelsProHC))
                    return string.Empty;

            StringBuilder sbSearchRQ = new StringBuilder();
            String parameters = String.Empty;

            // parameters: pax and age of child
            foreach (RoomStayCandidatesType roomGuest in request.Rooms)
            {
                // Each room after the first starts a new "&pax=" group. For example, rooms whose
                // PaxCode "10" counts are 2 and 1, where the first also has a PaxCode "8" entry
                // with Count 2 and Age "5,8", give "2,5,8&pax=1". First() throws when a room lacks
                // a PaxCode "10" entry, and Search logs that as a request error.
                parameters += (parameters != "" ? "&pax=" : "") + roomGuest.GuestCounts.Where(a => a.PaxCode == "10").First().Count.ToString();

                var guestChild = roomGuest.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();

                if (guestChild != null)
                {
                    // Takes the first Count values of the comma-separated Age string; fewer ages
                    // than Count throws an index error.
                    for (int i = 0; i <= Convert.ToInt32(guestChild.Count) - 1; i++)
                    {
                        parameters += ("," + guestChild.Age.Split(',')[i]);
                    }
                }

            }

            StringBuilder hpID = new StringBuilder();

            if (!string.IsNullOrEmpty(request.HotelCity.HotelsProHC))
            {
                // Trim runs first so commas behind spaces are also stripped, e.g. " ,123,456, "
                // becomes "123,456".
                hpID.Append(request.HotelCity.HotelsProHC.Trim().TrimStart(',').TrimEnd(','));
            }

            // A non-empty hotel code list sends hotel_code; otherwise only the first
            // comma-separated HotelsProCode is sent as destination_code.
            sbSearchRQ.Append("search/?pax=" + parameters + "&checkin=" + request.StayDateRange.Start.ToString("yyyy-MM-dd") + "&checkout=" + request.StayDateRange.End.ToString("yyyy-MM-dd") + ("&" + ((hpID.ToString() != "") ? ("hotel_code=" + hpID.ToString()) : ("destination_code=" + request.HotelCity.HotelsProCode.Split(',')[0]))) + "&client_nationality=" + _searchRequest.GeneralInfo.ClientNationality + "&currency=" + _searchRequest.GeneralInfo.RequestedCurrency);
            return sbSearchRQ.ToString();
        }
    }
}
