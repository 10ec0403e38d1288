/*
 * Keeps queues of inactive forest entity instances for each species name and prefab variation.
 * Awake creates _poolSize instances of every prefab up front. Getting an instance dequeues it,
 * creating one more if the queue is empty, then stamps its variation index and activates it.
 * Returning an instance deactivates it, parents it back under the pool and enqueues it for the
 * given species and index.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.ForestEntities
{
	public class ForestEntityPool : SerializedMonoBehaviour
	{
		[SerializeField] private int _poolSize = 10;
		[SerializeField] private Dictionary<string, List<GameObject>> _prefabDict;

		private Dictionary<string, List<Queue<IForestEntity>>> _pool;

		public Dictionary<string, List<GameObject>> PrefabDict => _prefabDict;
		
		private void Awake()
		{
			_pool = new Dictionary<string, List<Queue<IForestEntity>>>();
			foreach (var mapping in _prefabDict)
			{
				_pool.Add(mapping.Key, new List<Queue<IForestEntity>>());
				foreach (var prefab in mapping.Value)
				{
					_pool[mapping.Key].Add(new Queue<IForestEntity>());
					for (var i = 0; i < _poolSize; i++)
					{
						var entityObject = Instantiate(prefab);
						entityObject.gameObject.SetActive(false);
						entityObject.transform.parent = transform;
						// [^1] is the queue just added for this prefab, so queue positions match
						// prefab positions in the list.
						_pool[mapping.Key][^1].Enqueue(entityObject.GetComponent<IForestEntity>());
					}
				}
			}
		}

		public int GetNumberOfVariations(string species)
		{
			if (!_prefabDict.ContainsKey(species))
				throw new KeyNotFoundException("Key : " + species + " not found in ForestEntityFactory dictionary.");

			// Returns the highest valid index rather than the count: three prefabs give 2, and a
			// species with no prefabs gives -1.
			return _prefabDict[species].Count - 1;
		}

		public IForestEntity GetObjectFromPool(string species, int index)
		{
			if (!_prefabDict.ContainsKey(species))
				throw new KeyNotFoundException("Key : " + species + " not found in ForestEntityFactory dictionary.");

			if (_pool[species][index].Count == 0)
			{
				// An empty queue grows by one new instance, so requests never fail for lack of
				// stock. The extra instance is only parented under the pool once it is returned.
				var entityObject = Instantiate(_prefabDict[species][index].gameObject);
				_pool[species][index].Enqueue(entityObject.GetComponent<IForestEntity>());
			}

			var instance = _pool[species][index].Dequeue();
			// The index is stamped on the instance so it can later be returned to the same queue.
			instance.VariationIndex = index;
			instance.GameObject.SetActive(true);
			
			return instance;
		}

		public void ReturnObjectToPool(string species, int index, IForestEntity forestEntity)
		{
			forestEntity.GameObject.SetActive(false);
			forestEntity.GameObject.transform.parent = transform;
			// The entity is enqueued under the species and index given by the caller; these must
			// match where it came from, or it ends up in another prefab's queue.
			_pool[species][index].Enqueue(forestEntity);
		}
	}
}
