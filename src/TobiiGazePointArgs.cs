using System;
using Tobii.StreamEngine;

/// <summary>
/// Foveated gaze of one tracker sample, raised as "TobiiGazePoint".
/// </summary>
public class TobiiGazePointArgs : EventArgs
{
    public tobii_wearable_foveated_gaze_t data;
}
