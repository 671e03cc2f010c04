namespace Torrimex.Obdatra.Applications.Weather
{
    /// <summary>
    /// ClickableText item to determine Loop-display duration.
    /// </summary>
    public enum DisplayLoopEnum : byte
    {
        Current,
        One_Hour,
        Two_Hours,
        Four_Hours,
        Eight_Hours,
        Twelwe_Hours,
        Cancel
    }    
}
