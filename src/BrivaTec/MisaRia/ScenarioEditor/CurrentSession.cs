/*
 * Holds the editor's login state in static properties that any class reads without an instance. A
 * non-null Token marks the session as connected, and the user details supply author names, with a
 * default Admin user when none was set.
 */
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Lms;
using UnityEngine;

namespace BrivaTec.MisaRia.ScenarioEditor
{
	public class CurrentSession : MonoBehaviour
	{
		#region Accessors

		public static string Token { get; set; }
		public static UserInformation UserInformation { get; set; }
		public static Common.Data.Scenario Scenario { get; set; }

		#endregion

		#region Public methods

		public static void CreateUserInformation()
		{
			UserInformation = new UserInformation
			{
				Id = 0,
				FirstName = "Admin",
				LastName = "",
			};
		}

		public static bool IsConnected() => Token != null;

		public static string GetUserName()
		{
			if (UserInformation == null)
			{
				Debug.LogWarning("No user name in the current session. Using default 'Admin' information.");

				CreateUserInformation();
			}

			string userName = UserInformation.FirstName;

			// FirstName and LastName are joined with one space only when LastName is non-empty, so
			// the default user yields just Admin.
			if (!UserInformation.LastName.IsNullOrEmpty())
			{
				userName += " " + UserInformation.LastName;
			}

			return userName;
		}

		#endregion
	}
}
