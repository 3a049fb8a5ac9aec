// Stand-in for the Windows package manager: the current user's installed packages are read from
// packages.json in the folder named by TALVIRIO_STUB_DATA (none when it is missing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName)
        {
            string path = Path.Combine(Environment.GetEnvironmentVariable("TALVIRIO_STUB_DATA") ?? string.Empty, "packages.json");
            if (!File.Exists(path))
            {
                return Enumerable.Empty<Package>();
            }

            return JsonConvert.DeserializeObject<List<Package>>(File.ReadAllText(path))
                .Where(package => string.Equals(package.Id.FamilyName, packageFamilyName, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Windows.ApplicationModel
{
    public class Package
    {
        public PackageId Id { get; set; }
    }

    public class PackageId
    {
        public string FamilyName { get; set; }
        public PackageVersion Version { get; set; }
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }
}
