/*
 * Previews and performs the planting of many saplings in a rectangle, circle or cross on the
 * terrain. Start fills a pool of 1000 hidden SaplingPlaceholder objects and disables the
 * component. Interact enables it, so Update can move the shape's centre to a clicked terrain
 * point. Every change of centre, shape, count or size runs UpdateTrees, which recomputes the area,
 * lays out the first TreeCount pooled saplings, hides the rest and recounts the valid ones a few
 * frames later. PlantTrees hands each valid preview to TreePlantManager and closes the
 * interaction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BrivaTec.MisaRia.Simulator.Cameras;
using BrivaTec.MisaRia.Simulator.Filters;
using BrivaTec.MisaRia.Simulator.Trees;
using Sirenix.OdinInspector;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.Interactions
{
    /// <summary>
    /// Interaction du plantage des arbres dans une zone.
    /// </summary>
    public class AreaTreePlantInteraction : SerializedMonoBehaviour, IMapInteraction
    {
        #region Constants

        private const float MIN_DISTANCE_BETWEEN_TREES = 1f;
        /// <summary>
        /// Maximum random jitter, in world units, added to each sapling's x and z. The outline
        /// scales include it as a margin.
        /// </summary>
        private const float RANDOM_OFFSET = 0.2f;

        #endregion

        #region SerializedFields

        [SerializeField] private SaplingPlaceholder _saplingPrefab;
        [SerializeField] private AreaPlantUI _areaPlantUI;
        [SerializeField] private Camera _camera;
        [SerializeField] private UnityEngine.Terrain _terrain;
        /// <summary>
        /// Holds one outline transform per shape, set in the inspector. Odin's
        /// SerializedMonoBehaviour is what lets this dictionary be serialized.
        /// </summary>
        [SerializeField] private Dictionary<AreaPlantShape, Transform> _shapeTransforms;

        #endregion

        #region Fields

        private float _rectWidth = 1;
        private float _rectHeight = 1;
        private float _radius = 1;
        private float _crossBranchLength;
        private int _treeCount;

        private AreaPlantShape _shape;
        /// <summary>
        /// Centre of the planting shape, set by the last click that hit the terrain. It starts at
        /// the world origin.
        /// </summary>
        private Vector3 _center;
        private Transform _currentShapeTransform;

        /// <summary>
        /// La liste des especes selectionnees en utilisant les filtres.
        /// </summary>
        public List<Common.Data.TreeSpecies> SelectedTreeSpecies { get; private set; } = new List<Common.Data.TreeSpecies>();

        /// <summary>
        /// The pool is filled once in Start. After UpdateTrees, the active previews are exactly the
        /// entries below _treeCount, and PlantTrees relies on this because it stops at the first
        /// inactive entry.
        /// </summary>
        private List<SaplingPlaceholder> _saplings = new List<SaplingPlaceholder>();
        private TreePlantManager _treePlantManager;
        private CameraManager _cameraManager;

        #endregion

        #region Properties

        /// <summary>
        /// Indique si l'arbre est protege.
        /// </summary>
        public bool IsProtected { get; set; }

        /// <summary>
        /// Quantite des plantes de dans la zone.
        /// </summary>
        public int TreeCount
        {
            get => _treeCount;
            set
            {
                _treeCount = value;
                // The upper bound matches the 1000 pooled saplings, so placement never indexes
                // past the pool.
                _treeCount = Mathf.Clamp(_treeCount, 1, 1000);
                UpdateTrees();
            }
        }

        /// <summary>
        /// La quantite des plans qui seront plantes.
        /// </summary>
        public int ValidTreeCount { get; private set; }

        /// <summary>
        /// La quantite des plans qui seront pas plantes.
        /// </summary>
        public int InvalidTreeCount { get; private set; }

        /// <summary>
        /// Distance de branches de la forme de croix.
        /// </summary>
        public float CrossBranchLength
        {
            get => _crossBranchLength;
            set
            {
                _crossBranchLength = value;
                UpdateTrees();
                // This setter, like the other size and shape setters, uses _currentShapeTransform,
                // which Start assigns, so none of them may run before Start. The cross length is
                // not clamped: at 0, every sapling lands on the centre, jittered.
                _currentShapeTransform.transform.localScale = Vector3.one * _crossBranchLength;
            }
        }

        /// <summary>
        /// Largeur de la forme de rectangle.
        /// </summary>
        public float RectWidth
        {
            get => _rectWidth;
            set
            {
                _rectWidth = value;
                _rectWidth = Mathf.Clamp(_rectWidth, 1, 100);
                UpdateTrees();
                // The outline is the rectangle padded by one sapling footprint plus the jitter on
                // each axis. For example, 10 × 5 with a sapling scale of 1 gives 11.2 × 6.2.
                _currentShapeTransform.transform.localScale = new Vector3(_rectWidth + _saplingPrefab.transform.localScale.x + RANDOM_OFFSET, 1, _rectHeight + _saplingPrefab.transform.localScale.z + RANDOM_OFFSET);
            }
        }

        /// <summary>
        /// Hauteur de la forme de rectangle.
        /// </summary>
        public float RectHeight
        {
            get => _rectHeight;
            set
            {
                _rectHeight = value;
                _rectHeight = Mathf.Clamp(_rectHeight, 1, 100);
                UpdateTrees();
                _currentShapeTransform.transform.localScale = new Vector3(_rectWidth + _saplingPrefab.transform.localScale.x + RANDOM_OFFSET, 1, _rectHeight + _saplingPrefab.transform.localScale.z + RANDOM_OFFSET);
            }
        }

        /// <summary>
        /// Radius de la forme du cercle.
        /// </summary>
        public float Radius
        {
            get => _radius;
            set
            {
                _radius = value;
                _radius = Mathf.Clamp(_radius, 1, 100);
                UpdateTrees();
                // This scale is a diameter: twice the sum of the radius, the sapling depth and the
                // jitter. For example, radius 5 with sapling scale 1 gives 12.4.
                _currentShapeTransform.transform.localScale = Vector3.one * (_radius + _saplingPrefab.transform.localScale.z + RANDOM_OFFSET) * 2;
            }
        }

        /// <summary>
        /// Area of the current shape in square metres. UpdateTrees recomputes it and the panel
        /// displays it.
        /// </summary>
        public float Size { get; private set; }

        /// <summary>
        /// La type de la forme.
        /// </summary>
        public AreaPlantShape Shape
        {
            get => _shape;
            set
            {
                _shape = value;
                UpdateTrees();
                ActivateShape(_shape);
            }
        }

        #endregion

        #region UnityMethods

        private void Start()
        {
            _cameraManager = Framework.Core.DependencyService.GetService<CameraManager>();
            _treePlantManager = Framework.Core.DependencyService.GetService<TreePlantManager>();

            for (int i = 0; i < 1000; i++)
            {
                SaplingPlaceholder newSapling = Instantiate(_saplingPrefab, transform);
                newSapling.gameObject.SetActive(false);
                _saplings.Add(newSapling);
            }

            // Picks the outline for the initial shape. The property setters and Interact use this
            // outline, so they depend on Start having run.
            _currentShapeTransform = _shapeTransforms[_shape];

            // The component stays disabled until Interact, so Update only listens for clicks while
            // the interaction is open.
            enabled = false;
        }

        private void Update()
        {
            // Clicks released over UI elements are ignored, so using the panel does not move the
            // shape.
            if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                if (Input.GetMouseButtonUp(0))
                {
                    MoveCenter();
                }
            }
        }

        #endregion

        #region Methods

        private void MoveCenter()
        {
            // Only hits within 200 units on the Terrain layer count. A miss leaves the centre and
            // the saplings unchanged.
            if (Physics.Raycast(_camera.ScreenPointToRay(Input.mousePosition), out RaycastHit raycastHit, 200f, LayerMask.GetMask("Terrain")))
            {
                _center = raycastHit.point;
                _currentShapeTransform.transform.position = _center;
                UpdateTrees();
            }
        }

        private void ActivateShape(AreaPlantShape shape)
        {
            // All outlines are hidden first so that only the current one shows. The current one is
            // then moved to the centre, where it may not have been.
            foreach (Transform shapeTransform in _shapeTransforms.Values)
            {
                shapeTransform.gameObject.SetActive(false);
            }

            _currentShapeTransform = _shapeTransforms[_shape];
            _currentShapeTransform.gameObject.SetActive(true);
            _currentShapeTransform.position = _center;
        }

        public void Interact()
        {
            _cameraManager.SwitchToTopDownCamera();
            _areaPlantUI.Show();
            _currentShapeTransform.gameObject.SetActive(true);
            enabled = true;
        }

        /// <summary>
        /// Unlike OnForestUpdate, this also hides every pooled sapling, which discards the preview.
        /// </summary>
        public void CancelInteraction()
        {
            _areaPlantUI.Hide();
            _cameraManager.SwitchToFirstPersonCamera();
            _currentShapeTransform.gameObject.SetActive(false);
            enabled = false;

            for (int i = 0; i < _saplings.Count; i++)
            {
                _saplings[i].gameObject.SetActive(false);
            }
        }

        public void OnForestUpdate()
        {
            _areaPlantUI.Hide();
            _cameraManager.SwitchToFirstPersonCamera();
            _currentShapeTransform.gameObject.SetActive(false);
            enabled = false;
        }

        /// <summary>
        /// Met a jour les arbres dans la zone de plantage.
        /// </summary>
        public void UpdateTrees()
        {
            // The cross is a 3 × 3 grid of squares with only the middle row and middle column
            // filled, which makes five squares. The square side is two-thirds of the branch
            // length.
            float squareSide = _crossBranchLength * .666f;
            switch (_shape)
            {
                case AreaPlantShape.Rectangle:
                    Size = _rectHeight * _rectWidth;
                    // The spacing is the side of the square cell each tree gets when the area is
                    // split evenly. For example, 10 × 5 with 50 trees gives √(50/50) = 1.
                    float rectDistanceBetweenTrees = Mathf.Sqrt(Size / TreeCount);

                    // Capped at the width so that each row holds at least one tree.
                    rectDistanceBetweenTrees = Mathf.Clamp(rectDistanceBetweenTrees, 0, _rectWidth);
                    PlaceOnRectangle(rectDistanceBetweenTrees);
                    break;
                case AreaPlantShape.Circle:
                    Size = _radius * _radius * Mathf.PI;
                    float circleDistanceBetweenTrees = Mathf.Sqrt(Size / TreeCount);
                    PlaceOnCircle(circleDistanceBetweenTrees);
                    break;
                case AreaPlantShape.Cross:
                    Size = 5 * (squareSide * squareSide);
                    float crossDistanceBetweenTrees = Mathf.Sqrt(Size / TreeCount);
                    PlaceOnCross(crossDistanceBetweenTrees);
                    break;
                default:
                    // Any value outside the three handled shapes throws, such as an int from
                    // SetShape that matches no enum member.
                    throw new System.ArgumentOutOfRangeException();
            }

            // Hides pool entries beyond the requested count, which an earlier, larger count left
            // active.
            for (int i = _treeCount; i < _saplings.Count; i++)
            {
                _saplings[i].gameObject.SetActive(false);
            }

            // Each call starts its own coroutine, so several can overlap. Each one resets both
            // counters before recounting, so the last to finish sets the counts the panel shows.
            StartCoroutine(UpdateTreeValidity());
        }

        private IEnumerator UpdateTreeValidity()
        {
            // IsValid is read only after three frames have ended since the saplings moved, not in
            // the same call that moved them.
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            ValidTreeCount = 0;
            InvalidTreeCount = 0;

            // Only the first _treeCount saplings are previews, so hidden pool entries are never
            // counted.
            for (int i = 0; i < _treeCount; i++)
            {
                if (_saplings[i].IsValid)
                {
                    ValidTreeCount++;
                }
                else
                {
                    InvalidTreeCount++;
                }
            }
        }

        private void PlaceOnRectangle(float distanceBetweenTrees)
        {
            // This corner has the smallest x and z. Rows grow along +z and trees within a row
            // along +x.
            Vector3 topLeftCornerPosition = _center - new Vector3(_rectWidth * 0.5f, 0, _rectHeight * 0.5f);
            for (int i = 0; i < _treeCount; i++)
            {
                _saplings[i].gameObject.SetActive(true);
                // Trees follow one line folded at the width: the running distance wraps into rows.
                // For example, width 10 and spacing 1 put tree 12 at x 2 in row 1, z 1.
                float distance = i * distanceBetweenTrees;
                float row = Mathf.Floor(distance / _rectWidth);
                
                Vector3 position =
                    new Vector3(distance % _rectWidth, 0, row * distanceBetweenTrees) + topLeftCornerPosition;
                // Height is sampled before the jitter is added, so each sapling takes the terrain
                // height of its unjittered point.
                position.y = _terrain.SampleHeight(position);
                
                Vector3 offset = new Vector3(Random.Range(-RANDOM_OFFSET, RANDOM_OFFSET), 0, Random.Range(-RANDOM_OFFSET, RANDOM_OFFSET));
                position += offset;
                
                _saplings[i].transform.position = position;
            }
        }

        private void PlaceOnCircle(float distanceBetweenTrees)
        {
            Vector3 centerPosition = _center;
            for (int i = 0; i < _treeCount; i++)
            {
                _saplings[i].gameObject.SetActive(true);
                
                // Distance and angle are drawn at random on every update, so the circle's layout
                // changes whenever any setting or the centre changes.
                float distance = Random.Range(0f, _radius);
                float angle = Random.Range(0, 360);
                float xPos = Mathf.Sin(angle) * distance;
                float yPos = Mathf.Cos(angle) * distance;
                Vector3 position = new Vector3(xPos, 0, yPos) + centerPosition;
                position.y = _terrain.SampleHeight(position);

                _saplings[i].transform.position = position;
            }
        }
        #endregion

        #region PlaceOnCross
        
        private void PlaceOnCross(float distanceBetweenTrees)
        {
            float squareSide = _crossBranchLength * .666f;
            // Corner of the 3 × 3 grid with the smallest x and z, one and a half squares from the
            // centre.
            Vector3 topLeftCornerPosition = _center - new Vector3(squareSide * 1.5f, 0, squareSide * 1.5f);

            // The rows of the middle squares run across the three of them, the others across the middle one only
            bool IsMiddleRow(int row) => row * distanceBetweenTrees >= squareSide && row * distanceBetweenTrees < 2 * squareSide;

            // This is the offset along the current row. It carries over from tree to tree and
            // wraps into the next row when it reaches the row's length.
            float distance = 0;
            int currentRow = 0;
            for (int i = 0; i < _treeCount; i++)
            {
                _saplings[i].gameObject.SetActive(true);
                // Rows in the middle band are three squares long; the others are one square long.
                // The squareSide check stops a zero-size cross from looping forever. Example with
                // side 2 and spacing 1: the first two trees sit at x 2 and 3 in row 0, the third
                // wraps to row 1, and the fifth starts row 2 at z 2, which lies in the middle band
                // and so starts at x 0.
                while (squareSide > 0 && distance >= (IsMiddleRow(currentRow) ? 3 : 1) * squareSide)
                {
                    distance -= (IsMiddleRow(currentRow) ? 3 : 1) * squareSide;
                    currentRow++;
                }

                Vector3 position =
                    new Vector3((IsMiddleRow(currentRow) ? 0 : squareSide) + distance, 0, currentRow * distanceBetweenTrees) + topLeftCornerPosition;
                position.y = _terrain.SampleHeight(position);

                Vector3 offset = new Vector3(Random.Range(-RANDOM_OFFSET, RANDOM_OFFSET), 0, Random.Range(-RANDOM_OFFSET, RANDOM_OFFSET));
                position += offset;

                _saplings[i].transform.position = position;
                distance += distanceBetweenTrees;
            }
        }
        #endregion


        #region Buttons

        /// <summary>
        /// Only the leading run of active saplings is processed, and each one is hidden. Species
        /// are handed out round-robin by pool index, so with 3 species sapling 4 gets species 1,
        /// and invalid saplings still use up their turn. With no species selected, the previews are
        /// hidden but nothing is planted.
        /// </summary>
        public void PlantTrees()
        {
            for (int i = 0; i < _saplings.Count; i++)
            {
                if (!_saplings[i].gameObject.activeSelf)
                {
                    break;
                }

                _saplings[i].gameObject.SetActive(false);
                if (_saplings[i].IsValid && SelectedTreeSpecies.Count > 0)
                {
                    _treePlantManager.PlantTree(SelectedTreeSpecies[i % SelectedTreeSpecies.Count], _saplings[i].transform.position, IsProtected);
                }
            }

            // Closes like CancelInteraction, without its sapling loop, because the processed
            // saplings were already hidden above.
            _cameraManager.SwitchToFirstPersonCamera();
            _areaPlantUI.Hide();
            _currentShapeTransform.gameObject.SetActive(false);
            enabled = false;
        }

        #endregion
    }
}
