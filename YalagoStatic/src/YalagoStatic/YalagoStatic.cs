/*
 * Language-keyed text, image and facility types give Establishment its descriptive fields, and
 * Rootobject holds a list of facility definitions keyed by FacilityId.
 */
namespace YalagoStatic
{
    public class SaticData
    {
        /// <summary>
        /// Establishment resolves to the global-namespace class, since this namespace declares no
        /// type of that name.
        /// </summary>
        public Establishment Establishment { get; set; }
    }
    public class Description
    {
        /// <summary>
        /// Only en and es have properties, so text in any other language has no field here.
        /// </summary>
        public string en { get; set; }
        public string es { get; set; }
    }
    public class Summary
    {
        public string en { get; set; }
        public string es { get; set; }
    }
    public class Image
    {
        public string EstablishmentImageId { get; set; }
        public string Url { get; set; }
        public object Description { get; set; }
    }
    public class Facility
    {
        public int FacilityId { get; set; }
        public object Description { get; set; }
    }

    public class Rootobject
    {
        public Datum[] Data { get; set; }
    }

    public class Datum
    {
        public string FacilityGroup { get; set; }
        public int FacilityId { get; set; }
        public string FacilityType { get; set; }
        public string Title { get; set; }
    }

}
