/*
 * Makes this object's camera render only the OverAll layer and removes that layer from the parent
 * camera, so those objects are drawn by the overlay alone.
 */
using UnityEngine;

namespace CYVARO.MisaRia.ParcelEditor
{
    public class overlayCamManager : MonoBehaviour
    {
        private Camera _followingCam;
        private Camera _overlayCam;

        private void Awake()
        {
            _followingCam = transform.parent.GetComponent<Camera>();
            _overlayCam = GetComponent<Camera>();
        }

        public void enableCam(bool enable)
        {
            // Null before Awake has run or when no Camera component sits on this object.
            if (_overlayCam == null)
            {
                return;
            }
            _overlayCam.enabled = enable;
            _overlayCam.cullingMask = LayerMask.GetMask("OverAll");
            _followingCam.cullingMask &= ~LayerMask.GetMask("OverAll");
        }
    }
}
