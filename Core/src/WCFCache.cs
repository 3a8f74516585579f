using System.Collections.Concurrent;

namespace Core
{
    /// <summary>
    /// Process-wide cache of back-office lookups, shared by all request threads. A key never set,
    /// or set to null, reads as null.
    /// </summary>
    public class WCFCache
    {
        public static readonly WCFCache Current = new WCFCache();

        private readonly ConcurrentDictionary<string, object> items = new ConcurrentDictionary<string, object>();

        public object this[string key]
        {
            get
            {
                object value;
                items.TryGetValue(key, out value);
                return value;
            }
            set { items[key] = value; }
        }
    }
}
