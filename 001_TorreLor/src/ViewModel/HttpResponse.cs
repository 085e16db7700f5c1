/*
 * Holds a string value, an error code and an error flag, with no behaviour.
 */
namespace TorreLor.ViewModel
{
    public class HttpResponse
    {
        public string Value { get; set; }

        public string ErrorCode { get; set; }

        public bool Error { get; set; }
    }
}
