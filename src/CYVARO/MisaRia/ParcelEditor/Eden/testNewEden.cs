/*
 * When F1 is pressed, this MonoBehaviour loads a parcel through EdenParcelManager and logs whether
 * the load succeeded.
 */
using UnityEngine;
using BrivaTec.MisaRia.Simulator.Eden;

namespace CYVARO.MisaRia.ParcelEditor.Eden
{
    public class testNewEden : MonoBehaviour
    {
        public string _parcelName = "tiny_0";
        public string _parcelSaveName = "tinyB_0";
        public string _parcelsPath = "Data/RecentJS";
        private void Update()
        {
            if(Input.GetKeyDown(KeyCode.F1))
            {
                // The path is built as folder + "/" + name, so the defaults give
                // "Data/RecentJS/tiny_0".
                bool success = EdenParcelManager.Load(_parcelsPath + "/" + _parcelName);
                
                Debug.Log("Load parcel : " + success);
            }
        }

    }

    
}
