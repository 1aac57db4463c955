/*
 * Handles one of two prompt pages, chosen by AutoregulationPage, and routes controller buttons and
 * keyboard keys the same way. A or Enter moves on: page one goes to the calibration instructions,
 * page two back to calibration. B or Escape quits the application, but only on page two. On enable
 * it listens for button events and sets the two button images.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class AutoregulationAnomaly : MonoBehaviour
{
    /// <summary>
    /// which page
    /// </summary>
    public Page AutoregulationPage;

    /// <summary>
    /// left image
    /// </summary>
    public Image LeftImage;

    /// <summary>
    /// right image
    /// </summary>
    public Image RightImage;

    /// <summary>
    /// normal sprite
    /// </summary>
    public Sprite NormalSprite;

    /// <summary>
    /// high sprite
    /// </summary>
    public Sprite HighSprite;

    /// <summary>
    /// left button is true
    /// </summary>
    bool leftButton = false;

    private void OnEnable()
    {
        EventManager.GetInstance().AddListener("ButtonEvent", ButtonClick);
        // leftButton is reset on every enable, so the right image is shown highlighted and the
        // left one normal.
        leftButton = false;
        SetButtonSprite();
    }

    public void ButtonClick(object sender, System.EventArgs args)
    {
        InputButtonArgs arg = (InputButtonArgs)args;
        switch (arg.key)
        {
            case InputKey.A:
                TobiiManager.instance.ChangePanel(AutoregulationPage == Page.one ? TobiiManager.Panel.CALIBRATION_INSTRUCTION : TobiiManager.Panel.CALIBRATION);
                break;
            case InputKey.B:
                if(AutoregulationPage == Page.two)
                {
                    Application.Quit();
                }
                break;

        }

    }

    // Update is called once per frame
    void Update()
    {
        // Keyboard.current is null when no keyboard is connected; returning early keeps the key
        // reads below from failing.
        if (Keyboard.current == null)
        {
            return;
        }
        if (Keyboard.current.enterKey.wasPressedThisFrame)
        {
            TobiiManager.instance.ChangePanel(AutoregulationPage == Page.one ? TobiiManager.Panel.CALIBRATION_INSTRUCTION : TobiiManager.Panel.CALIBRATION);
        }
        else if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            if (AutoregulationPage == Page.two)
            {
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// change button sprite
    /// </summary>
    private void SetButtonSprite()
    {
        // Skipped when either image is unassigned, so the page also works without those button
        // images.
        if(LeftImage != null && RightImage != null)
        {
            if (leftButton)
            {
                LeftImage.sprite = HighSprite;
                RightImage.sprite = NormalSprite;
            }
            else
            {
                LeftImage.sprite = NormalSprite;
                RightImage.sprite = HighSprite;
            }
        }
    }

    private void OnDisable()
    {
        EventManager.GetInstance().RemoveListener("ButtonEvent", ButtonClick);
    }
}
