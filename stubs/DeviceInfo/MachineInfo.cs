// Stand-in for the device-info service's contract: the device facts it reports.
using Evritra.VantageService.Utilities.SerializeUtil;

namespace Evritra.VantageService.DeviceInfo.Contract
{
    public class MachineInfo : Serialization<MachineInfo>
    {
        public OsInfo Os { get; set; }
        public BiosInfo Bios { get; set; }
        public bool IsGaming { get; set; }
    }

    public class OsInfo
    {
        public string Geo { get; set; }
        public string Locale { get; set; }
        public string FirstRunDate { get; set; }
        public string Version { get; set; }
    }

    public class BiosInfo
    {
        public string Brand { get; set; }
        public string Family { get; set; }
        public string Mtm { get; set; }
    }
}
