using System.Collections.Generic;
using System.Xml.Serialization;

namespace HotelSources
{
    /// <summary>
    /// PreBook response: &lt;preBookResult&gt; with PreBookCode, Price, Notes and CancellationPolicies.
    /// </summary>
    [XmlRoot("preBookResult")]
    public class PreBookResult
    {
        public string PreBookCode { get; set; }
        public PreBookPrice Price { get; set; }
        public PreBookNotes Notes { get; set; }
        public CancellationPolicies CancellationPolicies { get; set; }
    }

    /// <summary>
    /// &lt;Price currency="..."&gt;total&lt;/Price&gt;
    /// </summary>
    public class PreBookPrice
    {
        [XmlText]
        public string Text { get; set; }
    }

    public class PreBookNotes
    {
        public PreBookNote Note { get; set; }
    }

    /// <summary>
    /// &lt;Note&gt; holding one &lt;Text&gt; per note line.
    /// </summary>
    public class PreBookNote
    {
        [XmlElement("Text")]
        public List<string> Text { get; set; }
    }

    public class CancellationPolicies
    {
        [XmlElement("CancellationPolicy")]
        public List<CancellationPolicy> CancellationPolicy { get; set; }
    }

    /// <summary>
    /// One policy: Deadline is hours before check-in (absent when none), Percentage of the stay charged.
    /// </summary>
    public class CancellationPolicy
    {
        public string Text { get; set; }
        public int? Deadline { get; set; }
        public decimal Percentage { get; set; }
    }
}
