using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Raises "ButtonEvent" with InputButtonArgs when the controller's A or B button is pressed.
/// </summary>
public class InputManager : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if (Gamepad.current == null)
        {
            return;
        }
        if (Gamepad.current.aButton.wasPressedThisFrame)
        {
            EventManager.GetInstance().EventListener("ButtonEvent", this, new InputButtonArgs() { key = InputKey.A });
        }
        if (Gamepad.current.bButton.wasPressedThisFrame)
        {
            EventManager.GetInstance().EventListener("ButtonEvent", this, new InputButtonArgs() { key = InputKey.B });
        }
    }
}
