using BrivaTec.MisaRia.Simulator.Tests;
using CYVARO.MisaRia.ParcelEditor.Eden;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MisaRia.Player
{
    /// <summary>The test scenes already in the code: TestNewEden, LmsTester and ParcelUploader.</summary>
    public static class TestScenes
    {
        /// <summary>The test object that loads Data/RecentJS/tiny_0 on F1.</summary>
        public static void BuildTestNewEden()
        {
            new GameObject("TestNewEden").AddComponent<testNewEden>();
        }

        /// <summary>The LMS test panel, its buttons and texts under it.</summary>
        public static void BuildLmsTester()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            SceneBuilder.Ui("LmsTester").AddComponent<LmsTester>();
            SceneBuilder.Wire();
        }

        /// <summary>The parcel upload panel; its parcel toggles are templates with a label.</summary>
        public static void BuildParcelUploader()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var uploader = SceneBuilder.Panel<ParcelUploader>(SceneBuilder.Ui("Canvas"));
            foreach (var toggle in uploader.GetComponentsInChildren<Toggle>())
            {
                SceneBuilder.Ui("Label", toggle.gameObject).AddComponent<TextMeshProUGUI>();
            }
            SceneBuilder.Wire();
        }
    }
}
