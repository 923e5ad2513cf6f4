/*
 * The fields of a NetEase error answer, each shown by ApiError's ToString as a name and a value.
 */
namespace selnoNia.APIs.Providers.NetEase
{
    public class NetEaseError : ApiError
    {
        public string error_code { get; set; }
        public string error { get; set; }
        public string request { get; set; }
        public string message_code { get; set; }
    }
}
