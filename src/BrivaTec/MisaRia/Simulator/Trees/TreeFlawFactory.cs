/*
 * Pools flaw objects per FlawType; a new prefab instance is created when a queue is empty, and
 * returned objects are deactivated and reparented here.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.Trees
{
    public class TreeFlawFactory : SerializedMonoBehaviour
    {
        [SerializeField]
        private Dictionary<FlawType, GameObject> _flawPrefabs;

        private readonly Dictionary<FlawType, Queue<GameObject>> _pool = new();

        /// <summary>
        /// All queues are created in Start, so calling GetFlawFromPool earlier throws
        /// KeyNotFoundException.
        /// </summary>
        private void Start()
        {
            foreach (object typeObject in System.Enum.GetValues(typeof(FlawType)))
            {
                _pool.Add((FlawType) typeObject, new Queue<GameObject>());
            }
        }

        public GameObject GetFlawFromPool(FlawType flawType)
        {
            if (_pool[flawType].Count == 0)
            {
                GameObject flaw = Instantiate(_flawPrefabs[flawType]);
                _pool[flawType].Enqueue(flaw);
            }

            GameObject pooledFlaw = _pool[flawType].Dequeue();
            pooledFlaw.SetActive(true);
            return pooledFlaw;
        }

        public void ReturnToPool(FlawType type, GameObject flaw)
        {
            flaw.SetActive(false);
            flaw.transform.parent = transform;
            _pool[type].Enqueue(flaw);
        }
    }
}
