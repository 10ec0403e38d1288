using BrivaTec.MisaRia.Simulator.Tests;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MisaRia.Player
{
    /// <summary>Scene "LmsTester": the LMS test panel, its buttons and texts under it.</summary>
    public static class LmsTesterScene
    {
        public static void Build()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            SceneBuilder.Ui("LmsTester").AddComponent<LmsTester>();
            SceneBuilder.Wire();
        }
    }
}
