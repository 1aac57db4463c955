/*
 * Ends the eye-tracking flow. Button A or Enter returns to calibration when the app type is 1.
 * Otherwise A quits the application, while Enter does nothing. Escape always quits.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class EyeTrackingOver : MonoBehaviour
{
    void OnEnable()
    {
        EventManager.GetInstance().AddListener("ButtonEvent", ButtonClick);
    }

    public void ButtonClick(object sender, System.EventArgs args)
    {
        InputButtonArgs arg = (InputButtonArgs)args;
        switch (arg.key)
        {
            case InputKey.A:
                // Logs the app type before choosing, which shows which branch the button took.
                PiLog.i(this, "current index:" + TobiiManager.instance.AppIndex);
                if (TobiiManager.instance.AppIndex == 1)
                {
                    TobiiManager.instance.ChangePanel(TobiiManager.Panel.CALIBRATION);
                }
                else
                {
                    Application.Quit();
                }
                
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
        if (Keyboard.current.enterKey.wasPressedThisFrame)
        {
            if (TobiiManager.instance.AppIndex == 1)
            {
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.CALIBRATION);
            }
        }
        else if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            Application.Quit();
        }
    }

    private void OnDisable()
    {
        EventManager.GetInstance().RemoveListener("ButtonEvent", ButtonClick);
    }

}
