/*
 * A clickable shrub in the scene. Start hooks its RaycastInteractiveItem click-end event to a
 * handler that logs the object's name. ApplyData moves it to its ShrubData position and sizes a
 * capsule collider from the data's height. DeactivateAllRenderers hides it by turning off the LOD
 * group and every child renderer.
 */
using BrivaTec.Framework.Interaction;
using BrivaTec.MisaRia.Simulator.ForestEntities;
using BrivaTec.MisaRia.Simulator.Terrain;
using UnityEngine;


namespace BrivaTec.MisaRia.Simulator.Shrubs
{
    
    public class Shrub : MonoBehaviour, IForestEntity
    {
        public ShrubData ShrubData { get; set; }
        public int VariationIndex { get; set; }
        public GameObject GameObject => gameObject;
        [SerializeField] private CapsuleCollider _collider;
        public bool IsVisible { get; set; }

        public IForestEntityData Data
        {
            get => ShrubData;
            set => ShrubData = value as ShrubData;
        }

        private void Start()
        {
            // GetComponent returns null when no RaycastInteractiveItem is on this GameObject, and
            // the next line would then throw, so that component must be attached here.
            var raycastInteractive = GetComponent<RaycastInteractiveItem>();
        
            raycastInteractive.OnClickEnd.AddListener(ShowUI);
            raycastInteractive.CursorColor = Color.green;
            raycastInteractive.InteractionDistance = 5f;
        }

        /// <summary>
        /// Click callback, logs the clicked object.
        /// </summary>
        /// <param name="arg0"></param>
        private void ShowUI(object arg0)
        {
            Debug.Log($"Clicked {name}");
        }

        public void DeactivateAllRenderers()
        {
            var lodGroup = GetComponent<LODGroup>();
        
            if (lodGroup)
            {
                lodGroup.enabled = false;
            }
        
            var renderers = GetComponentsInChildren<Renderer>();
        
            foreach (var renderer in renderers)
            {
                renderer.enabled = false;
            }
        }
        
        public void ApplyData()
        {
            transform.position = ShrubData.Position;

            // A collider assigned in the Inspector is reused; otherwise one is added on the first
            // call and kept for later calls.
            if (!_collider)
            {
                _collider = gameObject.AddComponent<CapsuleCollider>();
            }
               
            _collider.height = ShrubData.Height;
            _collider.radius = 1;
        }
    }
}
