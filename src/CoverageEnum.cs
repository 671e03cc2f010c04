namespace Torrimex.Obdatra.Applications.Weather
{
    /// <summary>
    /// this represents the Coverage drop down options on the observations menu.
    /// </summary>
    public enum CoverageEnum : byte
    {
        Both,
        See,
       
    }
}
