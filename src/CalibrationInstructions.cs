/*
 * Moves from the calibration instructions to the PANEL panel when controller button A or the Enter
 * key is pressed; Escape only writes a log line.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class CalibrationInstructions : MonoBehaviour
{

    private void OnEnable()
    {
        EventManager.GetInstance().AddListener("ButtonEvent", ButtonClick);
    }

    public void ButtonClick(object sender, System.EventArgs args)
    {
        InputButtonArgs arg = (InputButtonArgs)args;
        switch (arg.key)
        {
            case InputKey.A:
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.PANEL);
                break;
        }
    }

    private void OnDisable()
    {
        EventManager.GetInstance().RemoveListener("ButtonEvent", ButtonClick);
    }

    // Update is called once per frame
    void Update()
    {
        if (Keyboard.current == null)
        {
            return;
        }
        if (Keyboard.current.enterKey.wasPressedThisFrame)
        {
            TobiiManager.instance.ChangePanel(TobiiManager.Panel.PANEL);
        }
        else if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            PiLog.i(this, "key escape pressed");
        }
    }
}
