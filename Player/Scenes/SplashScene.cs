using BrivaTec.MisaRia.Simulator.Splash;
using UnityEngine;
using UnityEngine.UI;

namespace MisaRia.Player
{
    /// <summary>Scene "Splash": a full-screen RawImage on a canvas, and the SplashLoader that fills and fades it.</summary>
    public static class SplashScene
    {
        public static void Build()
        {
            var canvas = SceneBuilder.Ui("Canvas");
            SceneBuilder.Ui("SplashImage", canvas).AddComponent<RawImage>().color = Color.black;
            new GameObject("SplashLoader").AddComponent<SplashLoader>();
            SceneBuilder.Wire();
        }
    }
}
