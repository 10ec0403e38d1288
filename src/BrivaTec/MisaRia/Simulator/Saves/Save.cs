/*
 * Holds a saved simulation session: scenario progress, questionnaire answers, marking totals,
 * placed equipment and planted saplings. It also carries runtime-only location and date data,
 * which Newtonsoft.Json skips because of the JsonIgnore attributes.
 */
using UnityEngine;
using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.Eden;
using BrivaTec.MisaRia.Simulator.Equipments;
using BrivaTec.MisaRia.Common.Data;
using System;
using Newtonsoft.Json;

namespace BrivaTec.MisaRia.Simulator.Saves
{
    public class Save
    {
        /// <summary>
        /// The properties marked JsonIgnore from here down are set at runtime and are never written
        /// to or read from the save JSON.
        /// </summary>
        [JsonIgnore]
        public bool IsLocal {get;set;}
        [JsonIgnore]
        public string OnlineFolderUrl { get; set; }
        [JsonIgnore]
        public string OnlineFolderPath { get; set; }
        [JsonIgnore]
        public string OnlineParcelFolderPath { get; set; }
        [JsonIgnore]
        public string ParcelFilePath { get; set; }
        [JsonIgnore]
        public string ParcelDataPath { get; set; }
        [JsonIgnore]
        public DateTime CreationDate { get; set; }

        public string Name { get; set; }
        public bool IsAuto { get; set; }

        public int ScenarioId { get; set; }
        public string ScenarioFileName { get; set; }
        public int ScenarioCurrentStep { get; set; }
        public int ScenarioQuestionnaireTimerSeconds { get; set; }

        /// <summary>
        /// Get-only with an initializer, so during deserialization the JSON reader adds entries to
        /// this existing dictionary instead of replacing it; each int key maps to a list of answer
        /// strings.
        /// </summary>
        public Dictionary<int, List<string>> ScenarioQuestionnaireAnswers { get; } = new Dictionary<int, List<string>>();

        public MarkingInfo TotalMarkingInfo { get; set; }
        public List<EquipmentData> Equipments { get; } = new List<EquipmentData>();

        public List<SaplingData> Saplings { get; } = new List<SaplingData>();

        public class EquipmentData
        {
            public InternalEquipmentType EquipmentType;
            public Vector3 Position;
            public Quaternion Rotation;
            public Vector3 Scale;
            public AreaData Area;
        }

        public class SaplingData
        {
            public TreeSpecies TreeSpecies;
            public Vector3 Position;
            public bool IsProtected;
        }
    }
}
