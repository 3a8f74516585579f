using System;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Object Model for XML serialization
    #region class GetSupplierIdBySourceId
    /// <summary>
    /// This class is used to retrieve Supplier Credentials for making webservice calls
    /// </summary>
    [XmlRoot(ElementName = "GetSupplierIdBySourceId")]
    public class GetSupplierIdBySourceId
    {
        #region Properties
        /// <summary>
        /// Gets or Sets the Agent Id
        /// </summary>
        [XmlAttribute(AttributeName = "AgentId")]
        public int AgentId { get; set; }

        /// <summary>
        /// Gets or Sets the Source Id
        /// </summary>
        [XmlAttribute(AttributeName = "SourceId")]
        public int SourceId { get; set; }
        #endregion
    }
    #endregion
    #endregion
}
