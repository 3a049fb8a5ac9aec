// Stand-in for the host SDK's user information: the current user, with the login name standing
// for the Windows SID.
using System;

namespace Evritra.Modern.Utilities.Services.SystemContext.Shared
{
    public class UserInformationProvider
    {
        public static UserInformationProvider Instance { get; } = new UserInformationProvider();

        public UserInformation GetUserInformation()
        {
            return new UserInformation { SID = Environment.UserName };
        }
    }

    public class UserInformation
    {
        public string SID { get; set; }
    }
}
