/*
 * Holds one score part: its id, name and measures, all empty rather than null at creation.
 */
using System.Collections.Generic;

namespace MusicXml.Domain
{
    public class Part
    {
        internal Part()
        {
            Id = string.Empty;
            Name = string.Empty;
            Measures = new List<Measure>();
        }

        public string Id { get; internal set; }
        public string Name { get; internal set; }
        public List<Measure> Measures { get; internal set; }
    }
}
