using Core;
using System.Collections.Generic;
using System.Data;

namespace HotelBookingEngine
{
    /// <summary>
    /// Static hotel data from the HSD database: set the keys, then call one Get method.
    /// </summary>
    public class HotelStaticData
    {
        #region Properties
        public string CountryCode { get; set; }

        public int GTCityId { get; set; }

        public string GTHotelId { get; set; }

        public HotelSource HotelSource { get; set; }

        /// <summary>
        /// The supplier's own hotel code.
        /// </summary>
        public string Id { get; set; }
        #endregion

        /// <summary>
        /// The hotels of the country (or, without a country, of the city), with one column per
        /// supplier name listing that supplier's codes as ",code1,code2,".
        /// </summary>
        public DataSet GetHotelDetail()
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@CountryCode", CountryCode));
            paramList.Add(new SqlParameter("@GTCityId", GTCityId));
            return Dal.GetDatByDataSet(Dal.CommandType.StoredProcedure, "GetHotelDetail", paramList);
        }

        /// <summary>
        /// One hotel: its row, texts, facilities and images, in four tables.
        /// </summary>
        public DataSet GetHotelDetailByGTHotelId()
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@GTHotelId", GTHotelId));
            return Dal.GetDatByDataSet(Dal.CommandType.StoredProcedure, "GetHotelDetailByGTHotelId", paramList);
        }

        /// <summary>
        /// The supplier's own hotel list for the country, keyed by HotelCode.
        /// </summary>
        public DataSet GetTempHotelList()
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@SourceId", (int)HotelSource));
            paramList.Add(new SqlParameter("@CountryCode", CountryCode));
            return Dal.GetDatByDataSet(Dal.CommandType.StoredProcedure, "GetTempHotelList", paramList);
        }

        /// <summary>
        /// One hotel of the supplier's own list and its facilities, in two tables.
        /// </summary>
        public DataSet GetTempHotelList_HotelWise()
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@SourceId", (int)HotelSource));
            paramList.Add(new SqlParameter("@HotelCode", Id));
            return Dal.GetDatByDataSet(Dal.CommandType.StoredProcedure, "GetTempHotelList_HotelWise", paramList);
        }
    }

    /// <summary>
    /// Cities and landmarks, answered as XML.
    /// </summary>
    public class CityDetail
    {
        /// <summary>
        /// The cities that match the request's HotelCity (GTCityId, CountryCode, CityName).
        /// </summary>
        public string GetCityDetail(GetHotelCityRQ request)
        {
            HotelCity city = request.HotelCity ?? new HotelCity();
            List<SqlParameter> paramList = new List<SqlParameter>();
            paramList.Add(new SqlParameter("@GTCityId", city.GTCityId));
            paramList.Add(new SqlParameter("@CountryCode", city.CountryCode));
            paramList.Add(new SqlParameter("@CityName", city.CityName));
            return GetXml(Dal.GetDatByDataSet(Dal.CommandType.StoredProcedure, "GetCityDetail", paramList), "GetHotelCityRS", "HotelCity");
        }

        public string GetLandmarks()
        {
            return GetXml(Dal.GetDatByDataSet(Dal.CommandType.StoredProcedure, "GetLandmarks", null), "GetHotelLandmarkRS", "Landmark");
        }

        internal static string GetXml(DataSet ds, string rootName, string rowName)
        {
            ds.DataSetName = rootName;
            if (ds.Tables.Count > 0) ds.Tables[0].TableName = rowName;
            return ds.GetXml();
        }
    }

    /// <summary>
    /// The suppliers known to the HSD database, answered as XML.
    /// </summary>
    public class SupplierList
    {
        public string GetSupplier()
        {
            return CityDetail.GetXml(Dal.GetDatByDataSet(Dal.CommandType.StoredProcedure, "GetSupplierList", null), "GetSupplierListRS", "Supplier");
        }
    }
}
