/*
 * Records trace, error and booking logs for a hotel service. Each record goes to MongoDB when the
 * DisableMongo app setting is exactly "0", and otherwise to text files under ~/StaticData/Temp.
 * The public entry points Add, HotelBookingLog and InsertBookingDetail hand the work to Task.Run,
 * so callers do not wait. The worker methods build HotelLog or BookingLog documents stamped with
 * GlobalInfo values and a masked password. When a worker fails, or Mongo is off, it appends to
 * file through UpdateAudit, UpdateErrorLog or BookingLog, and all three share one static lock. A
 * second group saves and reads per-trace request files, and every one of those paths is resolved
 * through HotelXmlPath.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Configuration;
using MongoDB.Driver;
using MongoDB.Bson;
using System.Xml.Serialization;


namespace Core
{
    /// <summary>
    /// Every member is static, so all callers in the process share the same lock and the same
    /// GlobalInfo values.
    /// </summary>
    public class Audit
    {
        /// <summary>
        /// Held by every append to a log file, so concurrent writers do not fail on the shared file.
        /// </summary>
        private static readonly object FileLock = new object();

        /// <summary>
        /// Returns at once and the insert runs on a thread-pool task, so records from one trace can
        /// be stored in a different order from the calls. This try only catches a failure to queue
        /// the task; errors inside InsertMongoLog are handled there.
        /// </summary>
        public static void Add(string TraceId, string MethodName, string ShortMessage, string DetailMessage = "", string Supplier = "", bool status = false, string Request = "", string Response = "", int SupplierCount = 0, int ParseCount = 0)
        {
            try
            {
                //write logs
                Task.Run(() => InsertMongoLog(TraceId, MethodName, ShortMessage, DetailMessage, Supplier, status, SupplierCount, ParseCount,Request,Response));
            }
            catch (Exception ex)
            {
                // The fallback line is the exception text, a newline, then the fields joined by
                // "|", with status written as True or False.
                UpdateAudit(ex.ToString() + System.Environment.NewLine + TraceId + "|" + MethodName + "|" + ShortMessage + "|" + DetailMessage + "|" + Supplier + "|" + status.ToString());
            }
        }

        /// <summary>
        /// Queues InsertBookingErrorLog, whose failures go to the ErrorFiles folder rather than the
        /// Audit folder.
        /// </summary>
        public static void HotelBookingLog(string TraceId, string MethodName, string ShortMessage, string DetailMessage = "", string Supplier = "", bool status = false)
        {
            try
            {
                Task.Run(() => InsertBookingErrorLog(TraceId, MethodName, ShortMessage, DetailMessage, Supplier, status));
            }
            catch (Exception ex)
            {
                UpdateErrorLog(ex.ToString());
            }
        }

        /// <summary>
        /// Queues InsertBookingLog. FileName names the supplier subfolder under HotelXml from which
        /// the saved supplier request and response files are read.
        /// </summary>
        public static void InsertBookingDetail(string BookingId, string TraceId, string Supplier, string ClientName, string Status, string BookingRQ, string BookingRS, string GTBookingRQ, string GTBookingRS, string FileName)
        {
            try
            {
                 Task.Run(() => InsertBookingLog(BookingId, TraceId, Supplier, ClientName, Status, BookingRQ, BookingRS, GTBookingRQ, GTBookingRS, FileName));
            }
            catch (Exception ex)
            {
                UpdateAudit(ex.ToString());
            }
        }

        /// <summary>
        /// Runs synchronously and returns the SupplierRef of the booking document matching both
        /// ids. It returns "" when nothing matches, when SupplierRef is empty, when Mongo is off,
        /// or on any error.
        /// </summary>
        public static string GetBookingDetail(string FileBookingId, string TraceId)
        {
            try
            {
                // Only the exact string "0" enables Mongo. A missing setting becomes "" through
                // Convert.ToString and takes the else branch.
                if (Convert.ToString(ConfigurationManager.AppSettings["DisableMongo"]) == "0")
                {
                    // A new client is built on every call, and each worker below does the same.
                    MongoClient dbClient = new MongoClient("mongodb://203.0.113.10:27017");

                    var database = dbClient.GetDatabase("HotelLog");

                    var collection = database.GetCollection<BookingLog>("BookingLog");

                    // create filter
                    var filterBuilder = Builders<BookingLog>.Filter;
                    var filter = filterBuilder.Eq(p => p.TraceId, TraceId);
                    // The two conditions are combined with AND, so a document matches only when
                    // both TraceId and BookingId match.
                    filter = filter & filterBuilder.Eq(p => p.BookingId, FileBookingId);


                    BookingLog booking = collection.Find(filter).FirstOrDefault();
                    if (booking != null && !string.IsNullOrEmpty(booking.SupplierRef))
                    {
                        return booking.SupplierRef;
                    }
                }
                else
                {
                    // With Mongo off, no lookup is possible, so the request is only noted in the
                    // booking log file and the method falls through to return "".
                    BookingLog(System.Environment.NewLine + TraceId + "|" + FileBookingId + "|" + "GetBookingDetail Method");
                }
            }
            catch (Exception ex)
            {
                UpdateAudit(ex.ToString());
            }
            return "";
        }


        /// <summary>
        /// Builds one HotelLog row in the Audit collection. InsertBookingLog later reads those rows
        /// back by TraceId.
        /// </summary>
        private static void InsertMongoLog(string TraceId, string MethodName, string ShortMessage, string DetailMessage = "", string Supplier = "", bool status = false, int SupplierCount = 0, int ParseCount = 0, string Request = "", string Response = "")
        {
            try
            {
                if (Convert.ToString(ConfigurationManager.AppSettings["DisableMongo"]) == "0")
                {
                    MongoClient dbClient = new MongoClient("mongodb://203.0.113.10:27017");

                    var database = dbClient.GetDatabase("HotelLog");

                    var collection = database.GetCollection<HotelLog>("Audit");

                    var document = new HotelLog()
                    {
                        TraceId = TraceId,
                        Supplier = Supplier,
                        MethodName = MethodName.ToString(),
                        Status = status == true ? "Success" : "Fail",
                        ShortMessage = ShortMessage,
                        DetailMessage = DetailMessage.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", ""),
                        UpdatedDate = DateTime.Now,
                        ApiName = Convert.ToString(ConfigurationManager.AppSettings["APIName"]),
                        UserName = GlobalInfo.UserName,
                        Password = MaskSecret(GlobalInfo.Password),
                        AccessCode = GlobalInfo.AccessCode,
                        SupplierCount = SupplierCount,
                        ParseCount = ParseCount,
                        Request = Request,
                        Response = Response,
                        RecordExist = (!string.IsNullOrEmpty(Request)? "1":"0") +","+ (!string.IsNullOrEmpty(Response) ? "1" : "0")
                    };

                    collection.InsertOne(document);
                }
                else
                {
                    // With Mongo off, the same pipe-joined line as the failure path is written,
                    // without exception text.
                    UpdateAudit(System.Environment.NewLine + TraceId + "|" + MethodName + "|" + ShortMessage + "|" + DetailMessage + "|" + Supplier + "|" + status.ToString());
                }
            }
            catch (Exception ex)
            {
                UpdateAudit(ex.ToString() + System.Environment.NewLine + TraceId + "|" + MethodName + "|" + ShortMessage + "|" + DetailMessage + "|" + Supplier + "|" + status.ToString());
            }
        }

        /// <summary>
        /// Stores a HotelLog-shaped document in the "BookingLog" collection. InsertBookingLog
        /// writes BookingLog-shaped documents under that same collection name.
        /// </summary>
        public static void InsertBookingErrorLog(string TraceId, string MethodName, string ShortMessage, string DetailMessage = "", string Supplier = "", bool status = false)
        {
            try
            {
                if (Convert.ToString(ConfigurationManager.AppSettings["DisableMongo"]) == "0")
                {
                    MongoClient dbClient = new MongoClient("mongodb://203.0.113.10:27017");
                    var database = dbClient.GetDatabase("HotelLog");

                    var collection = database.GetCollection<HotelLog>("BookingLog");

                    var document = new HotelLog()
                    {
                        TraceId = TraceId,
                        Supplier = Supplier,
                        MethodName = MethodName.ToString(),
                        Status = status == true ? "Success" : "Fail",
                        ShortMessage = ShortMessage,
                        DetailMessage = DetailMessage.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>", ""),
                        UpdatedDate = DateTime.Now,
                        ApiName = Convert.ToString(ConfigurationManager.AppSettings["APIName"]),
                        UserName = GlobalInfo.UserName,
                        Password = MaskSecret(GlobalInfo.Password),
                        AccessCode = GlobalInfo.AccessCode
                    };
                    collection.InsertOne(document);
                }
                else
                {
                    BookingLog(System.Environment.NewLine + TraceId + "|" + MethodName + "|" + ShortMessage + "|" + DetailMessage + "|" + Supplier + "|" + status.ToString());
                }
            }
            catch (Exception ex)
            {
                UpdateErrorLog(ex.ToString());
            }
        }

        /// <summary>
        /// Gathers a whole booking into one BookingLog document. It takes the service-side messages
        /// from earlier Audit rows of the trace, and the supplier messages from files saved under
        /// HotelXml.
        /// </summary>
        public static void InsertBookingLog(string BookingId, string TraceId, string Supplier, string ClientName, string Status, string BookingRQ, string BookingRS, string GTBookingRQ, string GTBookingRS, string FileName)
        {
            try
            {
                if (Convert.ToString(ConfigurationManager.AppSettings["DisableMongo"]) == "0")
                {
                    MongoClient dbClient = new MongoClient("mongodb://203.0.113.10:27017");
                    var database = dbClient.GetDatabase("HotelLog");

                    var collection = database.GetCollection<HotelLog>("Audit");

                    // create filter
                    var filter = Builders<HotelLog>.Filter.Eq(p => p.TraceId, TraceId);
                    // Only rows stored with status true are considered, so failed steps leave
                    // their fields empty.
                    filter = filter & Builders<HotelLog>.Filter.Eq(p => p.Status, "Success");

                    var results = collection.Find(filter).ToList();

                    string SearchRQ = string.Empty;
                    string SearchRS = string.Empty;
                    string PriceRQ = string.Empty;
                    string PriceRS = string.Empty;
                    string CheckRQ = string.Empty;
                    string CheckRS = string.Empty;

                    // Matching is by substring of MethodName. When several rows match the same
                    // step, the last one in the result list wins.
                    foreach (HotelLog entry in results)
                    {
                        if (entry.MethodName.Contains("SearchRequest")) SearchRQ = entry.DetailMessage;
                        if (entry.MethodName.Contains("SearchResponse")) SearchRS = entry.DetailMessage;
                        if (entry.MethodName.Contains("PriceRequest")) PriceRQ = entry.DetailMessage;
                        if (entry.MethodName.Contains("PriceResponse")) PriceRS = entry.DetailMessage;
                        if (entry.MethodName.Contains("CheckRateRequest")) CheckRQ = entry.DetailMessage;
                        if (entry.MethodName.Contains("CheckRateResponse")) CheckRS = entry.DetailMessage;
                    }

                    string Type = string.Empty;
                    // Because of ToUpper the comparison ignores case. The four listed names read
                    // .json files, and every other name reads .xml files.
                    if (FileName.ToUpper() == "HP" || FileName.ToUpper() == "HOTELSPRO" || FileName.ToUpper()== "ACEROOMS" || FileName.ToUpper() == "MAGICROOMS")
                        Type = "json";

                    var document = new BookingLog()
                    {
                        TraceId = TraceId,
                        Supplier = Supplier,
                        ClientName = ClientName,
                        Status = Status.ToLower() == "true" ? "Success" : "Fail",
                        SupplierSearchRQ = FetchHotelXml(FileName + "/Search/RQ_" + TraceId, Type),
                        SupplierSearchRS = FetchHotelXml(FileName + "/Search/RS_" + TraceId, Type),
                        SupplierPriceRQ = FetchHotelXml(FileName + "/Price/RQ_" + TraceId, Type),
                        SupplierPriceRS = FetchHotelXml(FileName + "/Price/RS_" + TraceId, Type),
                        SupplierCheckRateRQ = FetchHotelXml(FileName + "/Booking/CheckRates_RQ_" + TraceId, Type),
                        SupplierCheckRateRS = FetchHotelXml(FileName + "/Booking/CheckRates_RS_" + TraceId, Type),
                        SupplierBookRQ = BookingRQ,
                        SupplierBookRS = BookingRS,
                        GTSearchRQ = SearchRQ,
                        GTSearchRS = SearchRS,
                        GTPriceRQ = PriceRQ,
                        GTPriceRS = PriceRS,
                        GTCheckRateRQ = CheckRQ,
                        GTCheckRateRS = CheckRS,
                        GTBookRQ = GTBookingRQ,
                        GTBookRS = GTBookingRS,
                        BookingId = BookingId,
                        BookingDate = DateTime.Now,
                        ApiName = Convert.ToString(ConfigurationManager.AppSettings["APIName"]),
                        UserName = GlobalInfo.UserName,
                        Password = MaskSecret(GlobalInfo.Password),
                        AccessCode = GlobalInfo.AccessCode
                    };
                    // The document goes to a different collection of the same database that was
                    // read above.
                    var bookingLogs = database.GetCollection<BookingLog>("BookingLog");

                    bookingLogs.InsertOne(document);
                }
                else
                {
                    // The fallback line keeps this exact field order: BookingRQ, GTBookingRS,
                    // GTBookingRQ, then BookingRS.
                    BookingLog(System.Environment.NewLine + BookingId + "|" + TraceId + "|" + Supplier + "|" + ClientName + "|" + Status + "|" + BookingRQ + "|" + GTBookingRS + "|" + GTBookingRQ + "|" + BookingRS + "|" + FileName + "|" + "InsertBookingDetail Method");
                }
            }
            catch (Exception ex)
            {
                UpdateAudit(ex.ToString());
            }
        }

        /// <summary>
        /// A null or empty secret is returned unchanged, so its absence stays visible. Any other
        /// value becomes "****", which hides both its content and its length.
        /// </summary>
        private static string MaskSecret(string secret)
        {
            return string.IsNullOrEmpty(secret) ? secret : "****";
        }

        public static void UpdateAudit(string audit)
        {
            try
            {
                // The file name is built from the day, month, year and hour, so a new file starts
                // each hour.
                string sFilePath = HostingEnvironment.MapPath(@"~/StaticData/Temp/Audit/") + DateTime.Now.ToString("ddMMyyHH") + ".xml";

                // The same lock guards UpdateErrorLog, BookingLog and SaveClient, so appends from
                // parallel tasks never interleave or collide on a file.
                lock (FileLock)
                {
                    // A new file first gets the opening root tag. After that, records are appended
                    // as raw text, each starting with whatever newline its caller added.
                    if (!File.Exists(sFilePath))
                        File.AppendAllText(sFilePath, "<Audits>");

                    File.AppendAllText(sFilePath, audit);
                }
            }
            catch { }
        }

        public static void UpdateErrorLog(string audit)
        {
            try
            {
                // This uses the same hourly naming as UpdateAudit, but in the ErrorFiles folder.
                string sFilePath = HostingEnvironment.MapPath(@"~/StaticData/Temp/ErrorFiles/") + DateTime.Now.ToString("ddMMyyHH") + ".xml";

                lock (FileLock)
                {
                    if (!File.Exists(sFilePath))
                        File.AppendAllText(sFilePath, "<Audits>");

                    File.AppendAllText(sFilePath, audit);
                }
            }
            catch { }
        }

        public static void BookingLog(string audit)
        {
            try
            {
                // The file name has no hour, so there is one booking file per day.
                string sFilePath = HostingEnvironment.MapPath(@"~/StaticData/Temp/BookingLog/") + DateTime.Now.ToString("ddMMyy") + ".xml";

                lock (FileLock)
                {
                    if (!File.Exists(sFilePath))
                        File.AppendAllText(sFilePath, "<Booking>");

                    File.AppendAllText(sFilePath, audit);
                }
            }
            catch { }
        }


        /// <summary>
        /// Overwrites any existing file for the trace, without taking FileLock. A type of "json"
        /// picks the .json extension, and any other value picks .xml. Errors, including a rejected
        /// path, are swallowed.
        /// </summary>
        public static void SaveXml(string TraceID, string xml, string Type = "")
        {
            try
            {
                string FilePath = HotelXmlPath(TraceID + (Type == "json" ? ".json" : ".xml"));

                using (StreamWriter outputFile = new StreamWriter(FilePath))
                {
                    outputFile.Write(xml);
                    outputFile.Close();
                }
            }catch { }
        }

        public static void SaveClient(string TraceId, string xml, string Method)
        {
            try
            {
                // The append runs on a task, so exceptions raised there are not seen by the catch
                // below. Each call adds a dashed header with the method name and local time, then
                // the payload.
                Task.Run(() =>
                {
                    lock (FileLock) System.IO.File.AppendAllLines(HotelXmlPath("Client/" + TraceId + ".txt"), new[] { "--------------------" + Method + " " + DateTime.Now + "----------------------" + Environment.NewLine + xml + Environment.NewLine });
                });
            }
            catch { }
        }

        /// <summary>
        /// Uses the same name-to-path rule as SaveXml, so it reports whether SaveXml wrote that
        /// trace. It returns false on any error, including a rejected path.
        /// </summary>
        public static bool IsExist(string TraceID, string Type = "")
        {
            try
            {
                string FilePath = HotelXmlPath(TraceID + (Type == "json" ? ".json" : ".xml"));

                if (File.Exists(FilePath))
                    return true;

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the file text, or "" when the file is missing or reading fails.
        /// </summary>
        public static string FetchHotelXml(string TraceID, string Type = "")
        {
            string Xml = string.Empty;
            try
            {
                string FilePath = HotelXmlPath(TraceID + (Type == "json" ? ".json" : ".xml"));

                if (File.Exists(FilePath))
                    Xml = File.ReadAllText(FilePath);

                else
                    Xml = "";
            }
            catch { }

            return Xml;
        }

        /// <summary>
        /// Resolves a name under ~/StaticData/Temp/HotelXml/ and throws ArgumentException when the
        /// full path lands outside it. For example, "X/Search/RQ_abc.xml" passes, while
        /// "../Audit/a.xml" is rejected.
        /// </summary>
        private static string HotelXmlPath(string relativeName)
        {
            string basePath = Path.GetFullPath(HostingEnvironment.MapPath(@"~/StaticData/Temp/HotelXml/"));
            // A trailing separator is forced so that a sibling folder such as HotelXmlOld cannot
            // pass the StartsWith check.
            basePath = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(HostingEnvironment.MapPath(@"~/StaticData/Temp/HotelXml/" + relativeName));
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("File name is outside the HotelXml folder.", "relativeName");
            return fullPath;
        }

        /// <summary>
        /// Removes every file directly inside CommonRQ, but not its subfolders. It has no try, so
        /// exceptions reach the caller; otherwise it returns true.
        /// </summary>
        public static bool Deletefile()
        {
            string FilePath = HostingEnvironment.MapPath(@"~/StaticData/Temp/HotelXml/CommonRQ/");
            //Delete all files from the Directory  
            Array.ForEach(Directory.GetFiles(FilePath), delegate (string path) { File.Delete(path); });
            return true;
        }

        /// <summary>
        /// Fills only ShortText and RecordID. XmlSerializer leaves out the other null strings, but
        /// still writes TimeStamp and Version.
        /// </summary>
        public static string SerializeError(string ShortText, string TraceId)
        {
            ErrorRS objErrorRS = new ErrorRS();
            objErrorRS.Error = new ErrorTypes();
            objErrorRS.Error.ShortText = ShortText;
            objErrorRS.Error.RecordID = TraceId;
            return Serialize(objErrorRS);
        }

        /// <summary>
        /// The runtime type is used, so a derived object serializes with all its own members. A
        /// null argument or a serializer error is logged, and "" is returned.
        /// </summary>
        public static string Serialize<T>(T toSerialize)
        {
            string result = string.Empty;

            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(toSerialize.GetType());
                using (StringWriter textWriter = new StringWriter())
                {
                    xmlSerializer.Serialize(textWriter, toSerialize);
                    result = textWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                // Logs with an empty TraceId, because no trace is known at this point.
                Audit.Add("", EventType.Exception.ToString(), "Exception in Common Class SerializeMethod:-" + ex.Message, ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Elapsed time is measured against local DateTime.Now. For example, 1500 ms gives "Total
        /// Time 1500 ms | 1.5 s | 0.025 min | 0.000416… h".
        /// </summary>
        public static void CalculateTime(string TraceId, DateTime startTime, string Supplier, string Method)
        {
            TimeSpan span = DateTime.Now.Subtract(startTime);
            Core.Audit.Add(TraceId, Method, "Total Time " + span.TotalMilliseconds + " ms | " + span.TotalSeconds + " s | " + span.TotalMinutes + " min | " + span.TotalHours + " h", "", Supplier);
        }
    }

    /// <summary>
    /// This is the root object that SerializeError turns into XML, so its property names become the
    /// element names.
    /// </summary>
    public class ErrorRS
    {
        //Error details used in case of any error
        public string EchoToken { get; set; }
        public ErrorTypes Error { get; set; }
        public DateTime TimeStamp { get; set; }
        public string TransactionIdentifier { get; set; }
        public decimal Version { get; set; }

    }

    public class ErrorTypes
    {
        public string Code { get; set; }
        public string DocURL { get; set; }
        public string NodeList { get; set; }
        public string RecordID { get; set; }
        public string ShortText { get; set; }
        public string Status { get; set; }
        public string Tag { get; set; }
        public string Type { get; set; }
    }
}
