/*
 * A singleton yes/no dialog on Unity UI. Show fills the title and body, rebinds both buttons and
 * activates the panel; either button hides it and then runs its optional callback. Clicking the
 * background makes an object flicker instead of closing the dialog. Instantiate sets Instance and
 * hooks quit requests, so each request is cancelled and a confirmation is shown; only the confirm
 * callback unhooks and quits.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System;

public class ChoicePanel : MonoBehaviour
{
    [SerializeField] private Button _backgroundButton;
    [SerializeField] private GameObject _flickerObject;
    [SerializeField] private TMP_Text _titleText;
    [SerializeField] private TMP_Text _contentText;
    [SerializeField] private Button _yesButton;
    [SerializeField] private Button _noButton;

    public static ChoicePanel Instance { get; private set; }

    /// <summary>
    /// Instance is assigned only here, and TryQuit reads it, so this must run before any quit
    /// request.
    /// </summary>
    public void Instantiate()
    {
        Instance = this;
        Application.wantsToQuit += TryQuit;
    }

    private void Awake()
    {
        _backgroundButton.onClick.AddListener(() => { Flicker().Forget(); });
    }

    private void SetTitle(string value)
    {
        _titleText.text = value;
    }

    private void SetContent(string value)
    {
        _contentText.text = value;
    }

    private void SetActions(UnityAction onYesClicked, UnityAction onNoClick)
    {
        // Clearing first keeps callbacks from an earlier Show from stacking; Hide is added before
        // the caller's callback, so it runs first.
        _yesButton.onClick.RemoveAllListeners();
        _yesButton.onClick.AddListener(Hide);

        _noButton.onClick.RemoveAllListeners();
        _noButton.onClick.AddListener(Hide);

        if (onYesClicked != null) _yesButton.onClick.AddListener(onYesClicked);
        if (onNoClick != null) _noButton.onClick.AddListener(onNoClick);
    }

    public void Show(string title, string content, UnityAction onYesClicked, UnityAction onNoClick = null)
    {
        // This only logs; the open dialog is still overwritten.
        if (gameObject.activeSelf)
        {
            Debug.LogError("Cannot configure and open the choice panel if it has not been closed beforehand.");
        }

        SetTitle(title);
        SetContent(content);
        SetActions(onYesClicked, onNoClick);

        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private async UniTaskVoid Flicker()
    {
        // Five on/off cycles of 50 ms plus 50 ms flash for about 500 ms in total.
        for (int i = 0; i < 5; i++)
        {
            _flickerObject.SetActive(true);
            await UniTask.Delay(50);
            _flickerObject.SetActive(false);
            await UniTask.Delay(50);
        }

        _flickerObject.SetActive(false);
    }

    private static bool TryQuit()
    {
        // A quit request while a dialog is open flashes it rather than replacing it.
        if (Instance.gameObject.activeSelf)
        {
            Instance.Flicker().Forget();
            return false;
        }

        Instance.Show("Quitter l'application", "Voulez-vous quitter l'éditeur de scénarios ? Les modifications non-sauvegardées seront perdues.", Quit, null);

        // Every request is cancelled here; Quit removes this handler first so that
        // Application.Quit is no longer blocked.
        return false;
    }

    private static void Quit()
    {
        Application.wantsToQuit -= TryQuit;
        Application.Quit();
    }
}
