/*
 * Edits a rectangular fence enclosure with four corner handles. Dragging a handle rescales it
 * between that corner and the fixed opposite corner, and StartMoving drags the whole fence.
 * FixedUpdate raycasts the mouse onto the terrain and feeds the hit point to the active drag.
 * Update writes Center, Rotation, Width and Length to the fence transform and the handles, and
 * ends drags on mouse release. Validity combines an area bounds check on the corners with overlap
 * against other enclosures, and is shown through the cube's colour and alpha.
 */
using System;
using System.Collections.Generic;
using BrivaTec.Framework.Core;
using TMPro;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class FenceScaler : MonoBehaviour
    {
        /// <summary>
        /// The transform scaled to Width by Length. Its children are stretched vertically in Start.
        /// </summary>
        [field: SerializeField] public Transform Fence { get; private set; }

        [SerializeField] private Transform _handleTopRight;
        [SerializeField] private Transform _handleBottomRight;
        [SerializeField] private Transform _handleBottomLeft;
        [SerializeField] private Transform _handleTopLeft;
        [SerializeField] private TMP_Text _idText;
        [Tooltip("Used to calculate fence x,z rotation on a hill")]
        [SerializeField] private UnityEngine.Terrain _terrain;

        /// <summary>
        /// Each fence child gets a vertical scale of twice this value.
        /// </summary>
        [field: SerializeField] public float Height { get; private set; }

        [SerializeField] private MeshRenderer _cubeRenderer;
        [SerializeField] private Color _validColor;
        [SerializeField] private Color _invalidColor;
        [SerializeField] private Transform _enclosureTrigger;

        private bool _isCollisionValid = true;
        private bool _isCornerPositionsValid = true;

        /// <summary>
        /// Enclosures currently overlapping the trigger. Validity is restored only when this list
        /// becomes empty again.
        /// </summary>
        private List<Collider> _collidedEnclosures = new List<Collider>();

        public bool IsPositionValid => _isCollisionValid && _isCornerPositionsValid;

        private bool _isScaling;
        private bool _scaleWithDiameterTRtoBL;
        private bool _isMoving;
        private bool _isSelected;

        private Vector3 _oppositeCornerPosition;

        private Camera _camera;

        private float _width;

        public float Width
        {
            get { return _width;}
            set { _width = value; IsDirty = true;}
        }

        private float _length;

        public float Length
        {
            get { return _length;}
            set { _length = value; IsDirty = true;}
        }
        
        private float _spacing;

        public float Spacing
        {
            get { return _spacing;}
            // Scales the trigger so it reaches Spacing beyond the fence. For Width 10, Length 20
            // and Spacing 2, the local scale is (1.2, 50, 1.1). The guard skips the scale while
            // either size is zero, to avoid dividing by zero.
            set { _spacing = value; if (Width != 0 && Length != 0) _enclosureTrigger.localScale = new Vector3((Width + Spacing) / Width, 50, (Length + Spacing) / (Length)); IsDirty = true;}
        }
        
        private Vector3 _center;

        /// <summary>
        /// Set by every property setter that changes the shape or placement; OnEnable clears it.
        /// </summary>
        public bool IsDirty { get; set; }

        public Vector3 Center
        {
            get { return _center;}
            set
            {
                _center = value;
                
                // The height is always snapped to the terrain at the new x and z, whatever y was
                // passed. The ID label follows the centre.
                _center.y = _terrain.SampleHeight(_center);
                
                _idText.transform.position = _center;
                IsDirty = true;
            }
        }
        
        private Material _cubeMaterial;
        private float _rotation;

        public float Rotation
        {
            get { return _rotation;}
            set { _rotation = value; IsDirty = true; }
        }

        public float CursorTerrainSlope { get; private set; }
        public string Id { get; private set; }

        private void Start()
        {
            _camera = Camera.main;
            foreach (Transform trimmer in Fence)
            {
                // Each child of the fence is stretched to twice Height, with x and z left at 1.
                trimmer.localScale = new Vector3(1f, Height * 2f, 1f);
            }
            // Reading .material gives this renderer its own material instance, so colour changes
            // affect only this fence.
            _cubeMaterial = _cubeRenderer.material;
        }

        private void OnEnable()
        {
            // Reapplying Spacing rescales the trigger from the current sizes. IsDirty is reset
            // afterwards so enabling alone does not mark the fence as changed.
            Spacing = _spacing;
            IsDirty = false;
        }

        public void SetId(int id)
        {
            // For example, id 3 gives "C3", which is also shown on the label.
            Id = $"C{id}";
            _idText.SetText(Id);
        }

        private void Update()
        {
            // Transforms are written from the properties every frame before validity is checked,
            // so the check sees the handles in their new positions.
            UpdateFence();
            UpdateHandles();

            // Releasing the left mouse button ends any drag and resets all four handle colours.
            if (Input.GetMouseButtonUp(0))
            {
                _isScaling = false;
                _isMoving = false;
                _handleTopRight.GetComponent<RendererMaterialAccessor>().ChangeColor(0);
                _handleBottomRight.GetComponent<RendererMaterialAccessor>().ChangeColor(0);
                _handleBottomLeft.GetComponent<RendererMaterialAccessor>().ChangeColor(0);
                _handleTopLeft.GetComponent<RendererMaterialAccessor>().ChangeColor(0);
            }

            UpdateCornersPositionValidity();
        }

        private void UpdateCornersPositionValidity()
        {
            bool CheckPositionValidity(Vector3 position)
            {
                // A corner is valid only when both x and z lie strictly between 0 and 100 in world
                // space. A corner exactly on 0 or 100 counts as invalid.
                return position.x is > 0 and < 100 && position.z is > 0 and < 100;
            }
            
            _isCornerPositionsValid = CheckPositionValidity(_handleTopLeft.position) 
                                      && CheckPositionValidity(_handleBottomLeft.position) 
                                      && CheckPositionValidity(_handleTopRight.position) 
                                      && CheckPositionValidity(_handleBottomRight.position) ;
            
            UpdateValidity();
        }

        private void FixedUpdate()
        {
            // Only the Terrain layer is hit, up to 200 units from the camera. If the ray misses,
            // an active drag pauses instead of jumping.
            if (Physics.Raycast(_camera.ScreenPointToRay(Input.mousePosition), out var hit, 200f, LayerMask.GetMask("Terrain")))
            {
                // Calculate slope only if the ray hit the terrain
                CursorTerrainSlope = Vector3.Angle(hit.normal, Vector3.up);
                
                if (_isScaling)
                {
                    // The dragged corner follows the cursor, while the opposite corner stays where
                    // it was when the drag started.
                    ScaleWith2Corners(hit.point, _oppositeCornerPosition);
                }
                else if (_isMoving)
                {
                    Move(hit.point);
                }
            }
            else
            {
                CursorTerrainSlope = 0;
            }
        }
        
        private void UpdateFence()
        {
            Fence.transform.position = Center;
            Fence.transform.eulerAngles = new Vector3(0f, Rotation, 0f);
            Fence.transform.localScale = new Vector3(Width, 1f, Length);
        }
        
        private void UpdateHandles()
        {
            var rotation = Fence.transform.rotation;

            // The handles sit at the four corners of the rotated rectangle, raised 80 units above
            // the centre.
            _handleTopRight.position = Center + rotation * new Vector3(Width / 2f, 80f ,Length / 2f);
            _handleBottomRight.position = Center + rotation * new Vector3(Width / 2f, 80 ,-Length / 2f);
            _handleTopLeft.position = Center + rotation * new Vector3(-Width / 2f, 80 ,Length / 2f);
            _handleBottomLeft.position = Center + rotation * new Vector3(-Width / 2f, 80 ,-Length / 2f);
        }

        public void ScaleFromTopRight()
        {
            _isScaling = true;
            OnModifyStart?.Invoke(this);

            // The corner opposite the grabbed one is stored once, so it stays fixed for the whole
            // drag.
            _oppositeCornerPosition = _handleBottomLeft.position;
            _scaleWithDiameterTRtoBL = true;
        }
        
        public void ScaleFromBottomRight()
        {
            _isScaling = true;
            OnModifyStart?.Invoke(this);

            _oppositeCornerPosition = _handleTopLeft.position;
            _scaleWithDiameterTRtoBL = false;
        }
        
        public void ScaleFromTopLeft()
        {
            _isScaling = true;
            OnModifyStart?.Invoke(this);

            _oppositeCornerPosition = _handleBottomRight.position;
            _scaleWithDiameterTRtoBL = false;
        }
        
        public void ScaleFromBottomLeft()
        {
            _isScaling = true;
            OnModifyStart?.Invoke(this);

            _oppositeCornerPosition = _handleTopRight.position;
            _scaleWithDiameterTRtoBL = true;
        }

        private void ScaleWith2Corners(Vector3 pos1, Vector3 pos2)
        {
            // The new centre is the midpoint of the two corners. The height is then replaced by
            // the terrain height in the Center setter.
            var mid = (pos1 + pos2) * 0.5f;
            Center = new Vector3(mid.x, Center.y, mid.z);

            var initialFenceRotation = Fence.transform.rotation;
            var inverseRotation = Quaternion.Inverse(initialFenceRotation);
            // The corners are rotated into the fence's local frame, so width and length are
            // measured along its own axes. With no rotation, corners (10, 20) and (30, 50) in x, z
            // give centre (20, 35), Width 20 and Length 30.
            pos1 = inverseRotation * pos1;
            pos2 = inverseRotation * pos2;

            Width = Mathf.Abs(pos1.x - pos2.x);
            Length = Mathf.Abs(pos1.z - pos2.z);
        }
        
        public void StartMoving()
        {
            _isMoving = true;
            OnModifyStart?.Invoke(this);
        }
        
        private void Move(Vector3 pos)
        {
            // The fence centre jumps to the cursor hit point rather than keeping the offset from
            // where it was grabbed.
            Center = pos;
        }
        
        public Vector3 GetFenceUp()
        {
            var terrainTransform = _terrain.transform;
            var terrainPosition = terrainTransform.position;
            var terrainData = _terrain.terrainData;
            
            // The diagonal corners top-left and bottom-right are normalised to 0 to 1 terrain
            // coordinates for sampling.
            var adjustedValue1X = (_handleTopLeft.position.x - terrainPosition.x) / terrainData.size.x;
            var adjustedValue1Z = (_handleTopLeft.position.z - terrainPosition.z) / terrainData.size.z;
            
            var adjustedValue2X = (_handleBottomRight.position.x - terrainPosition.x) / terrainData.size.x;
            var adjustedValue2Z = (_handleBottomRight.position.z - terrainPosition.z) / terrainData.size.z;
            
            Vector3 up1 = _terrain.terrainData.GetInterpolatedNormal(adjustedValue1X, adjustedValue1Z);
            Vector3 up2 = _terrain.terrainData.GetInterpolatedNormal(adjustedValue2X, adjustedValue2Z);
            
            // The up vector is the midpoint of the two diagonal normals. It is not renormalised
            // after the Lerp.
            return Vector3.Lerp(up1, up2, 0.5f);
        }
        public float GetFenceHeight()
        {
            float topLeftHeight = _terrain.SampleHeight(_handleTopLeft.position);
            float bottomRightHeight = _terrain.SampleHeight(_handleBottomRight.position);
            
            // The height is the average of the terrain heights under the two diagonal corners.
            return Mathf.Lerp(topLeftHeight, bottomRightHeight, 0.5f);
        }
        
        public void OnEnclosureTriggerEnter(Collider otherEnclosure)
        {
            // Any overlap makes the position invalid immediately.
            _collidedEnclosures.Add(otherEnclosure);
            
            _isCollisionValid = false;
            UpdateValidity();
        }
        
        public void OnEnclosureTriggerExit(Collider otherEnclosure)
        {
            _collidedEnclosures.Remove(otherEnclosure);
            
            _isCollisionValid = _collidedEnclosures.Count == 0;
            UpdateValidity();
        }
        
        private static readonly int _BaseColor = Shader.PropertyToID("_Color");
        private const float _selectedAlpha = 0.8f;
        private const float _unselectedAlpha = 0.2f;
        
        private void UpdateValidity()
        {
            if (_cubeMaterial)
            {
                var color = IsPositionValid ? _validColor : _invalidColor;
                color.a = _isSelected ? _selectedAlpha : _unselectedAlpha;
                // Red and green come from validity, and alpha from selection: 0.8 when selected
                // and 0.2 otherwise.
                _cubeMaterial.SetColor(_BaseColor, color);
            }
        }
        
        /// <summary>
        /// Only the alpha changes here; the current validity colour is kept. This needs
        /// _cubeMaterial, so it needs Start to have run.
        /// </summary>
        public void SetSelection(bool value)
        {
            _isSelected = value;
            var color = _cubeMaterial.GetColor(_BaseColor);
            color.a = _isSelected ? _selectedAlpha : _unselectedAlpha;
            _cubeMaterial.SetColor(_BaseColor, color);
        }
        
        /// <summary>
        /// Raised when a scale or move drag starts, passing this fence.
        /// </summary>
        public event Action<FenceScaler> OnModifyStart;
    }
}
