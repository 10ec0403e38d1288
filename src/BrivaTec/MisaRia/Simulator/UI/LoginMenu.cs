/*
 * Connect disables its button while the login API call runs, then shows the returned message. On
 * success it stores the user and session id in CurrentSession and loads the main menu. The offline
 * path clears the token and creates the user information before loading the same scene.
 */
using Cysharp.Threading.Tasks;
using BrivaTec.MisaRia.Common.Lms;
using BrivaTec.MisaRia.Simulator.Auth;
using BrivaTec.MisaRia.Simulator.Session;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.UI
{
    /// <summary>
    /// Scene "LoginMenu": signs the user in with the login API, or lets them in offline, then opens the main menu.
    /// </summary>
    public class LoginMenu : MonoBehaviour
    {
        [SerializeField] private TMP_InputField _emailInputField;
        [SerializeField] private TMP_InputField _passwordInputField;
        [SerializeField] private Button _connectButton;
        [SerializeField] private Button _offlineButton;
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private string _mainMenuSceneName = "MainMenu";

        private void Start()
        {
            // Forget runs the async sign-in from the click listener without awaiting it.
            _connectButton.onClick.AddListener(() => Connect().Forget());
            _offlineButton.onClick.AddListener(ConnectOffline);
            _statusText.text = "";
        }

        private async UniTaskVoid Connect()
        {
            _connectButton.interactable = false;
            _statusText.text = "Connexion en cours...";

            LoginResult result = await AuthService.LoginAsync(_emailInputField.text, _passwordInputField.text, Application.version);

            // Re-enabled before the status is checked, so a failed attempt can be retried.
            _connectButton.interactable = true;
            _statusText.text = result.Message;

            if (result.Status != LoginStatus.Success)
            {
                return;
            }

            CurrentSession.UserInformation = new UserInformation
            {
                Id = result.UserId,
                FirstName = result.FirstName,
                LastName = result.LastName
            };
            // The session id becomes the token used for this session.
            CurrentSession.Token = result.SessionId.ToString();

            if (result.NewVersionAvailable)
            {
                _statusText.text = $"Une nouvelle version de MisaRia est disponible : {result.LatestVersion}.";
                // Waits three seconds so the version message can be read before the scene changes.
                await UniTask.Delay(3000);
            }

            SceneManager.LoadScene(_mainMenuSceneName);
        }

        private void ConnectOffline()
        {
            // Clears any token left from an earlier sign-in before the offline user is created.
            CurrentSession.Token = null;
            CurrentSession.CreateUserInformation();
            SceneManager.LoadScene(_mainMenuSceneName);
        }
    }
}
