using System.Data.SqlClient;
using System.Web;
using Technology.Data;

namespace HotelBookingEngine
{
    /// <summary>
    /// Comprises the Conversion Factor between two Currencies
    /// </summary>
    public class CurrencyConversion
    {
        #region CurrencyConversion Properties
        /// <summary>
        /// Converts FromCurrency into ToCurrency by multiplying; a factor of 1.25 turns 100 into
        /// 125.
        /// </summary>
        public string FromCurrency { get; set; }
        public string ToCurrency { get; set; }
        public decimal CurrentConversionFactor { get; set; }
        #endregion
    }
}
