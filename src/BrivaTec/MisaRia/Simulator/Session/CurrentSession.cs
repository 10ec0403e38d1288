using System;
using BrivaTec.MisaRia.Common.Data;
using BrivaTec.MisaRia.Common.Lms;
using BrivaTec.MisaRia.Simulator.Plots;
using BrivaTec.MisaRia.Simulator.Saves;
using BrivaTec.MisaRia.Simulator.Scenarios;
using UnityEngine;
using Scenario = BrivaTec.MisaRia.Common.Data.Scenario;

namespace BrivaTec.MisaRia.Simulator.Session
{
    /// <summary>
    /// Process-wide session state shared across scenes. Values last until overwritten, and Verify
    /// fills any that are missing with local defaults.
    /// </summary>
    public static class CurrentSession
    {
        //*name of the single local default scenario file present in the data folder.*
        private static string _defaultScenarioFile = "Default.json";

        //*name of the single local default plot file and plot data file present in the data folder.*
        private static string _defaultParcelName = "Mountain";

        /// <summary>
        /// Gets and sets the current user token.
        /// </summary>
        public static string Token { get; set; }
        /// <summary>
        /// Gets and sets the user information if the user is connected.
        /// </summary>
        public static UserInformation UserInformation { get; set; }
        /// <summary>
        /// Gets and sets the data of the current scenario.
        /// </summary>
        public static Scenario Scenario { get; set; }
        /// <summary>
        /// Gets and sets the data of the current save.
        /// </summary>
        public static Save Save { get; set; }
        /// <summary>
        /// Returns if the user is connected.
        /// </summary>
        /// <returns></returns>
        public static bool IsConnected() => Token != null;

        /// <summary>
        /// Verify that all CurrentSession variables are not null. If they are null, creates a valid variable based on the default scenario and default parcel.
        /// </summary>
        public static void Verify()
        {
            VerifyUserInformation();

            // Scenario must be resolved before Save, because CreateSave copies the scenario's Id
            // and FileName and only logs an error while Scenario is null.
            if (Scenario == null)
            {
                Debug.LogWarning($"No scenario data in the current session. Getting default scenario data.");
                // If the default file cannot be read, Scenario stays null and the save step below
                // leaves Save null too.
                GetDefaultScenario();
            }

            if (Save == null)
            {
                Debug.LogWarning($"No save data in the current session. Creating new save data for the current scenario data.");
                CreateSave();
            }
        }

        /// <summary>
        /// Verifies the user information data of the current session and creates a default user information if there is none.
        /// </summary>
        public static void VerifyUserInformation()
        {
            if (UserInformation == null)
            {
                Debug.LogWarning($"No user information in the current session. Creating default user information.");

                CreateUserInformation();
            }
        }

        /// <summary>
        /// Creates a default user information.
        /// </summary>
        public static void CreateUserInformation()
        {
            // Offline placeholder with Id 0. Token is not set, so IsConnected stays false.
            UserInformation = new UserInformation
            {
                Id = 0,
                FirstName = "Hors-ligne",
                LastName = ""
            };
        }

        /// <summary>
        /// Gets the default local scenario.
        /// </summary>
        private static void GetDefaultScenario()
        {
            var defaultScenario = ScenarioManager.ReadLocalScenario(_defaultScenarioFile);

            // Scenario is left unchanged on failure, which means null when called from Verify.
            if (defaultScenario == null)
            {
                Debug.LogError("No 'Scenario_Default.json' scenario file found.");
                return;
            }

            Scenario = defaultScenario;
        }

        /// <summary>
        /// Creates a save data from the current scenario data.
        /// </summary>
        public static void CreateSave()
        {
            if (Scenario == null)
            {
                Debug.LogError("No scenario data in the current session. Cannot create a new save data.");
                return;
            }

            // IsLocal reflects the token at creation time and is not updated here if the user
            // connects later. The parcel is always the default local one, whatever the scenario.
            Save = new Save
            {
                IsLocal = !IsConnected(),
                ParcelFilePath = PlotManager.GetLocalPlotFilePath(_defaultParcelName),
                ParcelDataPath = PlotManager.GetLocalPlotDataPath(_defaultParcelName),
                CreationDate = DateTime.Now,
                IsAuto = true,
                ScenarioId = Scenario.Id,
                ScenarioFileName = Scenario.FileName
            };
        }
    }
}
