// Stand-in for the host SDK's add-in environment: the host sets the cloud settings.
using System.Collections.Generic;

namespace Evritra.VantageService.Utilities.Addin
{
    public static class AddinEnvironment
    {
        public static Dictionary<string, string> CloudSettings { get; set; }
    }
}
