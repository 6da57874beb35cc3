namespace Draleria.TVSPro.DTO
{
    /// <summary>
    /// Represents the settings for the program decoded into an object
    /// </summary>
    public class SettingsCollection
    {
        /// <summary>
        /// Minimum number of serials that should be displayed in the print helper
        /// </summary>
        public int MinSerials { get; set; }
    }
}
