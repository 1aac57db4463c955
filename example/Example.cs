// The start: plays Unity's part for the scripts. It builds the scene as the scene file would, runs
// frames at about 60 a second and turns typed lines into key and button presses.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using PimDeWitte.UnityMainThreadDispatcher;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Stands in for the engine's host: BuildScene wires up the objects a scene file would, and Main
/// drives Engine.Frame with console lines turned into ButtonControl states.
/// </summary>
public static class Example
{
    /// <summary>
    /// the typed lines and the keys or buttons each presses
    /// </summary>
    public static readonly Dictionary<string, ButtonControl[]> Keys = new Dictionary<string, ButtonControl[]>
    {
        ["enter"] = new[] { Keyboard.current.enterKey },
        ["escape"] = new[] { Keyboard.current.escapeKey },
        ["ctrl+q"] = new[] { Keyboard.current.ctrlKey, Keyboard.current.qKey },
        ["a"] = new[] { Gamepad.current.aButton },
        ["b"] = new[] { Gamepad.current.bButton },
    };

    static GameObject NewObject(string name, float x = 0, float y = 0, float z = 0)
    {
        GameObject o = new GameObject(name);
        o.transform.position = new Vector3(x, y, z);
        return o;
    }

    /// <summary>
    /// The manager object and the eight panels in Panel order, their fields set; panel 0 shown.
    /// </summary>
    public static TobiiManager BuildScene()
    {
        List<GameObject> panels = new List<GameObject>();
        // panels[i] is the i-th value in the order Enum.GetValues returns them (by value); the
        // code below reaches panels by position up to index 7.
        foreach (TobiiManager.Panel panel in Enum.GetValues<TobiiManager.Panel>())
        {
            panels.Add(NewObject(panel.ToString()));
            // Each panel is deactivated before any component is added, so the components' Awake
            // and OnEnable wait until the panel is shown, after their fields are set below.
            panels[^1].SetActive(false);
        }
        Sprite normal = new Sprite { name = "normal" }, high = new Sprite { name = "high" };

        EyeTrackingCalibration calibration = panels[0].AddComponent<EyeTrackingCalibration>();
        calibration.eyePointList = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            // With i = 0, 1 and 2 the targets sit at x = -0.5, 0 and 0.5, z = 2. They are not
            // under panel 0, so their boxes stay active for Physics.Raycast whatever panel is
            // shown.
            calibration.eyePointList[i] = NewObject("target" + i, i * 0.5f - 0.5f, 0, 2).AddComponent<Image>();
            calibration.eyePointList[i].sprite = normal;
            calibration.eyePointList[i].gameObject.AddComponent<BoxCollider>().size = new Vector3(0.2f, 0.2f, 0.2f);
        }
        calibration.leftEye = NewObject("leftEye").AddComponent<Image>();
        calibration.rightEye = NewObject("rightEye").AddComponent<Image>();
        calibration.NormalSpr = normal;
        calibration.HighSpr = high;
        calibration.cam = NewObject("camera").AddComponent<Camera>();
        calibration.audio = NewObject("audio").AddComponent<AudioSource>();
        calibration.text1 = NewObject("text1");
        calibration.text2 = NewObject("text2");
        calibration.text3 = NewObject("text3");
        calibration.text4 = NewObject("text4");
        calibration.point = NewObject("point").AddComponent<Image>();

        panels[1].AddComponent<CalibrationInstructions>();
        for (int i = 3; i <= 4; i++)
        {
            AutoregulationAnomaly anomaly = panels[i].AddComponent<AutoregulationAnomaly>();
            // Panel 3 shows page one and panel 4 shows page two.
            anomaly.AutoregulationPage = i == 3 ? Page.one : Page.two;
            anomaly.LeftImage = NewObject("leftButton").AddComponent<Image>();
            anomaly.RightImage = NewObject("rightButton").AddComponent<Image>();
            anomaly.NormalSprite = normal;
            anomaly.HighSprite = high;
        }

        AutoTuneIPD autoTune = panels[6].AddComponent<AutoTuneIPD>();
        autoTune.LeftEye = NewObject("LeftEye");
        autoTune.RightEye = NewObject("RightEye");
        autoTune.LeftLine = NewObject("LeftLine");
        autoTune.RightLine = NewObject("RightLine");
        autoTune.LeftTriangle = NewObject("LeftTriangle");
        autoTune.RightTriangle = NewObject("RightTriangle");
        autoTune.OverList = new List<GameObject>();
        autoTune.IPDText = NewObject("IPDText").AddComponent<Text>();
        panels[7].AddComponent<EyeTrackingOver>();

        GameObject manager = NewObject("TobiiManager");
        // The manager stays inactive while PanelList is set, so its components wake only at
        // SetActive(true), in the order they were added, with the list already in place.
        manager.SetActive(false);
        TobiiManager tobii = manager.AddComponent<TobiiManager>();
        tobii.PanelList = panels;
        manager.AddComponent<UnityMainThreadDispatcher>();
        manager.AddComponent<InputManager>();
        manager.SetActive(true);
        // Panel 0 is activated last, so its components wake after the manager's.
        panels[0].SetActive(true);
        return tobii;
    }

    /// <summary>
    /// --port: the local service's port. Typed lines: enter, escape, ctrl+q, a, b.
    /// </summary>
    public static void Main(string[] args)
    {
        // A --port with no value after it throws IndexOutOfRangeException, and a value that is not
        // a number throws FormatException, before the scene is built.
        int port = Array.IndexOf(args, "--port");
        if (port >= 0)
        {
            ConnectToServer.Port = int.Parse(args[port + 1]);
        }
        BlockingCollection<string> lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Lines are trimmed and lowercased, so " Enter" matches "enter"; end of input
                // completes the collection, which lets the loop below finish.
                lines.Add(line.Trim().ToLowerInvariant());
            }
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        TobiiManager tobii = BuildScene();
        string shown = null;
        ButtonControl[] held = new ButtonControl[0];
        // The loop ends on Application.Quit, or once input has ended and the last press has had
        // its release frame.
        while (!Engine.QuitRequested && !(lines.IsCompleted && held.Length == 0))
        {
            // A press is held for one frame and released in the next, before the next line is taken.
            if (held.Length > 0)
            {
                Array.ForEach(held, b => b.held = false);
                held = new ButtonControl[0];
            }
            else if (lines.TryTake(out string typed))
            {
                // For "a", held becomes [aButton], and this frame's latch makes
                // wasPressedThisFrame true; the next pass clears it, and that frame reports
                // wasReleasedThisFrame. An unknown line holds nothing, so the next line is taken
                // in the next frame.
                held = Keys.GetValueOrDefault(typed, new ButtonControl[0]);
                Console.WriteLine(held.Length > 0 ? "pressed: " + typed : "unknown input: " + typed + " (enter, escape, ctrl+q, a, b)");
                Array.ForEach(held, b => b.held = true);
            }
            Engine.Frame(1 / 60f);
            // The first active panel in list order is reported; with none active, now is null.
            string now = tobii.PanelList.Find(p => p.activeSelf)?.name;
            if (now != shown)
            {
                shown = now;
                Console.WriteLine("panel: " + shown);
            }
            // Each pass advances game time by 1/60 s whatever the real wait; the 16 ms sleep plus
            // the frame's work makes the real rate a little under 60.
            Thread.Sleep(16);
        }
        Engine.Shutdown();
    }
}
