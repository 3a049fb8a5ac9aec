/*
 * Data model for the app state XML file, carrying only the last run version string.
 */
using System.Runtime.Serialization;

namespace TalviRio.AutoLaunch.Model
{
    [DataContract(Name = "AppState", Namespace = "")]
    public class AppState
    {
        [DataMember(Name = "LastRunVersion")]
        public string LastRunVersion
        {
            get; set;
        }
    }
}
