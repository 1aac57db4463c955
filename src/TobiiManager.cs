/*
 * Owns the tracker connection and the app's panel switching. Awake creates the Stream Engine API
 * and starts a background thread. The thread opens a local device with a license, subscribes to
 * wearable and gaze data, and processes device callbacks, reconnecting or destroying the device on
 * failure. Callbacks are forwarded to EventManager as named events. Main-thread calibration and
 * lens calls share the device handle under _deviceLock. Start asks the server for the app type,
 * which picks the first panel. OnDestroy stops the thread before freeing the device and the API.
 */
using System.Collections.Generic;
using UnityEngine;
using Tobii.StreamEngine;
using PimDeWitte.UnityMainThreadDispatcher;
using System.Threading;
using System;
using DG.Tweening;
using System.IO;

public class TobiiManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the panels reach the manager through it.
    /// </summary>
    public static TobiiManager instance;

    /// <summary>
    /// Each value's position is used as an index into PanelList, so the list must hold the panel
    /// objects in this same order.
    /// </summary>
    public enum Panel
    {
        CALIBRATION,
        CALIBRATION_INSTRUCTION,
        PANEL,
        AUTO_REGULATION_ANOMALY_1,
        AUTO_REGULATION_ANOMALY_2,
        HEADSET_POSITION_ADJUSTMENT,
        AUTO_TUNE_IPD,
        EYETRACKING_OVER,
    }

    /// <summary>
    /// panel list
    /// </summary>
    public List<GameObject> PanelList;

    /// <summary>
    /// api
    /// </summary>
    private IntPtr _api;

    /// <summary>
    /// device
    /// </summary>
    private IntPtr _device;

    public IntPtr API
    {
        get { return _api; }
    }

    public IntPtr Device
    {
        get { return _device; }
    }

    /// <summary>
    /// Stays 1 until the server's app type arrives in tcpEvent. 1 selects the calibration flow; any
    /// other value selects headset position adjustment.
    /// </summary>
    private int _appIndex = 1;
    public int AppIndex
    {
        get {  return _appIndex; }
    }

    private string _url;

    /// <summary>
    /// Starts at 0, so the first ChangePanel hides PanelList[0].
    /// </summary>
    private int _panelIndex;

    /// <summary>
    /// Read after each successful device creation; TobiiSetLensConfigurationExtended writes only
    /// when it reports writable.
    /// </summary>
    private tobii_lens_configuration_writable_t _writable;

    private readonly Thread _backgroundThread;

    /// <summary>
    /// volatile so the background loop sees the false written by OnDestroy on another thread.
    /// </summary>
    private volatile bool _processInBackground;

    private readonly object _deviceLock = new object();

    /// <summary>
    /// The thread is only created here; Awake starts it once the API handle exists.
    /// </summary>
    public TobiiManager()
    {
        _processInBackground = true;
        _backgroundThread = new Thread(ProcessLoop) { IsBackground = true };
    }

    private string tobiiErrorMessage(tobii_error_t error)
    {
        return Interop.tobii_error_message(error);
    }

    /// <summary>
    /// process loop
    /// </summary>
    private void ProcessLoop()
    {
        tobii_error_t error = tobii_error_t.TOBII_ERROR_NO_ERROR;
        while (_processInBackground)
        {
            // With no device open, the loop takes the first non-empty local URL and retries every
            // second while none is found.
            if (_device == IntPtr.Zero)
            {
                _url = null;
                List<string> urls;
                error = Interop.tobii_enumerate_local_device_urls(_api, out urls);
                if (error == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    for (int i = 0; i < urls.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(urls[i]))
                        {
                            _url = urls[i];
                            break;
                        }
                    }

                    PiLog.i(instance, "device url:" + _url);
                }
                if (string.IsNullOrEmpty(_url))
                {
                    Thread.Sleep(1000);
                    continue;
                }

                // The license text is read as UTF-16 from streaming assets on every creation
                // attempt.
                string licStr = System.IO.File.ReadAllText(Application.streamingAssetsPath + @"/se_license_key_belmetro_temp.bytes", System.Text.Encoding.Unicode);
                List<tobii_license_validation_result_t> validations = new List<tobii_license_validation_result_t>();

                // On success both subscriptions are made on this thread before callback processing
                // starts; on failure the loop tries again after 200 ms.
                error = Interop.tobii_device_create_ex(_api, _url, Interop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_STORE_OR_TRANSFER_FALSE, new string[] { licStr }, validations, out _device);
                if (error == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    PiLog.i(instance, "device:" + _device.ToString());
                    TobiiWearableSubscribe();
                    TobiiGazeSubscribe();
                    Interop.tobii_lens_configuration_writable(_device, out _writable);
                }
                else
                {
                    PiLog.i(instance, "deviceError:" + tobiiErrorMessage(error));
                    Thread.Sleep(200);
                    continue;
                }
            }
            else
            {
                // error still holds the result that ended the callback loop. After a connection
                // failure, reconnect is tried every 500 ms. The index > 5 check stops after the
                // seventh failed attempt, about 3.5 s.
                if(error == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                {
                    int index = 0;
                    while(error == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                    {
                        PiLog.i(instance, "try tobii_device_reconnect: " + index);
                        Thread.Sleep(500);
                        error = Interop.tobii_device_reconnect(_device);
                        if(error == tobii_error_t.TOBII_ERROR_NO_ERROR || index > 5)
                        {
                            break;
                        }
                        index++;
                    }
                }
                // If reconnecting did not succeed, the device is torn down under _deviceLock so
                // calibration and lens calls cannot use a freed handle. The next pass then
                // searches for a device again.
                if(error != tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    PiLog.i(instance, "tobi api failed with error:" + tobiiErrorMessage(error));
                    lock (_deviceLock)
                    {
                        TobiiWearableUnsubscribe();
                        TobiiGazeUnsubscribe();
                        Interop.tobii_device_destroy(_device);
                        _device = IntPtr.Zero;
                    }
                    continue;
                }
            }
            // Blocks until the device has data, then processes it, which runs the subscribed
            // callbacks on this thread. Only a connection failure or a stop request leaves this
            // loop; other errors keep it waiting.
            IntPtr[] waitDevice = new IntPtr[] { _device };
            while (_processInBackground)
            {
                Interop.tobii_wait_for_callbacks(waitDevice);
                error = Interop.tobii_device_process_callbacks(_device);
                if(error == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                {
                    PiLog.i(instance, "Reconnecting...");
                    break;
                }
            }


        }
    }

    void Awake()
    {
        DOTween.Init();
        DOTween.logBehaviour = LogBehaviour.Verbose;
        instance = this;
        LanguageManager.GetInstance().GetLanguage();
        LanguageManager.GetInstance().Parse();

        tobii_custom_log_t log;
        log.log_context = IntPtr.Zero;
        // Stream Engine's own log messages are sent to PiLog together with their level.
        log.log_func = new Interop.tobii_log_func_t((IntPtr context, tobii_log_level_t level, string text) => {
            PiLog.i(instance, level.ToString() + " " + text);
        });
        var error = Interop.tobii_api_create(out _api, log);
        if (error == tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            PiLog.i(instance, "api:" + _api.ToString());
        }
        else
        {
            PiLog.i(instance, "apiError:" + error.ToString());
        }

        // The thread starts even if API creation failed.
        _backgroundThread.Start();
    }

    // Start is called before the first frame update
    void Start()
    {
        // The reply handler is registered before the request is sent, so an early reply is not
        // missed.
        ProtoManager.Instance.AddDelegateToDic(ProtoSocket.getAppType, tcpEvent);
        ProtoClass proto = new ProtoClass();
        proto.message = ProtoSocket.getAppType;
        proto.ready = true;
        proto.parameter = new Parameter();
        ConnectToServer.GetInstance().SendMessage(proto);
    }

    private void tcpEvent(Parameter parameter)
    {
        PiLog.i(instance, "tcpEvent");
        // The reply is handled on the main thread because ChangePanel activates GameObjects.
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            _appIndex = parameter.appType;
            PiLog.i(instance, "appType:" + _appIndex);
            if (parameter.appType == 1)
            {
                ChangePanel(Panel.CALIBRATION);
            }
            else
            {
                ChangePanel(Panel.HEADSET_POSITION_ADJUSTMENT);
            }
        });
    }

    public void ChangePanel(Panel index)
    {
        ChangePanel((int)index);
    }

    public void ChangePanel(int index)
    {
        // Hides the current panel before showing the new one. Passing the current index hides it
        // and shows it again, so it ends up active.
        PanelList[_panelIndex].SetActive(false);
        PanelList[index].SetActive(true);
        _panelIndex = index;
    }

    public void TobiiWearableSubscribe()
    {
        if(_device == IntPtr.Zero)
        {
            return;
        }
        // Data arrives through PositionGuideCallback while the background thread processes
        // callbacks.
        var error = Interop.tobii_wearable_consumer_data_subscribe(_device, PositionGuideCallback, IntPtr.Zero);
        PiLog.i(instance, "subscribeError:" + error.ToString());
    }

    public void TobiiWearableUnsubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        var error = Interop.tobii_wearable_consumer_data_unsubscribe(_device);
        PiLog.i(instance, "WearableUnsubscribeError:" + tobiiErrorMessage(error));
    }

    public void TobiiGazeSubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        var error = Interop.tobii_wearable_foveated_gaze_subscribe(_device, GazePointCallback, IntPtr.Zero);
        PiLog.i(instance, "gazeError:" + tobiiErrorMessage(error));
    }

    public void TobiiGazeUnsubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        var error = Interop.tobii_wearable_foveated_gaze_unsubscribe(_device);
        PiLog.i(instance, "GazeUnsubscribeError:" + tobiiErrorMessage(error));
    }

    public void TobiiAdvanceSubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        var error = Interop.tobii_wearable_advanced_data_subscribe(_device, AdvanceDataCallback, IntPtr.Zero);
        PiLog.i(instance, "advanceSubscribeError:" + tobiiErrorMessage(error));
    }

    public void TobiiAdvanceUnsubscribe()
    {
        var error = Interop.tobii_wearable_advanced_data_unsubscribe(_device);
        PiLog.i(instance, "advanceUnsubscribeError:" + tobiiErrorMessage(error));
    }

    /// <summary>
    /// Calibration start
    /// </summary>
    public bool TobiiCalibrationStart()
    {
        // The calibration calls run under _deviceLock, so the tracker thread can't free the device
        // during one.
        tobii_error_t error;
        // Returns false both when no device is open and when starting calibration fails.
        lock (_deviceLock)
        {
            if (_device == IntPtr.Zero)
            {
                return false;
            }
            PiLog.i(instance, "TobiiCalibrationStart start");
            error = Interop.tobii_calibration_start(_device, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH);
            PiLog.i(instance, "TobiiCalibrationStart end");
        }

        PiLog.i(instance, "startError:" + tobiiErrorMessage(error));
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Calibration stop
    /// </summary>
    public void TobiiCalibrationStop()
    {
        tobii_error_t error;
        lock (_deviceLock)
        {
            if (_device == IntPtr.Zero)
            {
                return;
            }

            PiLog.i(instance, "TobiiCalibrationStop start");
            error = Interop.tobii_calibration_stop(_device);
            PiLog.i(instance, "TobiiCalibrationStop end");
        }
        PiLog.i(instance, "stopError:" + tobiiErrorMessage(error));        
    }

    /// <summary>
    /// Calibration collect data
    /// </summary>
    public void TobiiCalibrationCollectData(Vector3 pos)
    {
        tobii_error_t error;
        lock (_deviceLock)
        {
            if(_device == IntPtr.Zero)
            {
                return;
            }

            PiLog.i(instance, "TobiiCalibrationCollectData start");
            // The target position is scaled by 1000 and placed at a fixed depth of 2000; for
            // example, x = 0.1 becomes 100.
            error = Interop.tobii_calibration_collect_data_3d(_device, pos.x * 1000, pos.y * 1000, 2000);
            PiLog.i(instance, "TobiiCalibrationCollectData end");
        }
        PiLog.i(instance, "collectDataError:" + tobiiErrorMessage(error));
    }

    /// <summary>
    /// calibration apply
    /// </summary>
    public bool TobiiCalibrationApply()
    {
        tobii_error_t error;
        lock (_deviceLock)
        {
            if (_device == IntPtr.Zero)
            {
                return false;
            }
            PiLog.i(instance, "TobiiCalibrationApply start");
            error = Interop.tobii_calibration_compute_and_apply(_device);
            PiLog.i(instance, "TobiiCalibrationApply end");
        }
        PiLog.i(instance, "applyError:" + tobiiErrorMessage(error));
        // true only when computing and applying the calibration succeeded.
        return error == tobii_error_t.TOBII_ERROR_NO_ERROR;
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void PositionGuideCallback(ref tobii_wearable_consumer_data_t data, IntPtr user_data)
    {
        // Runs on the background thread during callback processing. The struct is passed to
        // listeners through TobiiWearableSubscribeArgs.
        EventManager.GetInstance().EventListener("TobiiWearableSubscribe", instance, new TobiiWearableSubscribeArgs() { data = data });
    }

    private void GazePointCallback(ref tobii_wearable_foveated_gaze_t data, IntPtr user_data)
    {
        EventManager.GetInstance().EventListener("TobiiGazePoint", instance, new TobiiGazePointArgs() { data = data });
    }

    private void AdvanceDataCallback(ref tobii_wearable_advanced_data_t data, IntPtr user_data)
    {
        EventManager.GetInstance().EventListener("TobiiAdvanceData", instance, new TobiiAdvanceDataArgs() { data = data });
    }

    /// <summary>
    /// set lens configuration extended
    /// </summary>
    public void TobiiSetLensConfigurationExtended(float ipd)
    {
        // The value is lowered by 3 and split evenly between the lenses: 63 becomes 60, giving x =
        // 30 on the left and -30 on the right.
        ipd -= 3;
        tobii_lens_configuration_t lensConfigurationExtended = new tobii_lens_configuration_t();
        lensConfigurationExtended.left_xyz = new TobiiVector3() { x = ipd / 2, y = 0, z = 0};
        lensConfigurationExtended.right_xyz = new TobiiVector3() { x = -ipd / 2, y = 0, z = 0 };
        // Nothing is written when the device did not report the lens configuration as writable, or
        // when no device is open.
        if (_writable == tobii_lens_configuration_writable_t.TOBII_LENS_CONFIGURATION_WRITABLE)
        {
            var error = tobii_error_t.TOBII_ERROR_NO_ERROR;
            lock (_deviceLock)
            {
                if (_device != IntPtr.Zero)
                {
                    error = Interop.tobii_set_lens_configuration(_device, ref lensConfigurationExtended);
                }
            }
            if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                PiLog.i(instance, "set lens configuration: " + tobiiErrorMessage(error));
            }
        }
    }

    private void OnDestroy()
    {
        PiLog.i(instance, "TobiiManager onDestroy start");
        // The loop is stopped and the thread joined before the device is destroyed, so the handle
        // is not freed while the loop still uses it.
        _processInBackground = false;
        _backgroundThread.Join();
        if (_device != IntPtr.Zero) 
        {
            TobiiWearableUnsubscribe();
            TobiiGazeUnsubscribe();
            Interop.tobii_device_destroy(_device);
            _device = IntPtr.Zero;
        }
        // The API is destroyed last, after the device that was created from it.
        Interop.tobii_api_destroy(_api);
        instance = null;
        PiLog.i(instance, "TobiiManager onDestroy end");
    }

}
