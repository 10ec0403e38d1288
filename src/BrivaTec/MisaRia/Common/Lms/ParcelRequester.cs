/*
 * Static helpers that call the learning management system's parcel endpoints through Requester,
 * each passing the caller's token. Replies wrap their payload under a "parcels" or "parcel" key,
 * so each call deserializes into a private wrapper struct and returns its inner field.
 * CreateParcel returns only the id from its reply, and GetParcel and UpdateParcel take that id as
 * their argument.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using BrivaTec.Framework.LearningManagementSystemConnection;
using UnityEngine;


namespace BrivaTec.MisaRia.Common.Lms
{

    public class ParcelRequester : MonoBehaviour
    {

        /// <summary>
        /// Shape of the list reply; if the "parcels" key is absent, Parcels stays null and that
        /// null is returned.
        /// </summary>
        private struct ParcelListRequest
        {
            [JsonProperty("parcels")]
            public List<Parcel> Parcels;
        }

        private struct ParcelRequest
        {
            [JsonProperty("parcel")]
            public Parcel Parcel;
        }



        public static async UniTask<List<Parcel>> GetParcelList(string token){
            return JsonConvert.DeserializeObject<ParcelListRequest>(await Requester.SendRequest(RequestMethod.GET, "/api/v1/parcels", token)).Parcels;
        }

        public static async UniTask<Parcel> GetParcel(string token, int id){
            return JsonConvert.DeserializeObject<ParcelRequest>(await Requester.SendRequest(RequestMethod.GET, "/api/v1/parcels/" + id, token)).Parcel;
        }
        
        public static async UniTask<int> CreateParcel(string token){
            // Reads Parcel.Id directly, so a reply without a "parcel" object throws a
            // NullReferenceException instead of returning a value.
            return JsonConvert.DeserializeObject<ParcelRequest>(await Requester.SendRequest(RequestMethod.POST, "/api/v1/parcels/create_id", token)).Parcel.Id;
        }

        /// <summary>
        /// Sends a multipart PATCH with the file and five parcel attributes as text fields, then
        /// returns the parcel from the reply. SizeUnit is sent as its enum member name in lower
        /// case.
        /// </summary>
        public static async UniTask<Parcel> UpdateParcel(string token, int id, byte[] fileContent, string fileName, Parcel parcel){

            var fileFormLine = new RequestFormLine("parcel[file]", fileContent, fileName);
            var nameFormLine = new RequestFormLine("parcel[name]", parcel.Name);
            var sizeFormLine = new RequestFormLine("parcel[size]", parcel.Size.ToString());
            var sizeUnitFormLine = new RequestFormLine("parcel[size_unit]", parcel.SizeUnit.ToString().ToLower());
            var settlementAgeFormLine = new RequestFormLine("parcel[settlement_age]", parcel.SettlementAge.ToString());
            var densityFormLine = new RequestFormLine("parcel[density]", parcel.Density.ToString());

            return JsonConvert.DeserializeObject<ParcelRequest>(await Requester.SendRequest(RequestMethod.PATCH, "/api/v1/parcels/" + id, token, fileFormLine, nameFormLine, sizeFormLine, sizeUnitFormLine, settlementAgeFormLine, densityFormLine)).Parcel;
        }

        /// <summary>
        /// Unlike the calls above, this takes a full url from the caller instead of building a path
        /// from an id.
        /// </summary>
        public static async UniTask<byte[]> DownloadFile(string token, string url){
            return await Requester.SendByteDownloadRequest(url, token);
        }
    }

}
