/*
 * Drives a login panel whose single connect button switches between signing in through
 * Authenticator and signing out. The token and user information are kept in ParcelEditorSession,
 * and the load button is enabled only while a user is signed in.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.LearningManagementSystemConnection;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Lms;
using UnityEngine.Events;

namespace CYVARO.MisaRia.ParcelEditor
{
    public class parcelEditorLoginPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private TMP_Text _connectButtonLabel;
        [SerializeField] private Button _connectButton;
        [SerializeField] private Button _loadButton;
        [Space]
        [SerializeField] private UnityEvent _onLoad;
        public UnityEvent OnLoad => _onLoad;

        private void Awake()
        {
            // Starts in the signed-out state, which also binds the connect button to Connect.
            Disconnect();
            // The load button only forwards to the _onLoad event, and Disconnect keeps it disabled
            // until Connect succeeds.
            _loadButton.onClick.AddListener(this._onLoad.Invoke);
        }


        private async UniTaskVoid Connect()
        {
            _statusText.text = $"Connexion en cours...";

            string token = await Authenticator.Authenticate();

            // A null or empty token is shown as a timeout and leaves the panel signed out, with
            // the connect button still bound to Connect.
            if (token.IsNullOrEmpty())
            {
                _statusText.text = $"Délai de connexion dépassé.";
                return;
            }

            // The token is stored before the user request, which reads it back from the session.
            ParcelEditorSession.Token = token;

            UserInformation userInformations = await UserRequester.GetUserInformation(ParcelEditorSession.Token);
            ParcelEditorSession.UserInformation = userInformations;

            _statusText.text = $"Utilisateur : {userInformations.FirstName} {userInformations.LastName}.";
            _connectButtonLabel.text = "Se déconnecter";

            // Runtime listeners are cleared before rebinding, so the button runs only
            // TryDisconnect.
            _connectButton.onClick.RemoveAllListeners();
            _connectButton.onClick.AddListener(TryDisconnect);
            
            _loadButton.interactable = true;
        }

        private void TryDisconnect()
        {
            Disconnect();
        }

        private void Disconnect()
        {
            ParcelEditorSession.Token = null;
            ParcelEditorSession.UserInformation = null;

            _statusText.text = $"Aucun utilisateur connecté.";
            _connectButtonLabel.text = "Se connecter";

            _connectButton.onClick.RemoveAllListeners();
            // Connect is async, and Forget starts it without awaiting because a button listener
            // cannot await.
            _connectButton.onClick.AddListener(() => { Connect().Forget(); });

            _loadButton.interactable = false;
        }
    }
}
