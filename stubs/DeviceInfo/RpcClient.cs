// Stand-in for the host service that the RPC client reaches. It answers from device-info.json in
// the folder named by TALVIRIO_STUB_DATA, which stands for the machine's BIOS and OS; without that
// file the service is not running and every request throws.
using System;
using System.IO;
using Evritra.VantageService.DeviceInfo.Contract;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;

namespace Evritra.Vantage
{
    public class RpcClient
    {
        private readonly string serviceId;

        public RpcClient(string serviceId)
        {
            this.serviceId = serviceId;
        }

        public string MakeRequest(string requestJson)
        {
            string path = Path.Combine(Environment.GetEnvironmentVariable("TALVIRIO_STUB_DATA") ?? string.Empty, "device-info.json");
            if (!File.Exists(path))
            {
                throw new InvalidOperationException($"Service {serviceId} is not running: {path} not found.");
            }

            string deviceInfo = File.ReadAllText(path);
            Request request = Request.FromJson(requestJson);
            var response = new Response { Type = ResponseType.End };
            switch (request.Contract + "/" + request.Command)
            {
                case "VantageService.DeviceInfo/Get-DeviceInfo":
                    response.Payload = deviceInfo;
                    break;
                case "VantageService.OOBE/Calc-QuietPeriod":
                    // Quiet within the first hour after the first run.
                    var firstRun = DateTimeOffset.Parse(MachineInfo.FromJson(deviceInfo).Os.FirstRunDate);
                    response.Payload = new JObject { ["isQuietPeriod"] = DateTimeOffset.Now - firstRun <= TimeSpan.FromHours(1) }.ToString();
                    break;
                default:
                    response.ErrorCode = 1;
                    response.ErrorDesc = $"Unknown command {request.Contract}/{request.Command}";
                    break;
            }

            return response.ToJson();
        }
    }
}
