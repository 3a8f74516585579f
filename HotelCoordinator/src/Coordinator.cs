/*
 * Sends a hotel request to supplier adapters on thread-pool workers and merges what they return
 * into one XML string. ThreadSearch picks the mode from the echo token. For SEARCH it queues one
 * Search worker per agent-supplier mapping and hands each the shared response by ref. For PRICE it
 * reloads the hotel list that an earlier SEARCH saved under the trace id and queues one Price
 * worker per supplier listing of the same hotel name; each worker merges rooms into
 * roomRS_AllSupplier under a lock. Every worker signals its own AutoResetEvent, and the caller
 * waits up to 30 seconds before sorting, applying markup and serializing. CheckRates, Book and
 * Cancel each call one adapter chosen by numeric source id, and the first two apply markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using HotelBookingEngine;
using HotelSources;
using System.Web;
using System.Web.Hosting;
using Core;
using System.Xml;
using System.Threading;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;

namespace HotelCoordinator
{
    public class Coordinator
    {
        /// <summary>
        /// Output buffer returned by ThreadSearch. The PRICE path appends room XML. The SEARCH path
        /// appends the serialized response or, when no stays came back, is replaced by an error
        /// document.
        /// </summary>
        StringBuilder _sbCombineResult = new StringBuilder();
        /// <summary>
        /// One event per queued worker, indexed by the position carried in that worker's state
        /// array. Whichever ThreadSearch branch runs builds it fresh; it stays null when the echo
        /// token is neither SEARCH nor PRICE, and that skips the wait.
        /// </summary>
        AutoResetEvent[] _autoevent;
        /// <summary>
        /// Shared search result that every Search worker passes by ref to its adapter. ThreadSearch
        /// sets its header, filter and empty HotelStays list before any worker is queued.
        /// </summary>
        HotelSearchRS response = new HotelSearchRS();
        HotelSearchRS responseSupp = new HotelSearchRS();
        /// <summary>
        /// Set at the start of ThreadSearch. Workers read the HTTP context, trace id, city codes
        /// and currency from it. It is the same object as the request carried in each state array.
        /// </summary>
        HotelSearchRQ SearchRequest;
        /// <summary>
        /// Markup percentage, where 0 means none. ThreadSearch or CheckRates set it only when the
        /// request carries a usable first markup, so on a reused instance an earlier value stays in
        /// force. Book never sets it and only applies what is already here.
        /// </summary>
        decimal Markup = 0;

        /// <summary>
        /// Merged price result. Each header field comes from the first Price worker that supplies a
        /// non-empty value, and RoomTypes is rebuilt from roomTypeAll after each merge.
        /// </summary>
        HotelRoomRS roomRS_AllSupplier = new HotelRoomRS();
        /// <summary>
        /// Running list of every room from every Price worker. It is also the lock object that
        /// makes the merges into roomRS_AllSupplier run one at a time.
        /// </summary>
        List<RoomsType> roomTypeAll = new List<RoomsType>();

        /// <summary>
        /// Returns the combined XML for a SEARCH or PRICE request. It returns an empty string when
        /// the token matches neither or when an exception escapes, since the catch only logs.
        /// Results accumulate in the instance fields, so a second call on the same instance builds
        /// on the first.
        /// </summary>
        public string ThreadSearch(HotelSearchRQ pRequest)
        {
            try
            {
                SearchRequest = pRequest;
                // The first markup entry is used only when it is non-zero and the agent id is not
                // 1083; otherwise Markup keeps its current value. The workers read Markup, so it
                // is set before any of them is queued.
                if (SearchRequest.Markup != null && SearchRequest.Markup.Count > 0 && SearchRequest.Markup[0].MarkupPercentage != 0 && SearchRequest.Agent.AgentId != 1083)
                    Markup = SearchRequest.Markup[0].MarkupPercentage;

                // Token matching is case-insensitive through ToUpper. A null EchoToken throws
                // here, and the catch then makes the call return an empty string.
                if (pRequest.EchoToken.ToUpper() == "SEARCH")
                {
                    // The response echoes the token, uses the request's TraceId as its transaction
                    // identifier and is stamped with local time.
                    response.EchoToken = pRequest.EchoToken;
                    response.TransactionIdentifier = pRequest.TraceId;
                    response.TimeStamp = DateTime.Now;

                    // The filter strings start empty, so the amenity pass further down can split
                    // BasicAmenities even when no adapter fills it.
                    response.Filter = new Filter();

                    response.Filter.HotelRating = string.Empty;
                    response.Filter.BasicAmenities = string.Empty;
                    response.Filter.BedType = string.Empty;
                    response.Filter.Meals = string.Empty;
                    response.Filter.BedType = string.Empty;
                    response.Filter.Meals = string.Empty;

                    // Created before any worker is queued, so the list already exists when the
                    // adapters receive the response.
                    response.HotelStays = new List<HotelStay>();

                    // One unsignalled event per mapping. WaitHandle.WaitAll accepts at most 64
                    // handles, so the number of mappings has to stay within that.
                    _autoevent = new AutoResetEvent[pRequest.AgentSupplierMapping.Count];
                    for (int i = 0; i < pRequest.AgentSupplierMapping.Count; i++)
                    {
                        // State array read by Search: [0] is the supplier code, [1] the request
                        // and [2] the index of this worker's event.
                        object[] state ={ pRequest.AgentSupplierMapping[i].SupplierCode, pRequest, i };
                        _autoevent[i] = new AutoResetEvent(false);
                        // A worker may start before the loop ends, so its event is created on the
                        // line before it is queued.
                        ThreadPool.QueueUserWorkItem(new WaitCallback(Search), state);
                    }
                }
                else if (pRequest.EchoToken.ToUpper() == "PRICE")
                {
                    // Before the saved list is read, files in this folder that were last accessed
                    // before today's date are deleted, so only lists touched today remain.
                    FileInfo objFile;
                    string[] xmlFiles = Directory.GetFiles(HostingEnvironment.MapPath("~/StaticData/Temp/HotelXml/AllSupplier"));
                    foreach (string item in xmlFiles)
                    {
                        objFile = new FileInfo(item);
                        if (objFile.LastAccessTime.Date < DateTime.Now.Date)
                            objFile.Delete();
                    }

                    string hotelListXmlTemp = string.Empty;

        // Reads the list that the SEARCH branch saved under RS_ plus the trace id. A PRICE request
        // must therefore carry the same TraceId as the search that produced it.
        hotelListXmlTemp = Audit.FetchHotelXml("AllSupplier/RS_" + pRequest.TraceId, "");
            // The saved text is a serialized List<AllSupplier>. It is read back as
            // ArrayOfAllSupplier, the root name XmlSerializer gives such a list.
            SerializeDeserialize<ArrayOfAllSupplier> serializer = new SerializeDeserialize<ArrayOfAllSupplier>();
            ArrayOfAllSupplier Result = serializer.DeserializeData(hotelListXmlTemp);

                        // Finds the entry whose HotelCode equals the requested HotelId, takes its
                        // hotel name, and keeps every entry with exactly that name, matched
                        // case-sensitively. Example: entries (A1, "Sea View", 16) and (B7, "Sea
                        // View", 49) with HotelId A1 give two workers. If no entry has that code,
                        // First throws and the call returns an empty string.
                        var allHotelList = Result.AllSupplier.Where(x => x.HotelName == Result.AllSupplier.Where(o=> o.HotelCode == pRequest.Request.HotelRef.HotelId).First().HotelName ).ToList();
                        _autoevent = new AutoResetEvent[allHotelList.Count];
                        for (int i = 0; i < allHotelList.Count; i++)
                        {
                            // State array read by Price: [0] is the source id, [1] the request,
                            // [2] the event index and [3] that supplier's own hotel code.
                            object[] state ={ allHotelList[i].SourceId, pRequest, i, allHotelList[i].HotelCode };
                            _autoevent[i] = new AutoResetEvent(false);
                            ThreadPool.QueueUserWorkItem(new WaitCallback(Price), state);
                        }

                }


                // In both branches the caller blocks until every worker has signalled or 30
                // seconds have passed. On timeout it carries on with whatever the workers have
                // merged by then.
                if (!pRequest.Request.AllSupplier)
                {

                    if (_autoevent != null && _autoevent.Length > 0)
                        WaitHandle.WaitAll(_autoevent, new TimeSpan(0, 0, 30));
                }
                else
                {
                    if (_autoevent != null && _autoevent.Length > 0)
                    {
                        WaitHandle.WaitAll(_autoevent, new TimeSpan(0, 0, 30));
                    }

                }



                if (pRequest.EchoToken.ToUpper() == "PRICE")
                {
                    // Across suppliers, keeps the cheapest room for each pair of room type and
                    // cancellation policy, then orders by price. Example: the same room type and
                    // policy at 120 from one supplier and 110 from another leaves only the 110
                    // room. Each worker has already removed duplicates within its own result by
                    // room type, board basis and offer.
                    roomRS_AllSupplier.RoomTypes = roomRS_AllSupplier.RoomTypes.OrderBy(p => p.TotalPrice).GroupBy(o => new { o.RoomType, o.CnxPolicy }).Select(s => s.First()).OrderBy(x => x.TotalPrice).ToList().ToArray();

                    XmlDocument xmlRoomRS_AllSupplier = new XmlDocument();
                    // The serialized result is loaded into an XmlDocument and its OuterXml
                    // appended. If the serializer output is not well-formed, LoadXml throws into
                    // the outer catch.
                    xmlRoomRS_AllSupplier.LoadXml(Common.Serialize<HotelRoomRS>(roomRS_AllSupplier));
                   

                    // For PRICE this is the only content appended, so the return value is this
                    // room document or empty.
                    _sbCombineResult.Append(xmlRoomRS_AllSupplier.OuterXml);
                }





                if (pRequest.EchoToken.ToUpper() == "SEARCH")
                {
                    // With no stays, the error branch below replaces the buffer instead of
                    // appending to it.
                    if (response.HotelStays.Count > 0)
                    {

                        // OriginalAmount keeps the supplier price before markup, and an empty star
                        // rating becomes "0". The Select changes the existing HotelStay objects in
                        // place, and ToList forces it to run.
                        response.HotelStays = response.HotelStays.ToList().Select(c => { c.OriginalAmount = c.TotalAmount; c.BasicPropertyInfo.StarRating = string.IsNullOrEmpty(c.BasicPropertyInfo.StarRating) ? "0" : c.BasicPropertyInfo.StarRating; return c; }).ToList();

                        // Adds Markup percent to each total, rounds to two places and records the
                        // percentage as text. Example: 200 with Markup 10 gives 200 + 200 × 10 /
                        // 100 = 220.00 and MarkupRule "10".
                        if(Markup!=0)
                        response.HotelStays = response.HotelStays.Select(c => { c.TotalAmount = Math.Round(c.TotalAmount + (c.TotalAmount) * Markup / 100, 2); c.MarkupRule = Convert.ToString(Markup);  return c; }).ToList();

                        // The saved list holds only code, name and source id per stay. That is all
                        // the PRICE branch needs to find the same hotel at other suppliers.
                        List<AllSupplier> xmldataList = new List<AllSupplier>();
                        foreach (var item in response.HotelStays)
                        {
                            AllSupplier hsp = new AllSupplier();
                            hsp.HotelCode = item.BasicPropertyInfo.HotelCode;
                            hsp.HotelName = item.BasicPropertyInfo.HotelName;
                            hsp.SourceId = item.SourceId;
                            xmldataList.Add(hsp);
                        }

                        // Saved before stays are collapsed by hotel name below. The list therefore
                        // keeps every supplier's entry for a hotel even when the response shows
                        // only the cheapest one.
                        Audit.SaveXml("AllSupplier/RS_" + pRequest.TraceId, Common.Serialize<List<AllSupplier>>(xmldataList));



                        List<HotelStay> sortedStays;
                        // With AllSupplier set, every stay is kept. Otherwise stays are grouped by
                        // lower-cased, trimmed hotel name and the cheapest of each is kept. Both
                        // orderings then put stays with pictures first and sort by total within
                        // each part. Example: "Grand Inn " at 300 and "grand inn" at 280 collapse
                        // to the 280 stay.
                        if (pRequest.Request.AllSupplier)
                            sortedStays = response.HotelStays.OrderBy(m => (string.IsNullOrEmpty(m.BasicPropertyInfo.HotelPictures) ? 1 : 0)).ThenBy(p => p.TotalAmount).ToList();
                        else
                            sortedStays = response.HotelStays.OrderBy(p => p.TotalAmount).GroupBy(o => o.BasicPropertyInfo.HotelName.ToLower().Trim()).Select(s => s.First()).OrderBy(m => (string.IsNullOrEmpty(m.BasicPropertyInfo.HotelPictures) ? 1 : 0)).ThenBy(p => p.TotalAmount).ToList();

                        // The sorted list replaces the stays only when the ordering produced
                        // entries.
                        if (sortedStays != null && sortedStays.Count() > 0)
                            response.HotelStays = sortedStays;


                        // Distinct facility strings across the stays, each a comma-separated list.
                        // Nulls and empties are kept here and skipped in the check below.
                        var allHFacilityApply = response.HotelStays.Select(o => o.BasicPropertyInfo.HotelFacility).Distinct().ToList();
                        // An empty filter splits into one empty entry. That entry matches only a
                        // facility string that itself has an empty item.
                        var allHFilterList = response.Filter.BasicAmenities.Split(',').AsEnumerable().Distinct().ToList();

                        string allHFApply = string.Empty;

                        // Keeps only amenities that appear in at least one stay's facilities,
                        // matched as whole comma-separated items and kept in filter order.
                        // Example: filter "Pool,Gym,Spa" with facilities "Pool,Wifi" and "Gym"
                        // gives "Pool,Gym".
                        foreach (var hfilter in allHFilterList)
                        {
                            var checkIFExist = allHFacilityApply.Where(o => !string.IsNullOrEmpty(o) && o.Split(',').Contains(hfilter)).ToList();
                            if (checkIFExist.Count > 0)
                                allHFApply = allHFApply + (string.IsNullOrEmpty(allHFApply) ? hfilter : "," + hfilter);
                        }

                        // From here the filter lists only amenities that some returned hotel
                        // actually has.
                        response.Filter.BasicAmenities = allHFApply;

                        // The response is labelled with the requested currency; no amounts are
                        // converted in this method.
                        response.Currency = pRequest.GeneralInfo.RequestedCurrency;
                        _sbCombineResult.Append(Common.Serialize<HotelSearchRS>(response));
                    }
                    else
                    {
                        // A new builder discards anything appended earlier on this instance before
                        // the error document is added.
                        _sbCombineResult = new StringBuilder();
                        _sbCombineResult.Append(Audit.SerializeError("No Record Found!", pRequest.TraceId));
                    }
                }


                // A separate thread runs the file cleanup under the request's HttpContext. It is
                // not joined, so ThreadSearch returns without waiting for it. As a background
                // thread it does not keep the process alive.
                Thread t = new Thread(() => { HttpContext.Current = SearchRequest.context; HotelBookingEngine.DeleteFile.DeleteFiles(); });
                t.Start();
                t.IsBackground = true;
            }
            catch (Exception ex)
            {
                // Any exception outside the workers is logged under the trace id, and the buffer's
                // current content is still returned.
                Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString());
            }
            return _sbCombineResult.ToString();
        }

        /// <summary>
        /// Thread-pool worker for one supplier code. When the city has a code for that supplier, it
        /// runs that adapter's Search against the shared response. It logs adapter errors per
        /// supplier, then signals its event so the waiting caller can continue before the timeout.
        /// </summary>
        void Search(object pSearchData)
        {
            object[] item = (object[])pSearchData;
            try
            {
                // Thread-pool threads do not inherit the request's HttpContext, so it is copied
                // from the request before any adapter runs.
                HttpContext.Current = SearchRequest.context;
                // Supplier codes are matched case-insensitively. An unknown code is logged by the
                // default case.
                switch (item[0].ToString().ToUpper())
                {
                    case "MIK":
                        try
                        {
                            Lanvano lanvano = new Lanvano();
                            // This supplier is searched only when the city has its code and the
                            // start date minus three days is later than today. Example: with today
                            // the 10th, a stay starting on the 14th passes (11th > 10th), and one
                            // starting on the 13th does not.
                            if (SearchRequest.Request.StayDateRange.Start.AddDays(-3) > DateTime.Now.Date && !string.IsNullOrEmpty(SearchRequest.Request.HotelCity.LanvanoCode))
                                lanvano.Search((HotelSearchRQ)item[1], ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Lanvano");
                        }
                        break;
                    case "DOW":
                        // Every case has the same shape. The city's code for that supplier gates
                        // the call, and an adapter failure is caught and logged with the supplier
                        // name, so the worker still reaches Set.
                        try
                        {
                            DOTW DOTW = new DOTW();
                            if (!string.IsNullOrEmpty(SearchRequest.Request.HotelCity.DOTWCode))
                                DOTW.Search((HotelSearchRQ)item[1], ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "DOTW");

                        }
                        break;
                    case "TOT":
                        try
                        {
                            TotalStay TotalStay = new TotalStay();
                            if (!string.IsNullOrEmpty(SearchRequest.Request.HotelCity.TotalStayCode))
                                TotalStay.Search((HotelSearchRQ)item[1], ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "TotalStay");

                        }
                        break;

                    case "ASA":
                        try
                        {
                            ASA ASA = new ASA();
                            if (!string.IsNullOrEmpty(SearchRequest.Request.HotelCity.ASACode))
                                ASA.Search((HotelSearchRQ)item[1], ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "ASA");

                        }
                        break;


                    case "RHK":
                        try
                        {
                            RateHawk RateHawk = new RateHawk();
                            // SearchRequest and item[1] are the same object, assigned together in
                            // ThreadSearch. Cases that pass one or the other therefore send the
                            // same request.
                            if (!string.IsNullOrEmpty(SearchRequest.Request.HotelCity.RateHawkCode))
                                RateHawk.Search(SearchRequest, ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "RateHawk");

                        }
                        break;
                    case "OLM":
                        try
                        {
                            Olympia Olympia = new Olympia();
                            if (!string.IsNullOrEmpty(SearchRequest.Request.HotelCity.OlympiaCode))
                                Olympia.Search(SearchRequest, ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Olympia");

                        }
                        break;
                    case "DRN":
                        try
                        {
                            Lantenix Lantenix = new Lantenix();
                            // This supplier is also gated on the city's country name equalling the
                            // literal shown.
                            if (!string.IsNullOrEmpty(SearchRequest.Request.HotelCity.LantenixCode) && SearchRequest.Request.HotelCity.CountryName == "United Arab Emirates")
                                Lantenix.Search(SearchRequest, ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Lantenix");

                        }
                        break;
                    case "PRO":
                        try
                        {
                            HotelsPro HotelsPro = new HotelsPro();
                            if (!string.IsNullOrEmpty(SearchRequest.Request.HotelCity.HotelsProCode))
                                HotelsPro.Search(SearchRequest, ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "HotelsPro");

                        }
                        break;
                    case "WBS":
                        try
                        {
                            WebbedsSunHotels WebbedsSunHotels = new WebbedsSunHotels();
                            if (!string.IsNullOrEmpty(SearchRequest.Request.HotelCity.WebbedsSunHotelsCode))
                                WebbedsSunHotels.Search(SearchRequest, ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels");

                        }
                        break;
                    case "STU":
                        try
                        {
                            Stuba Stuba = new Stuba();
                            if (!string.IsNullOrEmpty(SearchRequest.Request.HotelCity.StubaCode))
                                Stuba.Search((HotelSearchRQ)item[1], ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Stuba");

                        }
                        break;
                    case "TBO":
                        try
                        {
                            TBO TBO = new TBO();
                            if (!string.IsNullOrEmpty(SearchRequest.Request.HotelCity.TBOCode))
                                TBO.Search((HotelSearchRQ)item[1], ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "TBO");

                        }
                        break;
                    case "UTR":
                        try
                        {
                            YouTravel YouTravel = new YouTravel();
                            if (!string.IsNullOrEmpty(SearchRequest.Request.HotelCity.YouTravelCode))
                                YouTravel.Search((HotelSearchRQ)item[1], ref response);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "YouTravel");

                        }
                        break;
                    // An unknown code is logged together with the serialized request, and the
                    // worker still goes on to signal its event.
                    default:
                        Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), "No Supplier Found " + item[0].ToString().ToUpper(), Common.Serialize<HotelSearchRQ>((HotelSearchRQ)item[1]));
                        break;
                }
                // Set is reached only when the switch completes. An exception outside the per-case
                // catches goes to the outer catch without signalling, and the caller then waits
                // out the full 30 seconds.
                _autoevent[(int)item[2]].Set();
            }
            catch (Exception ex)
            {
                // Logged without a supplier name, because the failure happened outside any one
                // adapter's try.
                Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString());
            }
            finally { }
        }

        /// <summary>
        /// A copy of the request whose HotelRef is the supplier's own hotel code, for the adapters
        /// whose Price reads the hotel from the request; the other suppliers' threads keep reading
        /// the request as it is.
        /// </summary>
        static HotelSearchRQ OwnHotelRequest(HotelSearchRQ request, string hotelCode)
        {
            // MemberwiseClone is protected on object, so it is called through reflection. It gives
            // a shallow copy in which every other member still refers to the original objects.
            MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);
            HotelSearchRQ own = (HotelSearchRQ)clone.Invoke(request, null);
            // The Request and HotelRef levels are cloned as well, so setting HotelId below does
            // not reach the request that the other Price threads share.
            own.Request = (Request)clone.Invoke(request.Request, null);
            own.Request.HotelRef = (HotelRefType)clone.Invoke(request.Request.HotelRef, null);
            own.Request.HotelRef.HotelId = hotelCode;
            return own;
        }

        /// <summary>
        /// Thread-pool worker for one supplier listing of the chosen hotel. It fetches that
        /// supplier's room XML for its own hotel code and keeps the cheapest room per room type,
        /// board basis and offer. It then applies markup and merges the result into
        /// roomRS_AllSupplier under the roomTypeAll lock before signalling its event.
        /// </summary>
        void Price(object pSearchData)
        {
            string xmlResult = string.Empty;
            object[] item = (object[])pSearchData;
            try
            {
                HttpContext.Current = SearchRequest.context;
                // Matches the source id exactly, without ToUpper. Each case accepts either a
                // letter code or a numeric id.
                switch (item[0].ToString())
                {
                    // In most cases the adapter is built outside the try, so only failures of the
                    // Price call are logged under the supplier name.
                    case "MIK":
                    case "1":
                        Lanvano lanvano = new Lanvano();
                        try
                        {
                            // item[3] is this supplier's own hotel code from the saved list. An
                            // empty code skips the call, which leaves xmlResult empty and skips
                            // the merge.
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = lanvano.Price((HotelSearchRQ)item[1], item[3].ToString());
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Lanvano");

                        }
                        break;
                    case "DOW":
                    case "16":
                        DOTW DOTW = new DOTW();
                        try
                        {
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = DOTW.Price((HotelSearchRQ)item[1], item[3].ToString());
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "DOTW");

                        }
                        break;
                    case "TOT":
                    case "39":
                        TotalStay TotalStay = new TotalStay();
                        try
                        {
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = TotalStay.Price((HotelSearchRQ)item[1], item[3].ToString());
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "TotalStay");

                        }
                        break;

                    case "ASA":
                    case "5":
                        ASA ASA = new ASA();
                        try
                        {
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = ASA.Price((HotelSearchRQ)item[1], item[3].ToString());
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "ASA");

                        }
                        break;
                    case "RHK":
                    case "63":
                        RateHawk RateHawk = new RateHawk();
                        try
                        {

                            // This case passes the shared request and the hotel code separately.
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = RateHawk.Price(SearchRequest, item[3].ToString());
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "RateHawk");

                        }
                        break;
                    case "WBS":
                    case "27":
                        WebbedsSunHotels WebbedsSunHotels = new WebbedsSunHotels();
                        try
                        {
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = WebbedsSunHotels.Price((HotelSearchRQ)item[1], item[3].ToString());
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels");

                        }
                        break;
                    case "OLM":
                    case "51":
                        Olympia Olympia = new Olympia();
                        try
                        {
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = Olympia.Price(SearchRequest, item[3].ToString());
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Olympia");

                        }
                        break;
                    case "DRN":
                    case "93":
                        try
                        {
                            Lantenix Lantenix = new Lantenix();
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = Lantenix.Price(SearchRequest, item[3].ToString());
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Lantenix");

                        }
                        break;
                    case "PRO":
                    case "45":
                        HotelsPro HotelsPro = new HotelsPro();
                        try
                        {
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = HotelsPro.Price((HotelSearchRQ)item[1], item[3].ToString());
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "HotelsPro");

                        }
                        break;
                    case "STU":
                    case "49":
                        Stuba Stuba = new Stuba();
                        try
                        {
                            // Its Price takes the hotel from the HotelRef of its own copy of the request.
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = Stuba.Price(OwnHotelRequest((HotelSearchRQ)item[1], item[3].ToString()));
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Stuba");

                        }
                        break;
                    case "TBO":
                    case "48":
                        TBO TBO = new TBO();
                        try
                        {
                            // Its Price takes the hotel from the HotelRef of its own copy of the request.
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = TBO.Price(OwnHotelRequest((HotelSearchRQ)item[1], item[3].ToString()));
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "TBO");

                        }
                        break;
                    case "UTR":
                    case "17":
                        YouTravel YouTravel = new YouTravel();
                        try
                        {
                            // Its Price takes the hotel from the HotelRef of its own copy of the request.
                            if (!string.IsNullOrEmpty(item[3].ToString()))
                                xmlResult = YouTravel.Price(OwnHotelRequest((HotelSearchRQ)item[1], item[3].ToString()));
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "YouTravel");

                        }
                        break;
                    default:
                        Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), "No Supplier Found " + item[0].ToString().ToUpper(), Common.Serialize<HotelSearchRQ>(SearchRequest));
                        break;

                }
                // Nothing is merged when the adapter returned nothing or failed, but the event is
                // still set below.
                if (!string.IsNullOrEmpty(xmlResult))
                {
                    XmlDocument xmldata = new XmlDocument();
                    // The room XML is deserialized so that prices can be adjusted. Its currency is
                    // set to the requested one without converting any amounts.
                    HotelRoomRS rr = Common.Deserialize<HotelRoomRS>(xmlResult);
                    rr.Currency = SearchRequest.GeneralInfo.RequestedCurrency;
                    // Within this supplier, keeps the cheapest room for each room type, board
                    // basis and offer. Example: two Double rooms on the same board with no offer,
                    // at 95 and 90, leave the 90 room.
                    var rooms = rr.RoomTypes.OrderBy(p => p.TotalPrice).GroupBy(r => new { r.RoomType, r.BoardBasis, r.Offer }).Select(y => y.First()).ToArray();
                    // Repeats the agent id 1083 check that was made when Markup was set.
                    if (Markup != 0 && SearchRequest.Agent.AgentId!=1083)
                    {
                        if (rooms != null && rooms.Count() > 0)
                        {
                            // The rooms are changed in place and collected into a new array, which
                            // then replaces rooms.
                            List<RoomsType> newRoomList = new List<RoomsType>();
                            foreach (RoomsType tmpData in rooms)
                            {
                                // OriginalAmount is the pre-markup price rounded to a whole
                                // number, while the new price keeps two decimals. Example: 150.50
                                // with Markup 10 gives OriginalAmount 150 (Math.Round rounds
                                // halves to even) and TotalPrice 165.55.
                                tmpData.OriginalAmount = Math.Round(tmpData.TotalPrice);
                                tmpData.TotalPrice = Math.Round(tmpData.TotalPrice + (tmpData.TotalPrice) * Markup / 100, 2);
                                // Penalties are marked up only when CheckCNX is false and a
                                // penalty list exists. Only penalties whose basis is
                                // ChargeableRateInfo get the percentage added; all others keep
                                // their amount.
                                if (!tmpData.CheckCNX && tmpData.CancelPolicies != null && tmpData.CancelPolicies.CancelPenalties != null && tmpData.CancelPolicies.CancelPenalties.Count() > 0)
                                {
                                    for (int j = 0; j <= tmpData.CancelPolicies.CancelPenalties.Count() - 1; j++)
                                    {
                                        // Example: a ChargeableRateInfo penalty of 80 with Markup
                                        // 10 becomes 88.00.
                                        if (tmpData.CancelPolicies.CancelPenalties[j].AmountPercent.BasisType == AmountPercentTypeBasisType.ChargeableRateInfo)
                                        {
                                            tmpData.CancelPolicies.CancelPenalties[j].AmountPercent.Amount = Math.Round(tmpData.CancelPolicies.CancelPenalties[j].AmountPercent.Amount + (tmpData.CancelPolicies.CancelPenalties[j].AmountPercent.Amount) * Markup / 100, 2);
                                        }
                                    }
                                }

                                newRoomList.Add(tmpData);
                            }
                            rooms = newRoomList.ToArray();
                        }
                    }
                    // The marked-up array replaces the supplier's list, and this is what gets
                    // merged.
                    rr.RoomTypes = rooms;

                    // The workers merge one at a time.
                    lock (roomTypeAll)
                    {
                            // Each header field takes the first non-empty value any worker
                            // supplies. With several suppliers, which value wins depends on which
                            // worker reached the lock first.
                            if (string.IsNullOrEmpty(roomRS_AllSupplier.Address))
                                roomRS_AllSupplier.Address = rr.Address;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.CheckInTime))
                                roomRS_AllSupplier.CheckInTime = rr.CheckInTime;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.CheckOutTime))
                                roomRS_AllSupplier.CheckOutTime = rr.CheckOutTime;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.CityName))
                                roomRS_AllSupplier.CityName = rr.CityName;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.CountryCode))
                                roomRS_AllSupplier.CountryCode = rr.CountryCode;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.CountryName))
                                roomRS_AllSupplier.CountryName = rr.CountryName;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.Currency))
                                roomRS_AllSupplier.Currency = rr.Currency;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.EchoToken))
                                roomRS_AllSupplier.EchoToken = rr.EchoToken;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.Email))
                                roomRS_AllSupplier.Email = rr.Email;

                            // Facilities and Images are taken only while the shared value is null
                            // and the supplier's value has entries.
                            if (roomRS_AllSupplier.Facilities == null && rr.Facilities.Count>0)
                                roomRS_AllSupplier.Facilities = rr.Facilities;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.FaxNo))
                                roomRS_AllSupplier.FaxNo = rr.FaxNo;

                            // The numeric fields use 0, and TimeStamp uses DateTime.MinValue, to
                            // mean not yet set.
                            if (roomRS_AllSupplier.GTCityId == 0 && rr.GTCityId != 0)
                                roomRS_AllSupplier.GTCityId = rr.GTCityId;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.HotelAmenities))
                                roomRS_AllSupplier.HotelAmenities = rr.HotelAmenities;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.HotelCode))
                                roomRS_AllSupplier.HotelCode = rr.HotelCode;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.HotelDescription))
                                roomRS_AllSupplier.HotelDescription = rr.HotelDescription;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.HotelName))
                                roomRS_AllSupplier.HotelName = rr.HotelName;

                            if (roomRS_AllSupplier.Images == null && rr.Images != null && rr.Images.Count() > 0)
                                roomRS_AllSupplier.Images = rr.Images;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.Latitude))
                                roomRS_AllSupplier.Latitude = rr.Latitude;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.Longitude))
                                roomRS_AllSupplier.Longitude = rr.Longitude;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.PhoneNo))
                                roomRS_AllSupplier.PhoneNo = rr.PhoneNo;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.PostCode))
                                roomRS_AllSupplier.PostCode = rr.PostCode;

                            // Rooms from every supplier are appended, and RoomTypes is rebuilt as
                            // an array after each merge. ThreadSearch removes duplicates across
                            // suppliers once the wait ends.
                            foreach (RoomsType rt in rr.RoomTypes)
                            {
                                roomTypeAll.Add(rt);
                            }
                            roomRS_AllSupplier.RoomTypes = roomTypeAll.ToArray();

                            if (roomRS_AllSupplier.SourceId == 0)
                                roomRS_AllSupplier.SourceId = rr.SourceId;                

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.StarRating))
                                roomRS_AllSupplier.StarRating = rr.StarRating;

                            if (roomRS_AllSupplier.TimeStamp == DateTime.MinValue)
                                roomRS_AllSupplier.TimeStamp = rr.TimeStamp;

                            if (string.IsNullOrEmpty(roomRS_AllSupplier.TransactionIdentifier))
                                roomRS_AllSupplier.TransactionIdentifier = rr.TransactionIdentifier;

                            if (roomRS_AllSupplier.Version == 0)
                                roomRS_AllSupplier.Version = rr.Version;                        
                    }

                }


                // Signals this worker's slot so that WaitAll can return once every worker is done.
                _autoevent[(int)item[2]].Set();
           }
            catch (Exception ex)
            {
                // An exception here skips the Set above, so the caller waits out its 30-second
                // limit.
                Audit.Add(SearchRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString());
            }
            finally { }
        }

        /// <summary>
        /// Checks rates with the supplier chosen by the numeric source id.
        /// </summary>
        public string CheckRates(CheckRatesRQ pRequest)
        {
            // Calls one adapter's CheckRates, chosen by numeric source id. It then marks up the
            // total and the ChargeableRateInfo penalties and returns the re-serialized response. A
            // source id with no case is logged and leaves xmlResult empty.
            string xmlResult = string.Empty; ;
            switch (pRequest.Accommodation.SourceId.ToString())
            {
                // Each case calls one adapter and logs its failure with the supplier name. Ids
                // "1", "5", "63", "93" and "45" have no case here and fall to the default.
                case "16":
                    DOTW DOTW = new DOTW();
                    try
                    {
                        xmlResult = DOTW.CheckRates(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "DOTW");

                    }
                    break;
                case "39":
                    TotalStay TotalStay = new TotalStay();
                    try
                    {
                        xmlResult = TotalStay.CheckRates(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "TotalStay");

                    }
                    break;
                case "51":
                    Olympia Olympia = new Olympia();
                    try
                    {
                        xmlResult = Olympia.CheckRates(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Olympia");

                    }
                    break;
                case "27":
                    WebbedsSunHotels WebbedsSunHotels = new WebbedsSunHotels();
                    try
                    {
                        xmlResult = WebbedsSunHotels.CheckRates(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels");

                    }
                    break;
                case "49":
                    Stuba Stuba = new Stuba();
                    try
                    {
                        xmlResult = Stuba.CheckRates(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Stuba");

                    }
                    break;
                case "48":
                    TBO TBO = new TBO();
                    try
                    {
                        xmlResult = TBO.CheckRates(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "TBO");

                    }
                    break;
                case "17":
                    YouTravel YouTravel = new YouTravel();
                    try
                    {
                        xmlResult = YouTravel.CheckRates(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "YouTravel");

                    }
                    break;
                default:
                    Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), "No Supplier Found " + pRequest.Accommodation.SourceId, Common.Serialize<CheckRatesRQ>(pRequest));
                    break;
            }

            // Markup is read only after the adapter call. When the request has no usable markup,
            // the instance keeps any earlier value.
            if (pRequest.Markup != null && pRequest.Markup.Count > 0 && pRequest.Markup[0].MarkupPercentage != 0 && pRequest.Agent.AgentId != 1083)
                Markup = pRequest.Markup[0].MarkupPercentage;

            // No try surrounds this part, so a failure to deserialize, assign the currency or
            // parse the amount propagates to the caller.
            CheckRatesRS responseCheckRates = Common.Deserialize<CheckRatesRS>(xmlResult);
                responseCheckRates.Currency = pRequest.GeneralInfo.RequestedCurrency;
                    if (Markup != 0)
                    {
                        if (responseCheckRates != null)
                        {
                            // TotalAmount is text. A non-empty value is parsed as a decimal,
                            // marked up, rounded to two places and written back. Example: "250"
                            // with Markup 8 becomes 270.
                            if (responseCheckRates.TotalAmount != "")
                                responseCheckRates.TotalAmount = Math.Round(Convert.ToDecimal(responseCheckRates.TotalAmount) + (Convert.ToDecimal(responseCheckRates.TotalAmount)) * Markup / 100, 2).ToString();

                            if (responseCheckRates.CancelPolicies != null && responseCheckRates.CancelPolicies.CancelPenalties != null && responseCheckRates.CancelPolicies.CancelPenalties.Count() > 0)
                            {
                                for (int j = 0; j <= responseCheckRates.CancelPolicies.CancelPenalties.Count() - 1; j++)
                                {
                                    if (responseCheckRates.CancelPolicies.CancelPenalties[j].AmountPercent.BasisType == AmountPercentTypeBasisType.ChargeableRateInfo)
                                    {
                                        responseCheckRates.CancelPolicies.CancelPenalties[j].AmountPercent.Amount = Math.Round(responseCheckRates.CancelPolicies.CancelPenalties[j].AmountPercent.Amount + (responseCheckRates.CancelPolicies.CancelPenalties[j].AmountPercent.Amount) * Markup / 100, 2);
                                    }
                                }
                            }
                        }
                    }

                    // The adjusted object is serialized back, so the caller receives the marked-up
                    // XML rather than the adapter's.
                    xmlResult = Common.Serialize<CheckRatesRS>(responseCheckRates);
            return xmlResult;
        }

        /// <summary>
        /// Books through one adapter chosen by numeric source id, then sets the requested currency
        /// and marks up ChargeableRateInfo cancellation penalties. The booking total is left as the
        /// adapter returned it.
        /// </summary>
        public string Book(HotelBookRQ pRequest)
        {
            string xmlResult = string.Empty; ;
            // The cases here are the CheckRates ones plus "1", "5", "63" and "93".
            switch (Convert.ToString(pRequest.Accommodation.SourceId))
            {
                case "1":
                    Lanvano lanvano = new Lanvano();
                    try
                    {
                        xmlResult = lanvano.Book(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Lanvano");

                    }
                    break;
                case "5":
                    ASA ASA = new ASA();
                    try
                    {
                        xmlResult = ASA.Book(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "ASA");

                    }
                    break;
                case "16":
                    DOTW DOTW = new DOTW();
                    try
                    {
                        xmlResult = DOTW.Book(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "DOTW");

                    }
                    break;

                case "39":
                    TotalStay TotalStay = new TotalStay();
                    try
                    {
                        xmlResult = TotalStay.Book(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "TotalStay");

                    }
                    break;

                case "27":
                    WebbedsSunHotels WebbedsSunHotels = new WebbedsSunHotels();
                    try
                    {
                        xmlResult = WebbedsSunHotels.Book(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels");

                    }
                    break;
                case "63":
                    RateHawk RateHawk = new RateHawk();
                    try
                    {
                        xmlResult = RateHawk.Book(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "RateHawk");

                    }
                    break;
                case "51":
                    Olympia Olympia = new Olympia();
                    try
                    {
                        xmlResult = Olympia.Book(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Olympia");

                    }
                    break;
                case "93":
                    Lantenix Lantenix = new Lantenix();
                    try
                    {
                        xmlResult = Lantenix.Book(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Lantenix");

                    }
                    break;
                case "49":
                    Stuba Stuba = new Stuba();
                    try
                    {
                        xmlResult = Stuba.Book(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Stuba");

                    }
                    break;
                case "48":
                    TBO TBO = new TBO();
                    try
                    {
                        xmlResult = TBO.Book(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "TBO");

                    }
                    break;
                case "17":
                    YouTravel YouTravel = new YouTravel();
                    try
                    {
                        xmlResult = YouTravel.Book(pRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "YouTravel");

                    }
                    break;
                default:
                    Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), "No Supplier Found " + pRequest.Accommodation.SourceId, Common.Serialize<HotelBookRQ>(pRequest));
                    break;
            }

            try
            {
                // Any failure while deserializing or marking up is logged under
                // BookingMarkupError, and xmlResult is returned as the adapter gave it. A null
                // result is also returned unchanged.
                HotelBookRS responseBooking = Common.Deserialize<HotelBookRS>(xmlResult);
                if (responseBooking != null)
                {
                    responseBooking.Currency = pRequest.GeneralInfo.RequestedCurrency;
                    // Uses the instance's Markup, which only ThreadSearch or CheckRates set. On a
                    // fresh instance it is 0 and no penalty changes.
                    if (Markup != 0)
                    {
                        if (responseBooking.CancelPolicies != null && responseBooking.CancelPolicies.CancelPenalties != null && responseBooking.CancelPolicies.CancelPenalties.Count() > 0)
                        {
                            for (int j = 0; j <= responseBooking.CancelPolicies.CancelPenalties.Count() - 1; j++)
                            {
                                if (responseBooking.CancelPolicies.CancelPenalties[j].AmountPercent.BasisType == AmountPercentTypeBasisType.ChargeableRateInfo)
                                    responseBooking.CancelPolicies.CancelPenalties[j].AmountPercent.Amount = Math.Round(responseBooking.CancelPolicies.CancelPenalties[j].AmountPercent.Amount + (responseBooking.CancelPolicies.CancelPenalties[j].AmountPercent.Amount) * Markup / 100, 2);
                            }
                        }
                    }
                    // Only a response that deserialized successfully is re-serialized with the
                    // currency and penalty changes.
                    xmlResult = Common.Serialize<HotelBookRS>(responseBooking);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(pRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "BookingMarkupError");

            }
            return xmlResult;
        }

        /// <summary>
        /// Passes the cancel request to one adapter chosen by numeric source id and returns its
        /// text unchanged, with no markup or currency handling.
        /// </summary>
        public string Cancel(HotelCancelRQRS CancelRequest)
        {
            string xmlResult = string.Empty; ;
            // The same source ids are handled here as in Book.
            switch (Convert.ToString(CancelRequest.SourceId))
            {
                case "1":
                    Lanvano lanvano = new Lanvano();
                    try
                    {
                        xmlResult = lanvano.CancelBookingRQRS(CancelRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Lanvano");

                    }
                    break;
                case "16":
                    DOTW DOTW = new DOTW();
                    try
                    {
                        xmlResult = DOTW.CancelBookingRQRS(CancelRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "DOTW");

                    }
                    break;
                case "39":
                    TotalStay TotalStay = new TotalStay();
                    try
                    {
                        xmlResult = TotalStay.CancelBookingRQRS(CancelRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "TotalStay");

                    }
                    break;

                case "5":
                    ASA ASA = new ASA();
                    try
                    {
                        xmlResult = ASA.CancelBookingRQRS(CancelRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "ASA");

                    }
                    break;
                case "63":
                    RateHawk RateHawk = new RateHawk();
                    try
                    {
                        xmlResult = RateHawk.CancelBookingRQRS(CancelRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "RateHawk");

                    }
                    break;
                case "51":
                    Olympia Olympia = new Olympia();
                    try
                    {
                        xmlResult = Olympia.CancelBookingRQRS(CancelRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Olympia");

                    }
                    break;
                case "27":
                    WebbedsSunHotels WebbedsSunHotels = new WebbedsSunHotels();
                    try
                    {
                        xmlResult = WebbedsSunHotels.CancelBookingRQRS(CancelRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "WebbedsSunHotels");

                    }
                    break;
                case "93":
                    Lantenix Lantenix = new Lantenix();
                    try
                    {
                        xmlResult = Lantenix.CancelBookingRQRS(CancelRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Lantenix");

                    }
                    break;
                case "49":
                    Stuba Stuba = new Stuba();
                    try
                    {
                        xmlResult = Stuba.CancelBookingRQRS(CancelRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "Stuba");

                    }
                    break;
                case "48":
                    TBO TBO = new TBO();
                    try
                    {
                        xmlResult = TBO.CancelBookingRQRS(CancelRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "TBO");

                    }
                    break;
                case "17":
                    YouTravel YouTravel = new YouTravel();
                    try
                    {
                        xmlResult = YouTravel.CancelBookingRQRS(CancelRequest);
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), ex.Message, ex.ToString(), "YouTravel");

                    }
                    break;
                default:
                    Audit.Add(CancelRequest.TraceId, EventType.Exception.ToString(), "No Supplier Found " + CancelRequest.SourceId, Common.Serialize<HotelCancelRQRS>(CancelRequest));
                    break;
            }
            // Empty when the adapter threw or no case matched the source id.
            return xmlResult;
        }
    }
}
