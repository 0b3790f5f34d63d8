namespace MusicXml.Domain
{
    /// <summary>
    /// Marks that the score has an identification element; no field of it is read.
    /// </summary>
    public class Identification
    {
        internal Identification()
        {
        }
    }
}
