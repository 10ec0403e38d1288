using BrivaTec.MisaRia.Simulator.Saves;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI
{
	public class SaveListUI : MonoBehaviour
	{
		[SerializeField] private SaveDataToggle _saveDataTogglePrefab;
		[SerializeField] private Transform _saveDataToggleParent;
		[SerializeField] private bool _showSaveType;

		/// <summary>
		/// All toggles are given this one group.
		/// </summary>
		[SerializeField] private ToggleGroup _toggleGroup;

		/// <summary>
		/// Add a toggle base on a save data
		/// </summary>
		/// <param name="save">The scenario data</param>
		/// <param name="onClick">Method to call when clicked</param>
		/// <param name="onDoubleClick">Method to call when double clicked</param>
		public void AddToggle(Save save, UnityAction<Save> onClick, UnityAction<Save> onDoubleClick = null)
		{
			SaveDataToggle saveDataToggle = Instantiate(_saveDataTogglePrefab, _saveDataToggleParent);
			saveDataToggle.Initialize(save, onClick, onDoubleClick, _toggleGroup, _showSaveType);
		}

		/// <summary>
		/// Untoggle all toggles
		/// </summary>
		public void ToggleOffEverything()
		{
			_toggleGroup.SetAllTogglesOff();
		}

		/// <summary>
		/// Destroy is deferred to the end of the frame, so childCount stays fixed during the loop
		/// and every child from startIndex is removed. The children still exist until then.
		/// </summary>
		public void RemoveChildren(int startIndex = 0)
		{
			for (int i = startIndex; i < _saveDataToggleParent.childCount; i++)
			{
				Destroy(_saveDataToggleParent.GetChild(i).gameObject);
			}
		}
	}
}
