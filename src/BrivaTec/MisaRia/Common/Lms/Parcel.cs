/*
 * JSON records for a parcel: its size and unit, settlement age and density, plus details of an
 * attached file.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace BrivaTec.MisaRia.Common.Lms
{
    public struct Parcel
    {
        [JsonProperty("id")] public int Id;

        [JsonProperty("name")] public string Name;

        [JsonProperty("size")] public int Size;

        [JsonProperty("size_unit")] public ParcelSizeUnit SizeUnit;

        [JsonProperty("settlement_age")] public int SettlementAge;

        [JsonProperty("density")] public int Density;

        /// <summary>
        /// Parcel is a struct, so copying a Parcel also copies this nested file record by value.
        /// </summary>
        [JsonProperty("file")] public ParcelFileInformation File;
    }
    
    public struct ParcelFileInformation
    {
        [JsonProperty("name")] public string Name;

        [JsonProperty("file_name")] public string FileName;

        [JsonProperty("content_type")] public string ContentType;

        [JsonProperty("attachment")] public string Url;

        [JsonProperty("created_at")] public DateTime CreationDate;
    }
    
    /// <summary>
    /// EnumMember sets the JSON text for each unit; with no StringEnumConverter, Newtonsoft writes
    /// the numbers 0 and 1 instead.
    /// </summary>
    public enum ParcelSizeUnit { [EnumMember(Value = "hectare")] Hectare, [EnumMember(Value = "quartz")] Quart }
}
