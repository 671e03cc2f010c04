namespace Torrimex.Obdatra.Applications.Weather
{
    /// <summary>
    /// ClickableText item to determine Loop-speedo
    /// </summary>
    public enum LoopSpeedEnum : byte
    {
        Slow,
        Medium,
        Fast
    }   
}
