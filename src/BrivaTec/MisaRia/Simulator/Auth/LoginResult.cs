/*
 * Result of a login attempt. On the early failure paths only Status and Message are filled, and
 * the other fields keep their defaults.
 */
namespace BrivaTec.MisaRia.Simulator.Auth
{
    public class LoginResult
    {
        public LoginStatus Status;
        public string Message;

        public int UserId;
        public string FirstName;
        public string LastName;
        public int SessionId;

        // Additional version info from API.
        public string AppVersion;
        public string LatestVersion;
        public bool NewVersionAvailable;
    }
}
