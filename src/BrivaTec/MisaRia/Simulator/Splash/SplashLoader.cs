using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BrivaTec.MisaRia.Simulator.Splash
{
    /// <summary>
    /// Loads the splash image placed next to the executable:
    /// decodes the JPEG at runtime, shows it with a fade-in, holds it, fades out, then
    /// switches to the next scene. The next scene must be added in
    /// File > Build Settings > Scenes In Build.
    ///
    /// Setup (scene "Splash"):
    ///   1. A full-screen RawImage (_splashImage) on a top-most UI Canvas.
    ///   2. This component on any GameObject, with _nextSceneName = the Build Scene name.
    ///
    /// The user may shorten the hold by clicking/pressing a key (see _allowSkip).
    /// </summary>
    public class SplashLoader : MonoBehaviour
    {
        [Tooltip("RawImage filling the screen that will receive the loaded JPEG.")]
        [SerializeField] private RawImage _splashImage;
        [Tooltip("Preferred file name looked up in the app root. If absent, the first *.jpg/*.jpeg found is used.")]
        [SerializeField] private string _fileName = "Splash.jpg";
        [Tooltip("Fade-in / fade-out duration (seconds).")]
        [SerializeField] private float _fadeDuration = 0.8f;
        [Tooltip("Time the splash stays fully visible between fades (seconds).")]
        [SerializeField] private float _holdDuration = 3f;
        [Tooltip("Scene loaded after the splash.")]
        [SerializeField] private string _nextSceneName = "LoginMenu";
        [Tooltip("Allow the user to skip the hold with a click/key (the fade-out still plays).")]
        [SerializeField] private bool _allowSkip = true;

        private void Start()
        {
            StartCoroutine(ShowSplashRoutine());
        }
        private IEnumerator ShowSplashRoutine()
        {
            // Loading runs before the first fade, so a found image is already assigned and
            // transparent when the fade-in starts.
            TryLoadImage();

            // fade in
            SetAlpha(0f);
            yield return Fade(0f, 1f, _fadeDuration);

            // hold (or until the user skips)
            var held = 0f;
            while (held < _holdDuration)
            {
                // A press during the first 0.3 s of the hold is ignored, so the hold always lasts
                // at least that long.
                if (_allowSkip && held >= 0.3f && (Input.anyKeyDown || Input.GetMouseButtonDown(0)))
                {
                    break;
                }

                // Unscaled time keeps the hold advancing even when Time.timeScale is zero.
                held += Time.unscaledDeltaTime;
                yield return null;
            }

            // fade out
            yield return Fade(1f, 0f, _fadeDuration);

            SceneManager.LoadScene(_nextSceneName);
        }
        private IEnumerator Fade(float from, float to, float duration)
        {
            // With no image or a non-positive duration, the fade finishes at once on the end
            // alpha.
            if (_splashImage == null || duration <= 0f)
            {
                SetAlpha(to);
                yield break;
            }

            SetAlpha(from);
            // skip one frame before the fade starts
            yield return null;

            var t = 0f;
            // The 0.05 cap means duration 0.8 takes at least 16 frames, so slow frames stretch the
            // fade instead of skipping it.
            while (t < duration)
            {
                // cap the delta so a late frame cannot make the fade jump
                t += Mathf.Min(Time.unscaledDeltaTime, 0.05f);
                SetAlpha(Mathf.Lerp(from, to, t / duration));
                yield return null;
            }

            SetAlpha(to);
        }

        private void SetAlpha(float a)
        {
            if (_splashImage == null)
            {
                return;
            }

            var c = _splashImage.color;
            // Clamping keeps alpha within 0..1 whatever value the caller passes.
            c.a = Mathf.Clamp01(a);
            _splashImage.color = c;
        }

        /// <summary>
        /// Decodes the image found next to the executable and shows it.
        /// If nothing is found, the splash simply keeps its default background.
        /// </summary>
        private void TryLoadImage()
        {
            // dataPath is the player's data folder, or Assets in the editor, so its parent is the
            // folder holding the executable or the project.
            var appRoot = Path.GetDirectoryName(Application.dataPath);

            if (string.IsNullOrEmpty(appRoot))
            {
                Debug.LogWarning("Could not resolve application root directory for splash image.");
                return;
            }

            var path = Path.Combine(appRoot, _fileName);

            if (!File.Exists(path))
            {
                // fall back to any jpg/jpeg sitting next to the executable
                path = Directory.EnumerateFiles(appRoot)
                    .FirstOrDefault(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                                         f.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase));
            }

            // This also covers the fallback finding nothing, where path is null.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Debug.LogWarning($"No splash JPEG found in '{appRoot}'. Keeping default background.");
                return;
            }

            byte[] bytes;

            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Failed to read splash '{path}': {e.Message}");
                return;
            }

            // RGB24 has no alpha channel, so all transparency comes from the RawImage colour, not
            // the texture.
            var tex = new Texture2D(2, 2, TextureFormat.RGB24, false);

            // LoadImage resizes the dummy 2x2 texture to the decoded dimensions
            if (ImageConversion.LoadImage(tex, bytes))
            {
                if (_splashImage != null)
                {
                    _splashImage.texture = tex;

                    // start transparent white so the fade-in reveals the image
                    _splashImage.color = new Color(1f, 1f, 1f, 0f);
                }

                Debug.Log($"Splash loaded from: {path}");
            }
            else
            {
                // On decode failure the texture is never assigned, and the image keeps its
                // previous texture and colour.
                Debug.LogWarning($"Failed to decode splash JPEG: {path}");
            }
        }
    }
}
