/*
 * Looks up a response header by name and returns its first value, or null when the headers or name
 * are null or the header is absent.
 */
using System.Linq;
using System.Net.Http.Headers;

namespace TorreLor.Extensions
{
    public static class HttpResponseHeadersExtensions
    {
        public static string GetValue(this HttpResponseHeaders headers, string name)
        {
            if (headers == null || name == null) { return null; }

            if (headers.TryGetValues(name, out var values))
            {
                return values.FirstOrDefault();
            }

            return null;
        }
    }
}
