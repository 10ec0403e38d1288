/*
 * Moves a player icon over the minimap each frame, using the map width read once in Start. World x
 * and z are scaled by width / 100, and the player's yaw becomes the icon's negated z rotation.
 */
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.UI.Maps
{
    public class MiniMap : MonoBehaviour
    {
        [SerializeField] private RectTransform _mapRectTransform;

        [SerializeField] private Transform _playerTransform;
        [SerializeField] private RectTransform _playerIconOnMap;

        private float _mapSize;

        private void Start()
        {
            _mapSize = _mapRectTransform.rect.size.x;
        }

        private void Update()
        {
            MovePlayer();
        }

        private void MovePlayer()
        {
            Vector2 position = new Vector2(_playerTransform.position.x, _playerTransform.position.z);

            // With a 200-wide map, a player at x 50, z 25 is placed at (100, 50).
            position *= _mapSize / 100;
            _playerIconOnMap.anchoredPosition = position;
            _playerIconOnMap.transform.localEulerAngles = new Vector3(0, 0, -_playerTransform.eulerAngles.y);
        }
    }
}
