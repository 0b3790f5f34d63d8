/*
 * Top-level score: title and part list start empty, and Identification stays null until assigned.
 */
using System.Collections.Generic;

namespace MusicXml.Domain
{
    public class Score 
    {
        internal Score()
        {
            Parts = new List<Part>();
            MovementTitle = string.Empty;
        }

        public string MovementTitle { get; internal set; }
        
        public Identification Identification { get; internal set; }
        public List<Part> Parts { get; internal set; }
    }
}
