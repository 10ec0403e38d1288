using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Utilities;
using BrivaTec.MisaRia.Simulator.Saves;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI
{
	public class SaveDataToggle : MonoBehaviour
	{
		[SerializeField] private TMPro.TMP_Text _nameText;
		[SerializeField] private TMPro.TMP_Text _dateText;
		[SerializeField] private TMPro.TMP_Text _timeText;

		/// <summary>
		/// Call this method to initialize the prefab only after adding it to the scenario
		/// </summary>
		/// <param name="save">The save data</param>
		/// <param name="onClick">Method to call when clicked</param>
		/// <param name="onDoubleClick">Method to call when double clicked</param>
		/// <param name="toggleGroup">The toggle group component</param>
		/// <param name="showSaveType">True to show if save is automatic or not</param>
		public void Initialize(Save save, UnityAction<Save> onClick, UnityAction<Save> onDoubleClick, ToggleGroup toggleGroup, bool showSaveType = false)
		{
			// A Toggle component must be on the same GameObject.
			Toggle toggle = GetComponent<Toggle>();
			toggle.group = toggleGroup;

			if (onClick != null)
			{
				// The listener fires on both select and deselect. Deselecting passes null so the
				// caller can clear its current selection.
				toggle.onValueChanged.AddListener((value) =>
				{
					if (value)
					{
						onClick(save);
						return;
					}

					onClick(null);
				});
			}

			if (onDoubleClick != null)
			{
				// The double-click handler is added to the toggle's GameObject only when it is not
				// already there.
				toggle.GetOrAddComponent<DoubleClickHandler>().OnDoubleClick.AddListener(() => onDoubleClick(save));
			}

			SetValues(save, showSaveType);
		}

		/// <summary>
		/// Set the values of the toggle
		/// </summary>
		/// <param name="save">The save</param>
		/// <param name="showSaveType">True to show if save is automatic or not</param>
		public void SetValues(Save save, bool showSaveType = false)
		{
			// A null save shows the "Aucune" placeholder, and the date and time are left blank.
			if (save == null)
			{
				_nameText.text = "Aucune";
				_dateText.text = "";
				_timeText.text = "";
				return;
			}

			_nameText.text = save.Name;

			if (showSaveType)
			{
				if (save.IsAuto)
				{
					_nameText.text += " (Automatique)";
				}
				else
				{
					_nameText.text += " (Manuelle)";
				}
			}

			// Shows day, month and four-digit year with spaced slashes. The time below uses a
			// 24-hour clock.
			_dateText.text = save.CreationDate.ToString("dd / MM / yyyy");
			_timeText.text = save.CreationDate.ToString("HH : mm");
		}
	}
}
