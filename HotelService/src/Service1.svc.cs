/*
 * Exposes one WCF POST operation that reads the whole request body as text, passes it to
 * HotelHandler and returns the handler's string. Any exception is written to Audit and an empty
 * string is returned instead.
 */
using Core;
using Handler;
using System;
using System.IO;

namespace HotelService
{
    [System.ServiceModel.ServiceContract]
    public interface IHotelService
    {
        [System.ServiceModel.OperationContract]
        [System.ServiceModel.Web.WebInvoke(Method = "POST", RequestFormat = System.ServiceModel.Web.WebMessageFormat.Xml, ResponseFormat = System.ServiceModel.Web.WebMessageFormat.Xml, BodyStyle = System.ServiceModel.Web.WebMessageBodyStyle.Wrapped)]
        string GetData(Stream pRequest);
    }
    public class Service1 : IHotelService
    {
        public string GetData(Stream pRequest)
        {
            // Stays empty if anything below throws, so the caller gets an empty string rather than
            // a fault.
            string response = string.Empty;
            try
            {
                var handler = new HotelHandler();
				StreamReader reader = new StreamReader(pRequest);
                response = handler.ProcessRequest(reader.ReadToEnd());                
            }
            catch (Exception ex)
            {
                Audit.Add(Guid.NewGuid().ToString(), EventType.Exception.ToString(), "Exception in GetData:-" + ex.Message, ex.ToString(), "", false, "", "", 0, 0);
            }

            return response;
        }      
    }
}
