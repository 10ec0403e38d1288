/*
 * Shows or hides the popup by toggling its GameObject and writes progress as the current count,
 * "années sur", then the goal.
 */
using UnityEngine;
using TMPro;

namespace CYVARO.MisaRia.ParcelEditor
{
    public class advancePopupManager : MonoBehaviour
    {
        [SerializeField] private TMP_Text _progression;

        public void show(bool toShow)
        {
            gameObject.SetActive(toShow);
        }

        public void updateAdvance(int current, int goal)
        {
            // Example: current 3, goal 10 displays "3 années sur 10".
            _progression.text = current.ToString() + " années sur " + goal.ToString();
        }
    }
}
