/*
 * Positions and shapes a placement cursor for the parcel editor. Callers move the root transform
 * and pick one of four child shapes, while Update reapplies the scale every frame from the current
 * type and size. Square and circle cursors grow with the brush size, and cell and line cursors
 * keep a unit footprint. A line cursor stretches its child from an anchor recorded by startLine to
 * the cursor's current position. getPosition ignores height and reports the cursor on the ground
 * plane.
 */
using UnityEngine;

namespace CYVARO.MisaRia.ParcelEditor
{
    public class parcelEditorCursorManager : MonoBehaviour
    {
        public enum CURSOR_TYPE { SQUARE, CIRCLE, CELL, LINE }

        [SerializeField] private Transform _rootCursor;

        [SerializeField] private GameObject _cursorSquare;
        [SerializeField] private GameObject _cursorCircle;
        [SerializeField] private GameObject _cursorCell;
        [SerializeField] private GameObject _cursorLine;

        /// <summary>
        /// Holds SQUARE, the enum's first member, until setType is called, and the child objects
        /// keep their scene state until then.
        /// </summary>
        private CURSOR_TYPE _currentType;
        private float _size;
        private bool _lineStarted = false;
        private Vector3 _startLinePos;

        void Start()
        {
            // Default brush size; with the half-unit padding in managePositionAndScale, a square
            // or circle cursor starts 4.5 units wide.
            _size = 4f;
            _lineStarted = false;
        }

        void Update()
        {
            managePositionAndScale();
        }


        //Public functions
        public void enable(bool toEnable)
        {
            if (_rootCursor != null)
            {
                _rootCursor.gameObject.SetActive(toEnable);
            }
        }

        public bool isEnable()
        {
            return _rootCursor.gameObject.activeSelf;
        }

        public void setType(CURSOR_TYPE newType)
        {
            _currentType = newType;

            // Every shape is hidden first so that only the selected one stays visible after the
            // switch.
            _cursorSquare.SetActive(false);
            _cursorCircle.SetActive(false);
            _cursorLine.SetActive(false);
            _cursorCell.SetActive(false);

            switch (_currentType)
            {
                case CURSOR_TYPE.SQUARE:
                    _cursorSquare.SetActive(true);
                    break;
                case CURSOR_TYPE.CIRCLE:
                    _cursorCircle.SetActive(true);
                    break;
                case CURSOR_TYPE.CELL:
                    _cursorCell.SetActive(true);
                    break;
                case CURSOR_TYPE.LINE:
                    _cursorLine.SetActive(true);
                    break;
            }
        }

        public CURSOR_TYPE getType()
        {
            return _currentType;
        }

        public void setSize(float size)
        {
            _size = size;
        }

        public float getSize()
        {
            return _size;
        }

        public void setPosition(Vector3 pos)
        {
            _rootCursor.position = pos;
        }

        public void addPosition(Vector3 pos)
        {
            _rootCursor.position = _rootCursor.position + pos;
        }

        public Vector2 getPosition()
        {
            // Drops the height and returns the cursor as (x, z) on the ground plane.
            return new Vector2(_rootCursor.position.x, _rootCursor.position.z);
        }

        public void startLine()
        {
            _lineStarted = true;
            // Records the anchor of the line. As the cursor then moves, managePositionAndScale
            // stretches the line between this anchor and the current position.
            _startLinePos = _rootCursor.position;
        }
        public void stopLine()
        {
            _lineStarted = false;
        }

        //Private functions
        private void managePositionAndScale()
        {
            if (_currentType == CURSOR_TYPE.SQUARE || _currentType == CURSOR_TYPE.CIRCLE)
            {
                // Adds half a unit to the size, so size 4 gives a 4.5 by 4.5 footprint, and the y
                // scale of 0.1 keeps the cursor flat.
                _rootCursor.localScale = new Vector3(_size + 0.5f, 0.1f, _size + 0.5f);
            }
            else
            {
                _rootCursor.localScale = new Vector3(1f, 0.1f, 1f);
            }

            if (_currentType == CURSOR_TYPE.LINE)
            {
                if (_lineStarted)
                {
                    Vector3 pos = _startLinePos;
                    // The anchor is flattened to height 0 before LookAt, so the child aims at it
                    // on the ground plane.
                    pos.y = 0;
                    _cursorLine.transform.LookAt(pos);
                    // The z scale equals the distance from the flattened anchor to the cursor, so
                    // the line's length follows how far the cursor has moved since startLine.
                    _cursorLine.transform.localScale = new Vector3(1, 1, Vector3.Distance(pos, _rootCursor.position));
                }
                else
                {
                    // With no line started, the child is reset to identity rotation and a short
                    // stub length of 0.5.
                    _cursorLine.transform.rotation = Quaternion.identity;
                    _cursorLine.transform.localScale = new Vector3(1, 1, 0.5f);
                }
            }
        }
    }
}
