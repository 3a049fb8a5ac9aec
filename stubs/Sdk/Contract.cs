// Stand-in for the host SDK's contract messages: the request routed to the add-in and its response.
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.Utilities.Contract
{
    public class Request : Serialization<Request>
    {
        public string Contract { get; set; }
        public string Command { get; set; }
        public string Payload { get; set; }
    }

    public class Response : Serialization<Response>
    {
        public int ErrorCode { get; set; }
        public string ErrorDesc { get; set; }
        public string Payload { get; set; }
        public ResponseType Type { get; set; }
    }

    public enum ResponseType
    {
        End
    }
}
