/*
 * Time signature data: Beats starts at 0, Mode empty, Symbol its default.
 */
namespace MusicXml.Domain
{
    public class Time 
    {
        internal Time()
        {
            Beats = 0;
            Mode = string.Empty;
        }
        public int Beats { get; internal set; }
        public string Mode { get; internal set; }
        public TimeSymbol Symbol { get; internal set; }
    }
}
