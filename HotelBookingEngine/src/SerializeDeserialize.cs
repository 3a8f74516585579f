namespace HotelBookingEngine
{
    /// <summary>
    /// Reads a supplier's XML node or document into its model class.
    /// </summary>
    public class SerializeDeserialize<T>
    {
        public T DeserializeData(string xml)
        {
            return Core.Common.Deserialize<T>(xml);
        }
    }
}
