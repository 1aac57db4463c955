/*
 * Shows gaze feedback on a set of target points. Each valid combined gaze sample from the wearable
 * event becomes a world-space ray from the camera. A ray that hits a target makes it flash, grow
 * and shrink back, and plays a sound. The work runs on Unity's main thread because it uses physics
 * and transforms. Button A or Enter goes to the calibration instructions, B or Escape quits, and
 * Ctrl+Q toggles the marker showing where the gaze ray lands.
 */
using System.Collections;
using Tobii.StreamEngine;
using PimDeWitte.UnityMainThreadDispatcher;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using DG.Tweening;

public class EyeTrackingCalibration : MonoBehaviour
{

    public Image[] eyePointList;

    public Image leftEye;

    public Image rightEye;

    public Sprite NormalSpr;

    public Sprite HighSpr;

    public Camera cam;

    public AudioSource audio;

    public GameObject text1;

    public GameObject text2;

    public GameObject text3;

    public GameObject text4;

    public Image point;

    /// <summary>
    /// can tween
    /// </summary>
    bool[] canTween;

    /// <summary>
    /// key up
    /// </summary>
    bool keyUp = true;

    // Start is called before the first frame update
    void Start()
    {
        showText(true);
    }

    private void OnEnable()
    {
        // Listens to wearable consumer data, not the foveated gaze event.
        EventManager.GetInstance().AddListener("TobiiWearableSubscribe", TobiiWearableSubscribeData);
        EventManager.GetInstance().AddListener("ButtonEvent", ButtonClick);
        // canTween is rebuilt on every enable with one flag per target, all set to true. Its
        // length must match eyePointList, because CheckSeePoint indexes both with the same i.
        canTween = new bool[eyePointList.Length];
        for(int i = 0; i < canTween.Length; i ++)
        {
            canTween[i] = true;
        }
    }

    /// <summary>
    /// gaze point from the wearable data
    /// </summary>
    public void TobiiWearableSubscribeData(object sender, System.EventArgs args)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            TobiiWearableSubscribeArgs data = (TobiiWearableSubscribeArgs)args;

            if (data.data.gaze_direction_combined_validity == tobii_validity_t.TOBII_VALIDITY_VALID)
            {
                // Only the x component of the normalized direction is negated before the camera
                // rotates it into world space.
                var start = new Vector3(-data.data.gaze_direction_combined_normalized_xyz.x, data.data.gaze_direction_combined_normalized_xyz.y, data.data.gaze_direction_combined_normalized_xyz.z);
                start = cam.transform.TransformDirection(start);
                var gazeOrigin = new Vector3(data.data.gaze_origin_combined_mm_xyz.x, data.data.gaze_origin_combined_mm_xyz.y, data.data.gaze_origin_combined_mm_xyz.z);
                // The origin arrives in millimetres; dividing by 1000 turns, for example, 32 mm
                // into 0.032 before TransformPoint places it relative to the camera.
                gazeOrigin = gazeOrigin / 1000f;
                gazeOrigin = cam.transform.TransformPoint(gazeOrigin);
                RaycastHit hit;
                // The ray has no length limit and stops at the nearest collider. The marker moves
                // to the hit point even when the hit object is not a target.
                if(Physics.Raycast(gazeOrigin, start, out hit))
                {
                    point.transform.position = hit.point;
                    CheckSeePoint(hit.transform.gameObject);
                }
            }
        });
    }

    /// <summary>
    /// see point
    /// </summary>
    public void CheckSeePoint(GameObject go)
    {
        for(int i = 0; i < eyePointList.Length; i ++)
        {
            // A target reacts only while its flag is true. The flag stays false through the 0.25 s
            // grow and the 0.25 s shrink, so a target can fire again at most every half second.
            if(go == eyePointList[i].gameObject && canTween[i])
            {
                canTween[i] = false;
                eyePointList[i].sprite = HighSpr;
                StartCoroutine(playAudioCoroutine());
                eyePointList[i].transform.DOScale(Vector3.one * 1.5f, 0.25f).OnComplete(() =>
                {
                    eyePointList[i].transform.DOScale(Vector3.one, 0.25f).OnComplete(() =>
                    {
                        canTween[i] = true;
                        eyePointList[i].sprite = NormalSpr;
                    });
                });
                // Returning at once handles only the first matching target and leaves i unchanged
                // for the completion callbacks that capture it.
                return;
            }
        }
    }

    /// <summary>
    /// play audio
    /// </summary>
    IEnumerator playAudioCoroutine()
    {
        // Audio starts one frame after the hit rather than inside the gaze handler.
        yield return null;
        audio.Play();
    }

    /// <summary>
    /// button click
    /// </summary>
    public void ButtonClick(object sender, System.EventArgs args)
    {
        InputButtonArgs arg = (InputButtonArgs)args;
        switch (arg.key)
        {
            case InputKey.A:
                // Swaps the hint texts before leaving the panel: text1 and text2 are hidden, text3
                // and text4 shown.
                showText(false);
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.CALIBRATION_INSTRUCTION);
                break;
            case InputKey.B:
                Application.Quit();
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Keyboard.current == null)
        {
            return;
        }
        // isPressed stays true on every frame the keys are held, so keyUp makes one Ctrl+Q press
        // toggle the marker only once. keyUp is set again only when Q is released.
        if (Keyboard.current.qKey.isPressed && Keyboard.current.ctrlKey.isPressed && keyUp)
        {
            keyUp = false;
            point.gameObject.SetActive(!point.gameObject.activeInHierarchy);
        }
        if (Keyboard.current.qKey.wasReleasedThisFrame)
        {
            keyUp = true;
        }

        if (Keyboard.current.enterKey.wasPressedThisFrame)
        {
            TobiiManager.instance.ChangePanel(TobiiManager.Panel.CALIBRATION_INSTRUCTION);
        }
        else if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            Application.Quit();
        }
    }


    /// <summary>
    /// show text
    /// </summary>
    private void showText(bool show)
    {
        // true shows the first pair of texts and hides the second pair; false does the reverse.
        text1.SetActive(show);
        text2.SetActive(show);
        text3.SetActive(!show);
        text4.SetActive(!show);
    }

    private void OnDisable()
    {
        EventManager.GetInstance().RemoveListener("TobiiWearableSubscribe", TobiiWearableSubscribeData);
        EventManager.GetInstance().RemoveListener("ButtonEvent", ButtonClick);
    }
}
