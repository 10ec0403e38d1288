using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Lms;
using Scenario = BrivaTec.MisaRia.Common.Data.Scenario;

namespace CYVARO.MisaRia.ParcelEditor
{
    using UnityEngine;

    /// <summary>
    /// Class who says if the user is connected
    /// </summary>
    public class ParcelEditorSession : MonoBehaviour
    {
        /// <summary>
        /// User token
        /// </summary>
        public static string Token { get; set; }

        /// <summary>
        /// User informations
        /// </summary>
        public static UserInformation UserInformation{ get; set; }

        /// <summary>
        /// Scenario for run the application
        /// </summary>
        public static Scenario Scenario { get; set; }

        /// <summary>
        /// Create local informations
        /// </summary>
        public static void CreateUserInformation()
        {
            // This is a local fallback user with id 0 and an empty last name, so GetUserName
            // returns just "Admin".
            UserInformation = new UserInformation() { Id = 0, FirstName = "Admin", LastName = "" };
        }

        /// <summary>
        /// Is the user connected
        /// </summary>
        /// <returns></returns>
        public static bool IsConnected()
        {
            // Only the presence of a token is checked, not its validity.
            return (Token != null);
        }

        /// <summary>
        /// Get user name to display it in the interface
        /// </summary>
        /// <returns></returns>
        public static string GetUserName()
        {
            // The fallback user is kept in the static property, so later calls skip the warning
            // until it is cleared.
            if (UserInformation == null)
            {
                Debug.LogWarning("No user name in the current session. Using default 'Admin' information.");
                CreateUserInformation();
            }

            string userName = UserInformation.FirstName;

            // The last name is appended after a space only when it has content.
            if (!UserInformation.LastName.IsNullOrEmpty())
            {
                userName = userName + " " + UserInformation.LastName;
            }

            return userName;
        }
    }
}
