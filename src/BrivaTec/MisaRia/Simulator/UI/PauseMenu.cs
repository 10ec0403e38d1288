/*
 * Opens and closes the pause panel, and blocks camera control while the panel is shown. It also
 * offers loading the main menu scene and quitting the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using BrivaTec.MisaRia.Simulator.Cameras;
using BrivaTec.Framework.Core;

namespace BrivaTec.MisaRia.Simulator.UI
{
    public class PauseMenu : MonoBehaviour
    {
        [SerializeField] private GameObject _pauseMenuPanel = default;

        private CameraManager _cameraManager;

        #region Public methods

        public void Open()
        {
            // CameraManager is resolved lazily on the first Open or Close call and cached.
            if(_cameraManager == null) _cameraManager = DependencyService.GetService<CameraManager>();

            _pauseMenuPanel.SetActive(true);
            // Passes this menu as the caller, so its block on camera control can be lifted by the
            // matching call in Close.
            _cameraManager.AllowControl(false, this);
        }
        
        public void Close()
        {
            if(_cameraManager == null) _cameraManager = DependencyService.GetService<CameraManager>();

            _pauseMenuPanel.SetActive(false);
            _cameraManager.AllowControl(true, this);
        }

        public void ReturnToMainMenu()
        {
            // Loads by scene name, so a scene named "MainMenu" must be in the build.
            SceneManager.LoadScene("MainMenu");
        }

        public void Quit()
        {
            Application.Quit();
        }

        #endregion
    }
}
