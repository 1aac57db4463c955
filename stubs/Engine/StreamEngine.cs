// Stand-in for the Tobii Stream Engine (Tobii.StreamEngine), a device: no tracker is attached, so
// enumeration lists none, and device creation refuses every licence key. Device calls return no error
// for a non-zero handle.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Tobii.StreamEngine
{
    public enum tobii_error_t
    {
        TOBII_ERROR_NO_ERROR,
        TOBII_ERROR_INVALID_PARAMETER,
        TOBII_ERROR_INSUFFICIENT_LICENSE,
        TOBII_ERROR_CONNECTION_FAILED,
    }

    public enum tobii_log_level_t
    {
        TOBII_LOG_LEVEL_ERROR,
        TOBII_LOG_LEVEL_INFO,
    }

    public enum tobii_validity_t
    {
        TOBII_VALIDITY_INVALID,
        TOBII_VALIDITY_VALID,
    }

    public enum tobii_enabled_eye_t
    {
        TOBII_ENABLED_EYE_LEFT,
        TOBII_ENABLED_EYE_RIGHT,
        TOBII_ENABLED_EYE_BOTH,
    }

    public enum tobii_lens_configuration_writable_t
    {
        TOBII_LENS_CONFIGURATION_NOT_WRITABLE,
        TOBII_LENS_CONFIGURATION_WRITABLE,
    }

    public enum tobii_license_validation_result_t
    {
        TOBII_LICENSE_VALIDATION_RESULT_OK,
        TOBII_LICENSE_VALIDATION_RESULT_INVALID,
    }

    public struct TobiiVector2
    {
        public float x, y;
    }

    public struct TobiiVector3
    {
        public float x, y, z;
    }

    public struct tobii_lens_configuration_t
    {
        public TobiiVector3 left_xyz, right_xyz;
    }

    public struct tobii_custom_log_t
    {
        public IntPtr log_context;

        public Interop.tobii_log_func_t log_func;
    }

    public struct tobii_wearable_consumer_eye_t
    {
        public tobii_validity_t position_guide_validity;

        public TobiiVector2 position_guide_xy;
    }

    public struct tobii_wearable_consumer_data_t
    {
        public tobii_wearable_consumer_eye_t left, right;

        public tobii_validity_t gaze_direction_combined_validity;

        public TobiiVector3 gaze_direction_combined_normalized_xyz, gaze_origin_combined_mm_xyz;
    }

    public struct tobii_wearable_foveated_gaze_t
    {
    }

    public struct tobii_wearable_advanced_data_t
    {
    }

    public static class Interop
    {
        public enum tobii_field_of_use_t
        {
            TOBII_FIELD_OF_USE_STORE_OR_TRANSFER_FALSE,
            TOBII_FIELD_OF_USE_STORE_OR_TRANSFER_TRUE,
        }

        public delegate void tobii_log_func_t(IntPtr log_context, tobii_log_level_t level, string text);

        public delegate void tobii_wearable_consumer_data_callback_t(ref tobii_wearable_consumer_data_t data, IntPtr user_data);

        public delegate void tobii_wearable_foveated_gaze_callback_t(ref tobii_wearable_foveated_gaze_t data, IntPtr user_data);

        public delegate void tobii_wearable_advanced_data_callback_t(ref tobii_wearable_advanced_data_t data, IntPtr user_data);

        /// <summary>
        /// Any non-zero handle passes, with no check that it names a live api or device.
        /// </summary>
        static tobii_error_t Check(IntPtr handle) => handle == IntPtr.Zero ? tobii_error_t.TOBII_ERROR_INVALID_PARAMETER : tobii_error_t.TOBII_ERROR_NO_ERROR;

        public static string tobii_error_message(tobii_error_t error) => error.ToString();

        public static tobii_error_t tobii_api_create(out IntPtr api, tobii_custom_log_t custom_log)
        {
            api = new IntPtr(1);
            custom_log.log_func?.Invoke(custom_log.log_context, tobii_log_level_t.TOBII_LOG_LEVEL_INFO, "api created; no tracker attached");
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_api_destroy(IntPtr api) => Check(api);

        public static tobii_error_t tobii_enumerate_local_device_urls(IntPtr api, out List<string> urls)
        {
            // The list is always empty here, where the real library reports the trackers it finds.
            urls = new List<string>();
            return Check(api);
        }

        public static tobii_error_t tobii_device_create_ex(IntPtr api, string url, tobii_field_of_use_t field_of_use, string[] license_keys, List<tobii_license_validation_result_t> license_results, out IntPtr device)
        {
            device = IntPtr.Zero;
            foreach (string key in license_keys)
            {
                license_results.Add(tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_INVALID);
            }
            // Every licence key is marked invalid and creation always fails with no device,
            // whereas the real library validates the keys and can open a tracker.
            return tobii_error_t.TOBII_ERROR_INSUFFICIENT_LICENSE;
        }

        public static tobii_error_t tobii_device_destroy(IntPtr device) => Check(device);

        public static tobii_error_t tobii_device_reconnect(IntPtr device) => Check(device);

        /// <summary>
        /// No data ever comes: waits a while and returns.
        /// </summary>
        public static tobii_error_t tobii_wait_for_callbacks(IntPtr[] devices)
        {
            // Sleeps 100 ms and returns with no data; the real call blocks until a device has
            // callbacks pending or it times out.
            Thread.Sleep(100);
            return tobii_error_t.TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_device_process_callbacks(IntPtr device) => Check(device);

        public static tobii_error_t tobii_lens_configuration_writable(IntPtr device, out tobii_lens_configuration_writable_t writable)
        {
            // Always reports writable, unlike the real query, which reports the device's setting.
            writable = tobii_lens_configuration_writable_t.TOBII_LENS_CONFIGURATION_WRITABLE;
            return Check(device);
        }

        public static tobii_error_t tobii_set_lens_configuration(IntPtr device, ref tobii_lens_configuration_t lens_config) => Check(device);

        /// <summary>
        /// Subscriptions only check the handle and never call back.
        /// </summary>
        public static tobii_error_t tobii_wearable_consumer_data_subscribe(IntPtr device, tobii_wearable_consumer_data_callback_t callback, IntPtr user_data) => Check(device);

        public static tobii_error_t tobii_wearable_consumer_data_unsubscribe(IntPtr device) => Check(device);

        public static tobii_error_t tobii_wearable_foveated_gaze_subscribe(IntPtr device, tobii_wearable_foveated_gaze_callback_t callback, IntPtr user_data) => Check(device);

        public static tobii_error_t tobii_wearable_foveated_gaze_unsubscribe(IntPtr device) => Check(device);

        public static tobii_error_t tobii_wearable_advanced_data_subscribe(IntPtr device, tobii_wearable_advanced_data_callback_t callback, IntPtr user_data) => Check(device);

        public static tobii_error_t tobii_wearable_advanced_data_unsubscribe(IntPtr device) => Check(device);

        public static tobii_error_t tobii_calibration_start(IntPtr device, tobii_enabled_eye_t enabled_eye) => Check(device);

        public static tobii_error_t tobii_calibration_stop(IntPtr device) => Check(device);

        public static tobii_error_t tobii_calibration_collect_data_3d(IntPtr device, float x, float y, float z) => Check(device);

        public static tobii_error_t tobii_calibration_compute_and_apply(IntPtr device) => Check(device);
    }
}
