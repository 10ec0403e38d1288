/*
 * Runs a login screen whose single connect button switches between signing in and signing out, and
 * controls entry to the editor. Awake resets the panel to the disconnected state, which binds the
 * connect button to Connect. A successful Connect stores the token and user information in
 * CurrentSession, rebinds the same button to a confirmed disconnect and enables online access.
 * Online and offline access both end by invoking the load event, but offline access first clears
 * the session through Disconnect.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Cysharp.Threading.Tasks;
using BrivaTec.Framework.LearningManagementSystemConnection;
using BrivaTec.Framework.Core;
using BrivaTec.Framework.Core.ClassExtension;
using BrivaTec.MisaRia.Common.Lms;

namespace BrivaTec.MisaRia.ScenarioEditor.EditorPanels
{

public class LoginPanel : MonoBehaviour
{
    public UnityEvent OnLoad
    {
        get { return _onLoad;}
    }

    [SerializeField]
    private TMP_Text _statusText = null;
    [SerializeField]
    private TMP_Text _connectButtonLabel = null;
    [SerializeField]
    private Button _connectButton = null;

    [SerializeField]
    private Button _onlineAccessButton = null;
    [SerializeField]
    private Button _offlineAccessButton = null;

    [Space]
    [SerializeField]
    private UnityEvent _onLoad = null;



    private void Awake()
    {
        // Disconnect runs before anything else so that the connect button has its listener and
        // online access starts disabled before the user can click.
        Disconnect();

        _onlineAccessButton.onClick.AddListener(_onLoad.Invoke);
        _offlineAccessButton.onClick.AddListener(TryOfflineAccess);
    }



    private async UniTaskVoid Connect()
    {
        _statusText.text = "Connexion en cours...";
        // A null or empty token ends the attempt with a timeout message and leaves the panel
        // disconnected, so online access stays disabled.
        string token = await Authenticator.Authenticate();

        if (token.IsNullOrEmpty())
        {
            _statusText.text = "Délai de connexion dépassé.";
            return;
        }

        // The token is stored before the user request because that request reads it back from
        // CurrentSession.
        CurrentSession.Token = token;
        CurrentSession.UserInformation =
            await UserRequester.GetUserInformation(CurrentSession.Token);
        
        _statusText.text = $"Utilisateur : {CurrentSession.UserInformation.FirstName} "
            + $"{CurrentSession.UserInformation.LastName}.";

        _connectButtonLabel.text = "Se déconnecter";
        // Clearing listeners before adding one keeps the button bound to exactly one action, so a
        // click cannot both connect and disconnect.
        _connectButton.onClick.RemoveAllListeners();
        _connectButton.onClick.AddListener(TryDisconnect);
        _onlineAccessButton.interactable = true;
    }



    private void TryDisconnect()
    {
        ChoicePanel.Instance.Show(
            "Déconnexion",
            "Voulez-vous vous déconnecter de votre session actuelle ?",
            Disconnect);
    }



    private void Disconnect()
    {
        CurrentSession.Token = null;
        CurrentSession.UserInformation = null;

        _statusText.text = "Aucun utilisateur connecté.";

        _connectButtonLabel.text = "Se connecter";
        _connectButton.onClick.RemoveAllListeners();
        // Forget lets the click listener start the asynchronous connection without awaiting it.
        _connectButton.onClick.AddListener(() => Connect().Forget());
        _onlineAccessButton.interactable = false;
    }



    private void TryOfflineAccess()
    {
        ChoicePanel.Instance.Show(
            "Accès hors-ligne",
            "Voulez-vous accéder à l'éditeur sans connexion ? "
            + "Votre session actuelle sera déconnectée et vous n'aurez accès qu'aux scénarios stockés "
            + "localement sur cet ordinateur.",
            OfflineAccess);
    }



    private void OfflineAccess()
    {
        Disconnect();
        _onLoad.Invoke();
    }
}

} // namespace BrivaTec.MisaRia.ScenarioEditor.EditorPanels
