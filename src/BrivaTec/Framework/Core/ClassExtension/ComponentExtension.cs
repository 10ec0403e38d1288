/*
 * Component lookup helpers for Unity hierarchies: get-or-add, a parent search that can include
 * inactive objects, queries limited to direct children or the direct parent, and searches over
 * whole scenes via their root objects. The array-returning methods build their results with LINQ,
 * so they allocate on each call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BrivaTec.Framework.Core.ClassExtension
{
	public static class ComponentExtension
	{
		public static T[] FindEvenInactiveComponents<T>() where T : Component
		{
			var activeScene = SceneManager.GetActiveScene();
			// FindObjectsOfTypeAll also returns inactive objects and assets outside any scene; the
			// filter keeps only objects in the active scene.
			return Resources.FindObjectsOfTypeAll<T>().Where(@object => @object.gameObject.scene == activeScene).ToArray();
		}

		public static T GetOrAddComponent<T>(this Component component) where T : Component
		{
			return component.gameObject.GetOrAddComponent<T>();
		}

		public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
		{
			var comp = gameObject.GetComponent<T>();
			if (comp != null) return comp;

			return gameObject.AddComponent<T>();
		}
		public static T GetComponentInParent<T>(this Component component, bool includeInactive) where T : Component
		{
			return component.gameObject.GetComponentInParent<T>(includeInactive);
		}

		public static T GetComponentInParent<T>(this GameObject self, bool includeInactive) where T : Component
		{
			if(includeInactive)
			{
				T found = default;
				// Walks up from self one parent at a time; GetComponent also finds components on
				// inactive objects. Returns the nearest match, or null when none exists.
				for (Transform t = self.transform; t != null; t = t.parent)
				{
					found = t.GetComponent<T>();
					if (found != null) break;
				}
				return found;
			}
			else
			{
				// With inactive objects excluded, Unity's own parent search is used.
				return self.GetComponentInParent<T>();
			}
		}

		public static T[] GetComponentsInDirectChildren<T>(this Transform transform)
		{
			// Enumerating a Transform yields only its immediate children, so grandchildren are not
			// searched.
			return transform.Cast<Transform>().SelectMany(t => t.GetComponents<T>()).ToArray();
		}

		public static T[] GetComponentsInSelfAndDirectChildren<T>(this Transform transform)
		{
			// The children's components come first, then the transform's own.
			return transform.Cast<Transform>().SelectMany(t => t.GetComponents<T>()).Concat(transform.GetComponents<T>()).ToArray();
		}

		public static T[] GetComponentsInDirectParent<T>(this Transform transform)
		{
			// A root transform has no parent, so the direct-parent methods throw on it.
			return transform.parent.GetComponents<T>();
		}

		public static T GetComponentInDirectParent<T>(this Transform transform)
		{
			return transform.parent.GetComponent<T>();
		}

		public static T[] GetComponentsInSelfAndDirectParent<T>(this Transform transform)
		{
			return transform.parent.GetComponents<T>().Concat(transform.GetComponents<T>()).ToArray();
		}

		public static T[] GetComponentsInSelfProgenyAndAncestors<T>(this Transform transform)
		{
			// Both searches include the transform's own components; Union removes those
			// duplicates.
			return transform.gameObject.GetComponentsInChildren<T>().Union(transform.GetComponentsInParent<T>()).ToArray();
		}

		public static T[] GetComponentsInActiveScene<T>()
		{
			return GetComponentsInScene<T>(SceneManager.GetActiveScene());
		}

		public static T[] GetComponentsInScenes<T>()
		{
			var components = new List<T>();

			// Get the components in all scenes
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				components.AddRange(GetComponentsInScene<T>(SceneManager.GetSceneAt(i)));
			}

			return components.ToArray();
		}

		public static T[] GetComponentsInScene<T>(Scene scene)
		{
			// GetComponentsInChildren without an argument skips inactive objects.
			return scene.GetRootGameObjects().SelectMany(x => x.GetComponentsInChildren<T>()).ToArray();
		}
	}
}
