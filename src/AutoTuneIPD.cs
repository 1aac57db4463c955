/*
 * Steers the headset's lens spacing from the tracker's per-eye position guide. Each sample where
 * both eyes are valid moves two eye markers and requests the current spacing from the server.
 * Unless the eyes are already level horizontally, it also asks the server to widen or narrow the
 * spacing by 1 mm. The server's getIpd reply arrives in ShowIPD, which stores the value, passes it
 * to the tracker's lens configuration and redraws the scale. The timer field, counted up in
 * Update, keeps the 1 mm steps at least about 0.1 s apart.
 */
using System.Collections.Generic;
using Tobii.StreamEngine;
using UnityEngine;
using UnityEngine.UI;

public class AutoTuneIPD : MonoBehaviour {

    /// <summary>
    /// left eye
    /// </summary>
    public GameObject LeftEye;

    /// <summary>
    /// right eye
    /// </summary>
    public GameObject RightEye;

    /// <summary>
    /// left line
    /// </summary>
    public GameObject LeftLine;

    /// <summary>
    /// right line
    /// </summary>
    public GameObject RightLine;

    /// <summary>
    /// left triangle
    /// </summary>
    public GameObject LeftTriangle;

    /// <summary>
    /// right triangle
    /// </summary>
    public GameObject RightTriangle;

    /// <summary>
    /// over list
    /// </summary>
    public List<GameObject> OverList;

    /// <summary>
    /// ipd text
    /// </summary>
    public Text IPDText;

    /// <summary>
    /// timer
    /// </summary>
    float timer = 0.2f;

    /// <summary>
    /// ipd
    /// </summary>
    double ipd;

    /// <summary>
    /// auto ipd complete
    /// </summary>
    bool autoIpdComplete;

    /// <summary>
    /// Registers the server reply handlers and the event listeners, and clears autoIpdComplete so
    /// tuning starts over each time the panel is shown.
    /// </summary>
    private void OnEnable()
    {
        ProtoManager.Instance.AddDelegateToDic(ProtoSocket.getIpd, ShowIPD);
        ProtoManager.Instance.AddDelegateToDic(ProtoSocket.setIpd, setIpdReply);
        EventManager.GetInstance().AddListener("TobiiWearableSubscribe", TobiiWearableSubscribeData);
        EventManager.GetInstance().AddListener("ButtonEvent", ButtonClick);
        autoIpdComplete = false;
    }

    /// <summary>
    /// listen the tobii data
    /// </summary>
    public void TobiiWearableSubscribeData(object sender, System.EventArgs args)
    {
        TobiiWearableSubscribeArgs data = (TobiiWearableSubscribeArgs)args;
        var left = data.data.left;
        var right = data.data.right;
        if (left.position_guide_validity == tobii_validity_t.TOBII_VALIDITY_VALID && right.position_guide_validity == tobii_validity_t.TOBII_VALIDITY_VALID)
        {
            // A spacing request goes out on every valid sample, so ipd keeps following the
            // server's value between adjustments.
            getIpd();
            var x1 = left.position_guide_xy.x;
            var y1 = left.position_guide_xy.y;
            var x2 = right.position_guide_xy.x;
            var y2 = right.position_guide_xy.y;


            // Guide coordinates run from 0 to 1. Centred on 0.5 they give ±10 units around each
            // eye's slot, and y is flipped so a larger guide y moves the marker down. Example: x1
            // = 0.4 and y1 = 0.5 put the left marker at (-25, -10).
            LeftEye.transform.localPosition = new Vector3((x1 - 0.5f) * 20 - 23, (0.5f - y1) * 20 - 10, 0);
            RightEye.transform.localPosition = new Vector3((x2 - 0.5f) * 20 + 22, (0.5f - y2) * 20 - 10, 0);

            var leftX = x1 - 0.5f;
            var rightX = x2 - 0.5f;
            // Both sides subtract 0.5, so this compares x1 with x2 directly. For example, x1 =
            // 0.45 and x2 = 0.52 differ by 0.07, which marks tuning complete. The flag then stays
            // true until the next OnEnable.
            if (Mathf.Abs(leftX - rightX) <= 0.1)
            {
                autoIpdComplete = true;
            }
            else
            {
                // The left eye sits left of 0.4 or the right eye right of 0.6: widen, up to 72 mm,
                // once the service's spacing has arrived (ipd is 0 until then).
                if (x1 < 0.4 || x2 > 0.6)
                {
                    // timer > 0.1 allows one step per roughly 0.1 s. The timer starts at 0.2, so a
                    // step can happen on the very first sample.
                    if (ipd > 0 && ipd < 72 && timer > 0.1)
                    {
                        ipd++;
                        setIpd();
                        timer = 0;
                    }
                }
                // This block is checked after the widening one. When both match, for example x1 =
                // 0.3 and x2 = 0.35, the first step resets timer to 0, so this step is skipped for
                // that sample.
                if (x1 > 0.6 || x2 < 0.4)
                {
                    // Narrowing runs only while ipd is above 58, so the value can end up to 1 mm
                    // below it; for example, 58.5 becomes 57.5.
                    if (ipd > 58 && timer > 0.1)
                    {
                        ipd--;
                        setIpd();
                        timer = 0;
                    }
                }
            }

        }

    }

    // Update is called once per frame
    void Update()
    {
        // Counts only until 0.1 s has passed, which is all the threshold checks in
        // TobiiWearableSubscribeData need.
        if (timer < 0.1f)
        {
            timer += Time.deltaTime;
        }
    }

    /// <summary>
    /// get ipd
    /// </summary>
    private void getIpd()
    {
        // The request carries an empty Parameter. The answer comes back through the getIpd
        // delegate registered in OnEnable, which is ShowIPD.
        ProtoClass proto = new ProtoClass();
        proto.message = ProtoSocket.getIpd;
        proto.ready = true;
        proto.parameter = new Parameter();
        ConnectToServer.GetInstance().SendMessage(proto);
    }

    /// <summary>
    /// set ipd
    /// </summary>
    void setIpd()
    {
        // Once tuning is complete, no spacing is sent to the server, even if ipd was just changed
        // locally.
        if (autoIpdComplete)
        {
            return;
        }
        ProtoClass proto = new ProtoClass();
        proto.message = ProtoSocket.setIpd;
        proto.ready = true;
        proto.parameter = new Parameter();
        proto.parameter.ipd = ipd;
        ConnectToServer.GetInstance().SendMessage(proto);
    }

    /// <summary>
    /// button click
    /// </summary>
    public void ButtonClick(object sender, System.EventArgs args)
    {
        InputButtonArgs arg = (InputButtonArgs)args;
        // A moves on to the eye-tracking-done panel; B goes back to headset position adjustment.
        switch (arg.key)
        {
            case InputKey.A:
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.EYETRACKING_OVER);
                break;
            case InputKey.B:
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.HEADSET_POSITION_ADJUSTMENT);
                break;
        }
    }

    /// <summary>
    /// show IPD
    /// </summary>
    public void ShowIPD(Parameter parameter)
    {
        ipd = parameter.ipd;
        // Every reply is also written to the tracker's lens configuration.
        TobiiManager.instance.TobiiSetLensConfigurationExtended((float)ipd);
        IPDText.text = ipd.ToString("f1") + "mm";
        var x = ((float)ipd - 58) * 5;
        LeftLine.transform.localPosition = new Vector3(-x - 10, -20, 0);
        LeftTriangle.transform.localPosition = new Vector3(-x - 10, -30, 0);
        RightLine.transform.localPosition = new Vector3(x + 10, -20, 0);
        RightTriangle.transform.localPosition = new Vector3(x + 10, -30, 0);
    }

    private void setIpdReply(Parameter parameter)
    {

    }

    /// <summary>
    /// Removes everything OnEnable added, so a hidden panel no longer reacts to tracker data or
    /// buttons.
    /// </summary>
    private void OnDisable()
    {
        EventManager.GetInstance().RemoveListener("TobiiWearableSubscribe", TobiiWearableSubscribeData);
        EventManager.GetInstance().RemoveListener("ButtonEvent", ButtonClick);
        ProtoManager.Instance.RemoveDelegateToDic(ProtoSocket.getIpd);
        ProtoManager.Instance.RemoveDelegateToDic(ProtoSocket.setIpd);
    }
}
