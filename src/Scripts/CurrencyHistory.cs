/*
 * JsonUtility target: a "Data" array of entries, each holding a time and a close value.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class CurrencyHistory
{
    [Serializable]
    public class DayData
    {
        public float time;
        public float close;
    }

    public List<DayData> Data = new List<DayData>();
}
