using CYVARO.MisaRia.ParcelEditor.Eden;
using UnityEngine;

namespace MisaRia.Player
{
    /// <summary>Scene "TestNewEden": the test object that loads Data/RecentJS/tiny_0 on F1.</summary>
    public static class TestNewEdenScene
    {
        public static void Build()
        {
            new GameObject("TestNewEden").AddComponent<testNewEden>();
        }
    }
}
