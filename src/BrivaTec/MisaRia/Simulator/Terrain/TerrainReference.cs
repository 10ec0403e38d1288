/*
 * A scene singleton exposing the Unity terrain set in the Inspector; the first instance to wake
 * becomes Instance, and any later instance only logs an error.
 */
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Terrain
{
    public class TerrainReference : MonoBehaviour
    {
        public static TerrainReference Instance { get; private set; }
        [field: SerializeField]
        public UnityEngine.Terrain Terrain { get; private set; }

        public void Awake()
        {
            if (Instance == null) {Instance = this;}
            else
            {
                Debug.LogError("There is more than one TerrainReference in the scene");
            }
        }
    }
}
