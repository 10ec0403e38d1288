/*
 * Lets the user drag either of two handles over the terrain and derives the line they span. While
 * a handle is selected, each frame raycasts the mouse onto the Terrain layer within 200 units,
 * moves that handle to the hit point and recomputes Length, StartPosition and Direction for other
 * code to read. Releasing the left button drops the selection and resets both handle colours.
 */
using BrivaTec.Framework.Core;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    public class LineScaler : MonoBehaviour
    {
        [SerializeField] private Transform _handle1;
        [SerializeField] private Transform _handle2;
        [SerializeField] private LineRenderer _lineRenderer;

        [Tooltip("Used to calculate fence x,z rotation on a hill")]
        [SerializeField]
        private UnityEngine.Terrain _terrain;

        private Vector3 _oppositeCornerPosition;

        public float Length { get; set; }
        
        private Camera _camera;

        private Vector3 _startPosition;

        public Vector3 StartPosition
        {
            get => _startPosition;
            set
            {
                // Setting the start snaps its height to the terrain sample under it, so the line
                // begins on the ground.
                _startPosition = value;
                _startPosition.y = _terrain.SampleHeight(_startPosition);
            }
        }

        public Vector3 Direction { get; set; }

        /// <summary>
        /// Update only ever clears this; null means no handle follows the mouse.
        /// </summary>
        public Transform SelectedHandle { get; set; }

        private void Start()
        {
            _camera = Camera.main;
        }

        private void Update()
        {
            if (Input.GetMouseButtonUp(0))
            {
                SelectedHandle = null;
                _handle1.GetComponent<RendererMaterialAccessor>().ChangeColor(0);
                _handle2.GetComponent<RendererMaterialAccessor>().ChangeColor(0);
            }

            if (SelectedHandle && Physics.Raycast(_camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, 200,
                    LayerMask.GetMask("Terrain")))
            {
                SelectedHandle.position = hit.point;

                // For example, handles at (0,0,0) and (3,0,4) give Length 5 and Direction
                // (0.6,0,0.8). Handles on the same point give length 0 and a zero direction.
                Vector3 pos1 = _handle1.position;
                Vector3 pos2 = _handle2.position;
                Length = Vector3.Distance(pos1, pos2);
                StartPosition = pos1;
                Direction = (pos2 - pos1).normalized;

                if (_lineRenderer)
                {
                    _lineRenderer.SetPosition(0, pos1);
                    _lineRenderer.SetPosition(1, pos2);
                }
            }
        }
    }
}
