/*
 * Each frame, shows the character controller's height in centimetres in a text field, after the
 * serialized prefix and followed by " cm".
 */
using UnityEngine;

namespace BrivaTec.MisaRia.Simulator.UI
{
	public class CharacterHeightText : MonoBehaviour
	{
		[SerializeField] private TMPro.TMP_Text _text;

		[SerializeField] private CharacterController _characterController;
		[SerializeField] private string _prefix = "Hauteur de la caméra : ";

		// ==================================================================
		// UNITY LIFECYCLE
		// ==================================================================

		private void Update()
		{
			// A controller height of 1.8 is shown as 180.
			TMP_IntegerText.SetText(_text, _characterController.height * 100, _prefix, " cm", 0);
		}
	}
}
