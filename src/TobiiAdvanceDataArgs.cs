using System;
using Tobii.StreamEngine;

/// <summary>
/// Advanced data of one tracker sample, raised as "TobiiAdvanceData".
/// </summary>
public class TobiiAdvanceDataArgs : EventArgs
{
    public tobii_wearable_advanced_data_t data;
}
