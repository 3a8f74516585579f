/*
 * Loads agent, supplier-mapping, markup and currency-rate data from the MyHubService client and
 * turns the returned DataTables into Core model lists for the hotel booking handler. Agents and
 * supplier mappings are fetched when their WCFCache entry is missing or empty, then filtered per
 * call; the markup DataSet is stored in the same cache. CheckAuthentication writes the caller's
 * credentials and access code into GlobalInfo, so code reading GlobalInfo sees the last login
 * attempt. Errors are wrapped in a HotelSearchRS document, and country codes map to currency codes
 * with GBP as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Core;
using System.Linq;
using System.Xml;
using HotelBookingEngine;
using System.Xml.Serialization;

namespace Handler
{
    /// <summary>
    /// Every member is static, so shared state lives in WCFCache and GlobalInfo rather than in
    /// instances.
    /// </summary>
    public class Helper
    {
        // Production

        public static readonly string ApiUserName = "YOUR_API_USERNAME";
        /// <summary>
        /// Both credentials are passed to each MyHubService call in this class.
        /// </summary>
        public static readonly string ApiPassword = "YOUR_API_PASSWORD";

        /// <summary>
        /// Returns the first cached agent whose UserName and PasswordHash equal the arguments by
        /// exact, case-sensitive string comparison, or null when none match.
        /// </summary>
        public static Agent CheckAuthentication(string UserName, string Password)
        {
            List<Agent> CreditList = (List<Agent>)WCFCache.Current["Credential"];
            // An empty list counts as a cache miss, so a service that returns no agents is called
            // again on every request.
            if (CreditList == null || CreditList.Count == 0)
            {
                // Only the first table of the returned DataSet is read.
                DataTable dtUser = new MyHubService.MyHubServiceClient().GetDMCAgents(ApiUserName, ApiPassword).Tables[0];
                CreditList = (from x in dtUser.AsEnumerable()
                              select new Agent
                              {
                                  Title = x.Field<string>("Title"),
                                  FirstName = x.Field<string>("FirstName"),
                                  LastName = x.Field<string>("LastName"),
                                  UserName = x.Field<string>("UserName"),
                                  Email = x.Field<string>("Email") + (string.IsNullOrEmpty(x.Field<string>("OpsEmail")) ? "" : ";" + x.Field<string>("OpsEmail")),
                                  PasswordHash = x.Field<string>("Password"),
                                  AgentId = x.Field<long>("AgentId"),
                                  AgencyId = x.Field<int>("AgencyId"),
                                  AgencyName = x.Field<string>("AgencyName"),
                                  ViewPriceCurrency = x.Field<string>("ViewPriceCurrency"),
                                  XMLProcessTime = x.Field<int>("XMLProcessTime"),
                                  MarkupLevel = x.Field<int>("MarkupLevel"),
                                  PrePaymentDeadline = x.Field<int>("PrePaymentDeadline"),
                                  IsAllowBooking = x.Field<bool>("IsAllowBooking"),
                                  IsAllowBookingUnderCancellation = x.Field<bool>("IsAllowBookingUnderCancellation"),
                                  IsAPIUser = x.Field<bool>("IsAPI")
                              }
                         ).ToList();
                WCFCache.Current["Credential"] = CreditList;
            }
            var res = CreditList.Where(x => x.UserName == UserName && x.PasswordHash == Password).FirstOrDefault();
            // GlobalInfo is updated even when no agent matches.
            GlobalInfo.UserName = UserName;
            GlobalInfo.Password = Password;
            // A failed match leaves an access code of 0.
            GlobalInfo.AccessCode = res == null ? 0 : res.AccessCode;
            return res;
        }

        /// <summary>
        /// Returns a new list holding the cached mappings for one agent; an unknown AgentId gives
        /// an empty list, not null.
        /// </summary>
        public static List<AgentSupplierMapping> GetAgentSupplierMapping(long AgentId)
        {
            List<AgentSupplierMapping> mappings = (List<AgentSupplierMapping>)WCFCache.Current["AgentSupplierMapping"];
            if (mappings == null || mappings.Count == 0)
            {
                DataTable dtMapping = new MyHubService.MyHubServiceClient().GetDMCAgentSupplierMapping(ApiUserName, ApiPassword).Tables[0];
                // Only rows with ComponentTypeId 1 are kept, so the cache holds just that
                // component type, for all agents at once.
                mappings = (from x in dtMapping.AsEnumerable().Where(x => x.Field<int>("ComponentTypeId") == 1)
                              select new AgentSupplierMapping
                              {
                                  AgentId = x.Field<long>("AgentId"),
                                  SupplierId = x.Field<int>("SupplierId"),
                                  SupplierCode = x.Field<string>("SupplierCode"),
                                  MarkupValue = x.Field<decimal>("MarkupValue"),
                                  MarkupPercentage = x.Field<decimal>("MarkupPercentage"),
                                  LiveUserName = x.Field<string>("UserName"),
                                  LivePassword = x.Field<string>("Password"),
                                  LiveMiscellaneousField = x.Field<string>("MiscellaneousField")
                              }
                         ).ToList();
                WCFCache.Current["AgentSupplierMapping"] = mappings;
            }


            // Filtering happens after caching, so one fetch serves every agent.
            return mappings.Where(x => x.AgentId == AgentId).ToList();
        }

        /// <summary>
        /// Returns a one-element list whose percentage comes from the column named "Level" followed
        /// by MarkupLevel in the first row; for example, level 2 reads column Level2.
        /// </summary>
        public static List<Markup> GetMarkup(int MarkupLevel)
        {
            DataSet ds = (DataSet)WCFCache.Current["Markup"];
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count > 0)
            {
                ds = new MyHubService.MyHubServiceClient().GetDMCAgentsMarkup(ApiUserName, ApiPassword);
                WCFCache.Current["Markup"] = ds;
            }
            List<Markup> Markups = new List<Markup>();
            Markup Mkup = new Markup();
            // With no table or no rows the percentage is 0; a MarkupLevel with no matching column
            // makes the row indexer throw.
            Mkup.MarkupPercentage = ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0 ? Convert.ToDecimal(ds.Tables[0].Rows[0]["Level" + MarkupLevel]) : 0;
            Markups.Add(Mkup);
            return Markups;
        }

        /// <summary>
        /// Returns the rates whose ToCurrency equals the argument, parsed from the XML string that
        /// the service returns.
        /// </summary>
        public static List<CurrencyConversion> GetConversionRate(string ToCurrency)
        {
            List<CurrencyConversion> conversionRates = new List<CurrencyConversion>();
            if (conversionRates == null || conversionRates.Count == 0)
            {
                conversionRates = new List<CurrencyConversion>();
                string CurrencyStr = (new MyHubService.MyHubServiceClient()).GetConversionRate(ApiUserName, ApiPassword);

                XmlTextReader xmlSREdr = new XmlTextReader(new System.IO.StringReader(CurrencyStr));
                // Clearing XmlResolver stops the reader from resolving external resources
                // referenced by the XML.
                xmlSREdr.XmlResolver = null;
                xmlSREdr.Read();
                DataSet Cds = new DataSet();
                // XmlReadMode.Auto lets the DataSet infer its tables from the XML; only the first
                // inferred table is read.
                Cds.ReadXml(xmlSREdr, XmlReadMode.Auto);
                if (Cds != null && Cds.Tables.Count > 0 && Cds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in Cds.Tables[0].Rows)
                    {
                        conversionRates.Add(new CurrencyConversion()
                        {
                            FromCurrency = Convert.ToString(dr["FromCurrency"]),
                            ToCurrency = Convert.ToString(dr["ToCurrency"]),
                            CurrentConversionFactor = Convert.ToDecimal(Convert.ToString(dr["CurrentConversionFactor"]))
                        });
                    }
                }

            }
            // The match is exact and case-sensitive, so "gbp" does not match "GBP".
            return conversionRates.Where(x => x.ToCurrency == ToCurrency).ToList();
        }

        /// <summary>
        /// Builds a HotelSearchRS holding one error whose ShortText is the message and whose
        /// RecordID is the trace id, then returns it as the string from Core.Common.Serialize.
        /// </summary>
        public static string SerializeError(string ShortText, string TraceId)
        {
            HotelBookingEngine.HotelSearchRS HotelSearchRSVar = new HotelBookingEngine.HotelSearchRS();
            HotelSearchRSVar.Error = new HotelBookingEngine.ErrorsType();
            HotelSearchRSVar.Error.Error = new HotelBookingEngine.ErrorType[1];
            HotelSearchRSVar.Error.Error[0] = new HotelBookingEngine.ErrorType();
            HotelSearchRSVar.Error.Error[0].ShortText = ShortText;
            HotelSearchRSVar.Error.Error[0].RecordID = TraceId;
            return Core.Common.Serialize<HotelBookingEngine.HotelSearchRS>(HotelSearchRSVar);
        }

        /// <summary>
        /// The code is upper-cased first, so "in" and "IN" both give INR; a null CountryCode
        /// throws.
        /// </summary>
        public static string GetCurrency(string CountryCode)
        {
            switch (CountryCode.ToUpper())
            {

                // IN is the only code that gives a currency other than GBP.
                case "IN":
                    return "INR";
                case "CA":
                    return "GBP";
                case "AE":
                    return "GBP";


                // For now, US is going towards GBP
                case "US":
                    return "GBP";
                // For now, CH is going towards GBP
                case "CH":
                    return "GBP";

                // For now, FR is going towards GBP
                case "FR":
                    return "GBP";

                // For now, BE is going towards GBP
                case "BE":
                    return "GBP";

                // For now, DE is going towards GBP
                case "DE":
                    return "GBP";

                // For now, IE is going towards GBP
                case "IE":
                    return "GBP";

                // For now, NL is going towards GBP
                case "NL":
                    return "GBP";

                // For now, PL is going towards GBP
                case "PL":
                    return "GBP";

                // For now Europe is going towards GBP

                case "AL":
                case "AD":
                case "AT":
                case "BY":
                case "BA":
                case "BG":
                case "HR":
                case "CY":
                case "CZ":
                case "DK":
                case "EE":
                case "FO":
                case "FI":
                case "GI":
                case "GR":
                case "HU":
                case "IS":
                case "IT":
                case "XK":
                case "LV":
                case "LI":
                case "LT":
                case "LU":
                case "MK":
                case "MT":
                case "MD":
                case "MC":
                case "ME":
                case "NO":
                case "PT":
                case "RO":
                case "RU":
                case "SM":
                case "RS":
                case "SK":
                case "SI":
                case "ES":
                case "SE":
                case "UA":
                case "VA":
                    return "GBP";

                // Any code not listed, including an empty one, returns GBP, which is the same
                // value the explicit European cases return.
                default: return "GBP";
            }
        }
    }
}
