/*
 * Lets the player select objects by gaze. Each frame a ray from the main camera's forward axis
 * hits colliders on the target layers. While a collider with a RaycastInteractiveItem is held in
 * view, look time fills the check icon's image. Past the threshold, the item's OnClickEnd fires
 * with 1 and the check animation shows, and DeactivateCheckIcon hides it two seconds later. The
 * component disables itself in Awake and resets its flags when enabled.
 */
using BrivaTec.Framework.Interaction;
using UnityEngine;
using UnityEngine.UI;


public class CameraLookRaycaster : MonoBehaviour
{
    public static CameraLookRaycaster Instance { get; private set; }

    [SerializeField] float _lookTimeToCallAction = 2f;

    [SerializeField] GameObject _cursor = null; //To disable when looking at object, and enable when not. It's better if a simple pic will do
    [SerializeField] GameObject _checkIcon;
    [SerializeField] Image _checkIconFillImage;
    [SerializeField] Animator _checkIconAnimator;

    [SerializeField] LayerMask _targetLayerMask;

    bool _hasValidated = false;
    bool _hasFinishedAnimation = false;

    [SerializeField] float _lookTime;

    Collider _lastLookedAtCollider;
    Collider _lastValidatedCollider;

    Camera _camera;

    void Awake()
    {
        _camera = Camera.main;
        Instance = this;
        // Gazing does nothing until other code enables the component, reached through Instance.
        enabled = false;
    }

    void OnEnable()
    {
        _cursor.SetActive(true);
        _checkIcon.SetActive(true);
        _hasFinishedAnimation = false;
        _hasValidated = false;
    }


    void OnDisable()
    {
        _cursor.SetActive(false);
        _checkIcon.SetActive(false);
    }

    void Update()
    {
        _cursor.SetActive(true);

        RaycastHit hit;

        if (Physics.Raycast(new Ray(_camera.transform.position, _camera.transform.forward), out hit, 100f, _targetLayerMask))
        {
            //If we are done animating then we just want to disable the cursor and do nothing else until looking at something else
            if (_hasFinishedAnimation && _lastValidatedCollider == hit.collider)
            {
                _cursor.SetActive(false);
                return;
            }
            if (hit.collider != _lastValidatedCollider)
            {
                _lastValidatedCollider = null;
            }

            //This resets the look time
            if (hit.collider != _lastLookedAtCollider)
            {
                _lookTime = 0f;
            }

            var interactiveItem = hit.collider.GetComponent<RaycastInteractiveItem>();

            if (interactiveItem)
            {
                _lookTime += Time.deltaTime;

                _cursor.SetActive(false);
                _checkIcon.SetActive(true);

                // With a threshold of 2, one second of looking gives a fill of 0.5.
                _checkIconFillImage.fillAmount = _lookTime / _lookTimeToCallAction;

                // _hasValidated is cleared only in OnEnable, so at most one item fires per enable.
                if (_lookTime > _lookTimeToCallAction && !_hasValidated)
                {
                    _hasValidated = true;
                    interactiveItem.OnClickEnd?.Invoke(1f);
                    _lastValidatedCollider = hit.collider;

                    _checkIcon.SetActive(true);
                    _checkIconAnimator.SetBool("Show", true);
                    // The method is invoked by its name, so renaming DeactivateCheckIcon breaks
                    // this call without a compile error.
                    Invoke("DeactivateCheckIcon", 2f);
                }
            }

            _lastLookedAtCollider = hit.collider;
        }
        else
        {
            // Losing the ray clears both remembered colliders, so the next look starts timing from
            // zero.
            _lookTime = 0f;
            _lastLookedAtCollider = null;
            _lastValidatedCollider = null;

            _cursor.SetActive(true);
            _checkIcon.SetActive(false);
        }

    }

    void DeactivateCheckIcon()
    {
        _hasFinishedAnimation = true;
        _checkIconAnimator.SetBool("Show", false);
        _checkIcon.SetActive(false);
        _lookTime = 0f;
    }
}
