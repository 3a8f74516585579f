using System.Xml.Serialization;

namespace HotelBookingEngine
{
    /// <summary>
    /// Summary description for GeneralInfo
    /// </summary>
    public class GeneralInfo
    {
        #region Properties
        /// <summary>
        /// Agent User Name for Authentication
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string UserName { get; set; }

        /// <summary>
        /// Agent Password for Authentication
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Password { get; set; }

        /// <summary>
        /// Requested Currency of the Transaction
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string RequestedCurrency { get; set; }

        /// <summary>
        /// Nationality of the passenger
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ClientNationality { get; set; }

        /// <summary>
        /// Country of the passenger
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ClientCountry { get; set; }

        /// <summary>
        /// MarkupValue
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal MarkupValue { get; set; }

        /// <summary>
        /// MarkupPercentage
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public decimal MarkupPercentage { get; set; }
        #endregion
    }
}
