using Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// The city of a request (GTCityId, DestinationId), which Load fills from the HSD database
    /// with each supplier's city code and, for one hotel, each supplier's hotel codes.
    /// </summary>
    public class HotelCity
    {
        #region Properties
        [System.Xml.Serialization.XmlAttribute]
        public int GTCityId { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public int DestinationId { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string CityName { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string CountryCode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string CountryName { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string Latitude { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string Longitude { get; set; }

        /// <summary>
        /// Each supplier's code of this city; empty when the supplier does not serve it.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string LanvanoCode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string DOTWCode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string TotalStayCode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string ASACode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string RateHawkCode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string OlympiaCode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string LantenixCode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string HotelsProCode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string StubaCode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string TBOCode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string WebbedsSunHotelsCode { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string YouTravelCode { get; set; }

        /// <summary>
        /// Each supplier's codes of one hotel, comma-wrapped: ",code1,code2,".
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ASAHC { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string DOTWHC { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string HotelsProHC { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string LanvanoHC { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string OlympiaHC { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string RateHawkHC { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string TotalStayHC { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string WebbedsSunHotelsHC { get; set; }
        #endregion

        /// <summary>
        /// Reads the city, and the hotel's codes when GTHotelId is above 0, from the procedure
        /// GetHotelCity; every column named as a property of this class is copied. Throws when the
        /// city is unknown.
        /// </summary>
        public HotelCity Load(int GTCityId, int DestinationId, int GTHotelId, string SupplierCode)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@GTCityId", GTCityId));
            paramList.Add(new SqlParameter("@DestinationId", DestinationId));
            paramList.Add(new SqlParameter("@GTHotelId", GTHotelId));
            DataSet dsCity = Dal.GetDatByDataSet(Dal.CommandType.StoredProcedure, "GetHotelCity", paramList);
            if (dsCity.Tables.Count == 0 || dsCity.Tables[0].Rows.Count == 0)
                throw new Exception("City " + GTCityId + " not found.");

            HotelCity city = new HotelCity();
            foreach (DataTable table in dsCity.Tables)
            {
                if (table.Rows.Count == 0) continue;
                foreach (DataColumn column in table.Columns)
                {
                    PropertyInfo property = typeof(HotelCity).GetProperty(column.ColumnName);
                    if (property != null && table.Rows[0][column] != DBNull.Value)
                        property.SetValue(city, Convert.ChangeType(table.Rows[0][column], property.PropertyType));
                }
            }
            return city;
        }

        /// <summary>
        /// The hotels of the city whose GTCityId is given, as XML (procedure GetHotelList).
        /// </summary>
        public string GetHotelList(string GTCityId)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@GTCityId", Convert.ToInt32(GTCityId.Trim())));
            return CityDetail.GetXml(Dal.GetDatByDataSet(Dal.CommandType.StoredProcedure, "GetHotelList", paramList), "HotelList", "Hotel");
        }
    }
}
