using Newtonsoft.Json;
using BrivaTec.Framework.Core;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BrivaTec.MisaRia.Common.Data
{

    /// <summary>
    /// Represents a scenario which will be run into the <see cref="TVRScene"/>.
    /// <para></para>
    /// <para></para>
    /// A scenario can be represented as:
    /// <para></para>
    /// - A folder containing a text file with the scenario definition (in json format) and every files associated with it, as images (for introduction, activities...), .obj (for beacons...) or .mtl and .png files (for beacons' textures...). 
    /// <para></para>
    /// - or a zip file containing the previously described folder, with an additional file containing a hash of the zip file, used to check its integrity.
    /// </summary>
    public class Scenario
    {
        /// <summary>
        /// These runtime-only fields are skipped by both serialization and IsFullyDefined.
        /// </summary>
        [JsonIgnore]
        public bool IsLocal;
        [JsonIgnore]
        public int Id;
        [JsonIgnore]
        public string FileName;
        [JsonIgnore]
        public DateTime ModificationDate;


        /// <summary>
        /// Displayed title present top right in the basket main window.
        /// </summary>
        public string Title;

        /// <summary>
        /// Name of the author.
        /// </summary>
        public string Author;

        /// <summary>
        /// Color used for the scenario representation (at the file selection for example) and the color of every <see cref="Activity.Title"/> in <see cref="TablettePanelMenu"/> (of the basket).
        /// </summary>
        public DisplayColor Color;

        /// <summary>
        /// Description which is displayed in the scenario manager when file is downloaded.
        /// </summary>
        public string Description;

        /// <summary>
        /// Id of the course.
        /// </summary>
        public int CourseId;

        /// <summary>
        /// Name of the course.
        /// </summary>
        public string CourseName;

        /// <summary>
        /// The course's modules, with id and name.
        /// </summary>
        public Dictionary<int, string> Modules;

        /// <summary>
        /// The course's skills, with id and name.
        /// </summary>
        public Dictionary<int, string> Skills;

        /// <summary>
        /// Year of the course.
        /// </summary>
        public int Year;

        /// <summary>
        /// Id of the parcel.
        /// </summary>
        public int ParcelId;

        /// <summary>
        /// Name of the parcel.
        /// </summary>
        public string ParcelName;

        /// <summary>
        /// Displayed only at the beginning of the scenario.
        /// </summary>
        public Introduction Introduction;

        /// <summary>
        /// Activity are all the elements that are present in the basket.
        /// <para></para>
        /// Display of the activities in the user interface will follow the order they are present in the list.
        /// </summary>
        public List<IActivity> Activities;

        /// <summary>
        /// Beacons are reference points placed in the environnement and able to trigger events when user is looking at them.
        /// </summary>
        public List<Beacon> Beacons;

        /// <summary>
        /// Each case reuses the RGB of an activity or task type. Any value without a case falls
        /// back to white.
        /// </summary>
        public Color GetColor(){
            switch(Color){
                case DisplayColor.Red: return new Color(0.73f, 0.27f, 0.15f);
                case DisplayColor.Orange: return new Color(0.73f, 0.55f, 0.16f);
                case DisplayColor.Yellow: return new Color(0.73f, 0.73f, 0.18f);
                case DisplayColor.Green: return new Color(0.47f, 0.73f, 0.16f);
                case DisplayColor.Blue: return new Color(0.22f, 0.56f, 0.73f);
                case DisplayColor.Purple: return new Color(0.64f, 0.28f, 0.73f);
                default: return UnityEngine.Color.white;
            }
        }

        /// <summary>
        /// Checks public instance fields only, not properties such as those on activities. It stops
        /// at the first null field and logs only that field's name. Empty strings, lists and
        /// dictionaries count as defined.
        /// </summary>
        public bool IsFullyDefined(){
            FieldInfo[] fields = GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach(FieldInfo field in fields){
                // Non-nullable value types such as int, DateTime and DisplayColor can never be
                // null, so they are skipped. Nullable types such as int? are still checked.
                if(field.FieldType.IsValueType && Nullable.GetUnderlyingType (field.FieldType) == null) continue;
                // Ignored fields are never loaded from JSON, so a null there does not mean the
                // scenario file is incomplete.
                if(field.IsDefined(typeof(JsonIgnoreAttribute))) continue;
                if(field.GetValue(this) == null){
                    Debug.LogWarning("The field " + field.Name + " is not defined.");
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Displayed when scenario launches.
    /// </summary>
    public class Introduction
    {
        public string Context;
        public string JobSituation;
    }

}
