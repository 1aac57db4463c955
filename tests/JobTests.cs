using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Tobii.StreamEngine;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using Panel = TobiiManager.Panel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test a job, each through the example's scene; tracker data is raised through EventManager as
/// TobiiManager's callbacks do, and the service replacement runs in-process on a free port.
/// </summary>
public sealed class JobTests : IDisposable
{
    LocalService service;

    TobiiManager tobii;

    /// <summary>
    /// Kept once, since Press sets Keyboard.current to null for controller buttons and Open puts
    /// this one back.
    /// </summary>
    static readonly Keyboard keyboard = Keyboard.current;

    /// <summary>
    /// Builds the scene; without a service nothing listens on the port.
    /// </summary>
    void Open(int appType = 1, double ipd = 64, bool withService = true)
    {
        Keyboard.current = keyboard;
        // Port 0 lets the service take a free port; its Port is what the app is pointed at.
        service = new LocalService(0, appType, ipd);
        service.Start();
        ConnectToServer.Port = service.Port;
        if (!withService)
        {
            // Stopped after starting, so the port is one nothing listens on; a test below restarts
            // a service on it.
            service.Stop();
        }
        tobii = Example.BuildScene();
    }

    /// <summary>
    /// Builds the scene on another panel and waits for the service's app type to pick the first one.
    /// </summary>
    void Started(int appType, double ipd = 64)
    {
        Open(appType, ipd);
        // Leaving the start panel, then waiting to move off PANEL, shows the service's app type
        // has arrived.
        tobii.ChangePanel(Panel.PANEL);
        Until(() => Shown != Panel.PANEL);
    }

    public void Dispose()
    {
        Engine.Shutdown();
        service?.Stop();
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame(0.02f);
        }
    }

    static void Until(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
            Frames(1);
            Thread.Sleep(5);
        }
    }

    /// <summary>
    /// held for one frame and released in the next, as the example does; controller buttons are
    /// pressed with no keyboard attached, as on a standalone headset
    /// </summary>
    static void Press(string line, int frames = 1)
    {
        ButtonControl[] buttons = Example.Keys[line];
        Keyboard.current = line == "a" || line == "b" ? null : keyboard;
        Array.ForEach(buttons, b => b.held = true);
        Frames(frames);
        Array.ForEach(buttons, b => b.held = false);
        // The release frame keeps a held control from counting again in the next press.
        Frames(1);
    }

    /// <summary>
    /// Gives -1 cast to Panel when no panel is active.
    /// </summary>
    Panel Shown => (Panel)tobii.PanelList.FindIndex(p => p.activeSelf);

    T Component<T>(Panel panel) => tobii.PanelList[(int)panel].GetComponent<T>();

    static void Sample(tobii_wearable_consumer_data_t data)
    {
        // Raised on the test thread, not the tracker thread.
        EventManager.GetInstance().EventListener("TobiiWearableSubscribe", TobiiManager.instance, new TobiiWearableSubscribeArgs() { data = data });
    }

    static tobii_wearable_consumer_data_t Guide(float leftX, float rightX, tobii_validity_t validity = tobii_validity_t.TOBII_VALIDITY_VALID)
    {
        tobii_wearable_consumer_data_t data = new tobii_wearable_consumer_data_t();
        data.left.position_guide_validity = data.right.position_guide_validity = validity;
        data.left.position_guide_xy = new TobiiVector2() { x = leftX, y = 0.5f };
        data.right.position_guide_xy = new TobiiVector2() { x = rightX, y = 0.5f };
        return data;
    }

    [Theory]
    [InlineData(1, Panel.CALIBRATION)]
    [InlineData(2, Panel.HEADSET_POSITION_ADJUSTMENT)]
    public void StartUpShowsThePanelOfTheServicesAppType(int appType, Panel first)
    {
        Started(appType);
        Assert.Equal(first, Shown);
        Assert.Equal(appType, tobii.AppIndex);
    }

    [Fact]
    public void WithNoServiceTheAppStaysOnCalibrationAndConnectsOnALaterMessage()
    {
        Open(withService: false);
        Frames(3);
        Assert.Equal(Panel.CALIBRATION, Shown);
        service = new LocalService(ConnectToServer.Port, 1, 66);
        service.Start();
        tobii.ChangePanel(Panel.AUTO_TUNE_IPD);
        Sample(Guide(0.5f, 0.5f));
        Until(() => Component<AutoTuneIPD>(Panel.AUTO_TUNE_IPD).IPDText.text == "66.0mm");
    }

    [Fact]
    public void TrackerThreadPollsWithNoDeviceAndEndsOnShutDown()
    {
        Open(withService: false);
        Frames(1);
        // Read by private field name; renaming _backgroundThread or _device in TobiiManager breaks
        // these tests.
        Thread thread = (Thread)typeof(TobiiManager).GetField("_backgroundThread", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tobii);
        Assert.NotEqual(IntPtr.Zero, tobii.API);
        Assert.Equal(IntPtr.Zero, tobii.Device);
        Assert.True(thread.IsAlive);
        Engine.Shutdown();
        Assert.False(thread.IsAlive);
        Assert.Null(TobiiManager.instance);
    }

    [Fact]
    public void GazeOnATargetPulsesItAndKeysLeadOn()
    {
        Open(withService: false);
        Frames(1);
        EyeTrackingCalibration calibration = Component<EyeTrackingCalibration>(Panel.CALIBRATION);
        Transform target = calibration.eyePointList[2].transform;
        tobii_wearable_consumer_data_t gaze = new tobii_wearable_consumer_data_t();
        // Validity left at its default, TOBII_VALIDITY_INVALID, so this sample must change no
        // target.
        gaze.gaze_direction_combined_normalized_xyz = new TobiiVector3() { x = -0.25f, z = 1 };
        Sample(gaze);
        Frames(2);
        Assert.True(calibration.eyePointList.All(p => p.sprite == calibration.NormalSpr && p.transform.localScale.x == 1));

        gaze.gaze_direction_combined_validity = tobii_validity_t.TOBII_VALIDITY_VALID;
        Sample(gaze);
        Frames(1);
        Assert.Same(calibration.HighSpr, calibration.eyePointList[2].sprite);
        Assert.Same(calibration.NormalSpr, calibration.eyePointList[1].sprite);
        // The chosen target pulses to scale 1.5 and then returns to its normal sprite and scale 1.
        Until(() => target.localScale.x == 1.5f);
        Until(() => calibration.eyePointList[2].sprite == calibration.NormalSpr);
        Assert.Equal(1, target.localScale.x);

        bool marker = calibration.point.gameObject.activeSelf;
        Press("ctrl+q", 5);
        Assert.NotEqual(marker, calibration.point.gameObject.activeSelf);

        Press("a");
        Assert.Equal(Panel.CALIBRATION_INSTRUCTION, Shown);
        Assert.True(calibration.text3.activeSelf && calibration.text4.activeSelf && !calibration.text1.activeSelf);
    }

    [Theory]
    [InlineData("a")]
    [InlineData("enter")]
    public void InstructionsLeadToThePanel(string line)
    {
        Open(withService: false);
        tobii.ChangePanel(Panel.CALIBRATION_INSTRUCTION);
        Frames(1);
        Press(line);
        Assert.Equal(Panel.PANEL, Shown);
    }

    [Theory]
    [InlineData(Panel.AUTO_REGULATION_ANOMALY_1, Panel.CALIBRATION_INSTRUCTION, false)]
    [InlineData(Panel.AUTO_REGULATION_ANOMALY_2, Panel.CALIBRATION, true)]
    public void AnomalyPagesLeadOnAndPageTwoQuits(Panel page, Panel next, bool quits)
    {
        Open(withService: false);
        tobii.ChangePanel(page);
        AutoregulationAnomaly anomaly = Component<AutoregulationAnomaly>(page);
        Assert.Same(anomaly.HighSprite, anomaly.RightImage.sprite);
        Frames(1);
        Press("b");
        Assert.Equal(quits, Engine.QuitRequested);
        Press("a");
        Assert.Equal(next, Shown);
    }

    [Theory]
    [InlineData(60, 61)]
    [InlineData(72, 72)]
    public void AutoTuneWidensTheLensSpacingUpTo72UntilTheEyesAreLevel(double start, double stepped)
    {
        StringWriter output = new StringWriter();
        TextWriter console = TextWriter.Synchronized(output);
        Console.SetOut(console);
        Func<string> requests = () => { lock (console) { return output.ToString(); } };
        Started(2, start);
        tobii.ChangePanel(Panel.AUTO_TUNE_IPD);
        AutoTuneIPD tune = Component<AutoTuneIPD>(Panel.AUTO_TUNE_IPD);
        tobii_wearable_consumer_data_t outward = Guide(0.3f, 0.5f);
        // replies reach ShowIPD on the socket thread; each sample waits for the ones before it,
        // and the first reply is held back
        int replies = 0;
        bool held = true;
        // Replaces the getIpd handler so replies can be counted and the first one withheld from
        // ShowIPD.
        ProtoManager.Instance.AddDelegateToDic(ProtoSocket.getIpd, p => { if (!held) { tune.ShowIPD(p); } Interlocked.Increment(ref replies); });
        Sample(outward);
        Until(() => replies == 1);
        held = false;
        Sample(Guide(0.45f, 0.58f));
        Until(() => replies == 2);
        // Only the second reply reached ShowIPD, and it shows the unchanged start value.
        Assert.Equal(start + ".0mm", tune.IPDText.text);
        Frames(10);
        Sample(outward);
        Sample(outward);
        // Two outward samples step the spacing once: 60 becomes 61, while 72 is the upper bound
        // and stays.
        Until(() => replies == 4 && service.Ipd == stepped);
        Assert.Equal(stepped + ".0mm", tune.IPDText.text);
        // LeftLine x = -10 - (ipd - 58) * 5: -25 at 61 and -80 at 72.
        Assert.Equal(-10 - (stepped - 58) * 5, tune.LeftLine.transform.position.x, 3);
        Assert.Equal(-27, tune.LeftEye.transform.position.x, 3);

        Sample(Guide(0.5f, 0.5f));
        Frames(10);
        Sample(outward);
        // An invalid guide, even far outward, must send no ipd request.
        Sample(Guide(0.9f, 0.5f, tobii_validity_t.TOBII_VALIDITY_INVALID));
        Until(() => replies == 6);
        // Nothing past the stepped value was requested, nor a spacing of 1.0.
        Assert.DoesNotContain("\"ipd\":" + (stepped + 1), requests());
        Assert.DoesNotContain("\"ipd\":1.0", requests());
        Assert.Equal(stepped, service.Ipd);
        Assert.Equal(-27, tune.LeftEye.transform.position.x, 3);

        Press("a");
        Assert.Equal(Panel.EYETRACKING_OVER, Shown);
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public void EndPanelReturnsToCalibrationInAppType1AndElseQuits(int appType)
    {
        Started(appType);
        tobii.ChangePanel(Panel.EYETRACKING_OVER);
        Frames(1);
        Press("a");
        Assert.Equal(appType == 1 ? Panel.CALIBRATION : Panel.EYETRACKING_OVER, Shown);
        Assert.Equal(appType != 1, Engine.QuitRequested);
    }

    [Fact]
    public void CalibrationCallsNeedADevice()
    {
        Open(withService: false);
        Assert.False(tobii.TobiiCalibrationStart());
        Assert.False(tobii.TobiiCalibrationApply());
        // Any non-zero handle passes the stub's Check, which is all these calls need.
        typeof(TobiiManager).GetField("_device", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tobii, new IntPtr(7));
        Assert.True(tobii.TobiiCalibrationStart());
        tobii.TobiiCalibrationCollectData(new Vector3(0.1f, 0, 0));
        Assert.True(tobii.TobiiCalibrationApply());
        tobii.TobiiCalibrationStop();
    }
}
