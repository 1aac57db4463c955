using System;
using Tobii.StreamEngine;

/// <summary>
/// Wearable consumer data of one tracker sample, raised as "TobiiWearableSubscribe".
/// </summary>
public class TobiiWearableSubscribeArgs : EventArgs
{
    public tobii_wearable_consumer_data_t data;
}
