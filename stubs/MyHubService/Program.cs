// Stand-in for the back-office service MyHubService, which can't be had here. A self-hosted WCF
// service (BasicHttpBinding, http://127.0.0.1:8741/MyHubService.svc) implementing the very contract the
// Handler calls (Handler/src/MyHubService/Reference.cs). Agents, supplier mappings, markups and
// rates come from stubs/backoffice.json; the bookings, holds and supplier references it is given are
// kept in memory and answered back; e-mails are appended to <run-folder>/mail.txt.
// Usage: mono MyHubService.exe <run-folder>
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Handler.MyHubService;
using HotelBookingEngine;
using Newtonsoft.Json.Linq;

namespace MyHubService
{
    public class Program
    {
        public const string Address = "http://127.0.0.1:8741/MyHubService.svc";

        public static void Main(string[] args)
        {
            string runFolder = Path.GetFullPath(args.Length > 0 ? args[0] : ".");
            Directory.CreateDirectory(runFolder);
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "backoffice.json");
            BackOffice service = new BackOffice(JObject.Parse(File.ReadAllText(dataFile)), Path.Combine(runFolder, "mail.txt"));

            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            ServiceHost host = new ServiceHost(service, new Uri(Address));
            host.AddServiceEndpoint(typeof(IMyHubService), binding, "");
            host.Open();
            Console.WriteLine("MyHubService stand-in listening on " + Address + " (mail to " + Path.Combine(runFolder, "mail.txt") + ")");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// The back office: reads come from backoffice.json, writes are kept in memory.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class BackOffice : IMyHubService
    {
        /// <summary>
        /// The service accounts its callers use: Helper.ApiUserName/ApiPassword (reads) and the pair
        /// HotelHandler passes to every write.
        /// </summary>
        private static readonly string[] ServiceAccounts = { "YOUR_API_USERNAME|YOUR_API_PASSWORD", "<service-user>|<service-password>" };

        private readonly JObject data;
        private readonly string mailFile;
        private readonly object sync = new object();
        private readonly Dictionary<string, List<Booking>> files = new Dictionary<string, List<Booking>>();
        private readonly Dictionary<int, HoldBooking> holds = new Dictionary<int, HoldBooking>();
        private int lastFileBookingId = 100000, lastBookingId = 200000, lastHoldBookingId = 300000;

        private class Booking
        {
            public string BookingId;
            public string SupplierReference;
            public bool Cancelled;
        }

        public BackOffice(JObject data, string mailFile)
        {
            this.data = data;
            this.mailFile = mailFile;
        }

        private static bool IsServiceAccount(string UserName, string Password)
        {
            return ServiceAccounts.Contains(UserName + "|" + Password);
        }

        private static void CheckAccount(string UserName, string Password)
        {
            if (!IsServiceAccount(UserName, Password))
                throw new FaultException("Failure: invalid user name or password");
        }

        private static DataSet Table(params DataColumn[] columns)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add("Table").Columns.AddRange(columns);
            return ds;
        }

        public DataSet GetDMCAgents(string UserName, string Password)
        {
            CheckAccount(UserName, Password);
            // Each call is logged, so that a test sees when the service asks for the agents again.
            Console.WriteLine("GetDMCAgents");
            DataSet ds = Table(new DataColumn("Title"), new DataColumn("FirstName"), new DataColumn("LastName"), new DataColumn("UserName"),
                new DataColumn("Email"), new DataColumn("OpsEmail"), new DataColumn("Password"), new DataColumn("AgentId", typeof(long)),
                new DataColumn("AgencyId", typeof(int)), new DataColumn("AgencyName"), new DataColumn("ViewPriceCurrency"),
                new DataColumn("XMLProcessTime", typeof(int)), new DataColumn("MarkupLevel", typeof(int)), new DataColumn("PrePaymentDeadline", typeof(int)),
                new DataColumn("IsAllowBooking", typeof(bool)), new DataColumn("IsAllowBookingUnderCancellation", typeof(bool)), new DataColumn("IsAPI", typeof(bool)));
            foreach (JObject agent in data["agents"])
            {
                DataRow row = ds.Tables[0].NewRow();
                foreach (DataColumn column in ds.Tables[0].Columns)
                    row[column] = agent[column.ColumnName].ToObject(column.DataType);
                ds.Tables[0].Rows.Add(row);
            }
            return ds;
        }

        public DataSet GetDMCAgentSupplierMapping(string UserName, string Password)
        {
            CheckAccount(UserName, Password);
            DataSet ds = Table(new DataColumn("AgentId", typeof(long)), new DataColumn("SupplierId", typeof(int)), new DataColumn("SupplierCode"),
                new DataColumn("MarkupValue", typeof(decimal)), new DataColumn("MarkupPercentage", typeof(decimal)), new DataColumn("UserName"),
                new DataColumn("Password"), new DataColumn("MiscellaneousField"), new DataColumn("ComponentTypeId", typeof(int)));
            foreach (JObject agent in data["agents"])
                foreach (string code in agent["Suppliers"].Values<string>())
                {
                    JToken supplier = data["suppliers"][code];
                    ds.Tables[0].Rows.Add((long)agent["AgentId"], (int)supplier["SupplierId"], code, 0m, 0m,
                        (string)supplier["UserName"], (string)supplier["Password"], (string)supplier["MiscellaneousField"], 1);
                }
            return ds;
        }

        public DataSet GetDMCAgentsMarkup(string UserName, string Password)
        {
            CheckAccount(UserName, Password);
            JObject markup = (JObject)data["markup"];
            DataSet ds = Table(markup.Properties().Select(p => new DataColumn(p.Name, typeof(decimal))).ToArray());
            ds.Tables[0].Rows.Add(markup.Properties().Select(p => (object)(decimal)p.Value).ToArray());
            return ds;
        }

        public string GetConversionRate(string UserName, string Password)
        {
            if (!IsServiceAccount(UserName, Password))
                return "Failure: invalid user name or password";
            DataSet ds = Table(new DataColumn("FromCurrency"), new DataColumn("ToCurrency"), new DataColumn("CurrentConversionFactor", typeof(decimal)));
            foreach (JObject rate in data["rates"])
                ds.Tables[0].Rows.Add((string)rate["FromCurrency"], (string)rate["ToCurrency"], (decimal)rate["CurrentConversionFactor"]);
            return ds.GetXml();
        }

        /// <summary>
        /// Adds a booking to the file info.FileBookingId names (a new file when none is given).
        /// </summary>
        public string BookHotel(string UserName, string Password, ZALLANEXInfo info, Hotel hotel)
        {
            if (!IsServiceAccount(UserName, Password))
                return "Failure: invalid user name or password";
            lock (sync)
            {
                string fileBookingId = info != null && !string.IsNullOrEmpty(info.FileBookingId) ? info.FileBookingId : null;
                if (fileBookingId != null && !files.ContainsKey(fileBookingId))
                    return "Failure: no booking file " + fileBookingId;
                if (fileBookingId == null)
                {
                    fileBookingId = (++lastFileBookingId).ToString();
                    files[fileBookingId] = new List<Booking>();
                }
                Booking booking = new Booking { BookingId = (++lastBookingId).ToString() };
                files[fileBookingId].Add(booking);
                return "<Root><FileBookingId>" + fileBookingId + "</FileBookingId><BookingId>" + booking.BookingId + "</BookingId></Root>";
            }
        }

        public string UpdateSupplierReference(string UserName, string Password, string FileBookingId, string BookingId, string SupplierReference, bool IsHoldBooking)
        {
            if (!IsServiceAccount(UserName, Password))
                return "Failure: invalid user name or password";
            lock (sync)
            {
                Booking booking = files.ContainsKey(FileBookingId) ? files[FileBookingId].FirstOrDefault(b => b.BookingId == BookingId) : null;
                if (booking == null)
                    return "Failure: no booking " + FileBookingId + "/" + BookingId;
                booking.SupplierReference = SupplierReference;
                return "Success";
            }
        }

        public string CancelBooking(string UserName, string Password, string FileBookingId)
        {
            if (!IsServiceAccount(UserName, Password))
                return "Failure: invalid user name or password";
            lock (sync)
            {
                if (!files.ContainsKey(FileBookingId))
                    return "Failure: no booking file " + FileBookingId;
                if (files[FileBookingId].All(b => b.Cancelled))
                    return "Failure: booking file " + FileBookingId + " is already cancelled";
                files[FileBookingId].ForEach(b => b.Cancelled = true);
                return "Success";
            }
        }

        /// <summary>
        /// Check 'i' inserts the hold and answers its id, Check 'd' deletes hold HoldBookingId.
        /// </summary>
        public string UpdateHoldBooking(string UserName, string Password, HoldBooking holdBooking)
        {
            if (!IsServiceAccount(UserName, Password))
                return "Failure: invalid user name or password";
            lock (sync)
            {
                if (holdBooking.Check == 'i')
                {
                    holdBooking.HoldBookingId = ++lastHoldBookingId;
                    holds[holdBooking.HoldBookingId] = holdBooking;
                    return "<Root><HoldBookingId>" + holdBooking.HoldBookingId + "</HoldBookingId><Status>Success</Status></Root>";
                }
                if (holdBooking.Check == 'd')
                    return holds.Remove(holdBooking.HoldBookingId) ? "Success" : "Failure: no hold " + holdBooking.HoldBookingId;
                return "Failure: unknown Check '" + holdBooking.Check + "'";
            }
        }

        /// <summary>
        /// Answers the reference as given to UpdateSupplierReference (sourceId^supplierName^supplierRef);
        /// failures are XML too, since the caller loads the answer before looking for "failure".
        /// </summary>
        public string GetSupplierReference(string UserName, string Password, string FileBookingId, string ServiceType)
        {
            if (!IsServiceAccount(UserName, Password))
                return "<Root><Status>Failure</Status><Message>invalid user name or password</Message></Root>";
            lock (sync)
            {
                Booking booking = files.ContainsKey(FileBookingId) ? files[FileBookingId].FirstOrDefault(b => !string.IsNullOrEmpty(b.SupplierReference)) : null;
                if (booking == null)
                    return "<Root><Status>Failure</Status><Message>no supplier reference for " + FileBookingId + "</Message></Root>";
                return "<Root><APIReferenceNo>" + booking.SupplierReference + "</APIReferenceNo></Root>";
            }
        }

        public string SendEmail(string UserName, string Password, string EmailType, string Subject, string Body, string ToEmail, string CcEmail, string BccEmail)
        {
            if (!IsServiceAccount(UserName, Password))
                return "Failure: invalid user name or password";
            lock (sync)
                File.AppendAllText(mailFile, "----- " + DateTime.Now.ToString("s") + " " + EmailType + Environment.NewLine + "To: " + ToEmail + Environment.NewLine
                    + "Cc: " + CcEmail + Environment.NewLine + "Bcc: " + BccEmail + Environment.NewLine + "Subject: " + Subject + Environment.NewLine
                    + Environment.NewLine + Body + Environment.NewLine);
            return "Success";
        }
    }
}
