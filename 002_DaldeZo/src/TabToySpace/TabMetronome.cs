/*
 * Reads metronome settings, metronome sound and image entries, and resource paths from a tabtoy
 * table into typed lists and dictionaries keyed by ID. Table.Deserialize reads the header and
 * then, for each sheet tag, reads the sheet name and passes that sheet's list to ReadStruct with
 * the matching row type. Each row class's Deserialize loops over field tags, fills the field each
 * tag names and hands unknown tags to SkipFiled. Once every sheet is read, each list is indexed
 * into its dictionary. ResetData empties all six collections, and Deserialize clears none of them
 * itself.
 */
namespace TabToySpace
{
    using System.Collections.Generic;
    using tabtoy;
    

    /// <summary>
    /// One row of the MetronomeData sheet: an ID with a Tempo and a Beat value.
    /// </summary>
    public class MetronomeData : tabtoy.ITableSerializable
    {
        public int ID;
        public int Tempo;
        public int Beat;

        public void Deserialize( tabtoy.TableReader reader )
        {
            // Each ReadTag call fetches the next field tag, and the loop ends when it returns
            // false; fields whose tag never appears keep their default of zero.
            uint tag = 0;
            while(reader.ReadTag(ref tag))
            {
                switch (tag)
                {
                    // ID
                    case 131072:
                        reader.ReadInt32(ref ID);
                        break;
                    // Tempo
                    case 131073:
                        reader.ReadInt32(ref Tempo);
                        break;
                    // Beat
                    case 131074:
                        reader.ReadInt32(ref Beat);
                        break;
                // Any tag not listed above goes to SkipFiled, and reading carries on with the next
                // tag.
                default:
                    reader.SkipFiled(tag);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// One row of the MetronomeAudioData sheet: a description, a list of audio names, an image
    /// name, two res-path IDs and a human-voice flag.
    /// </summary>
    public class MetronomeAudioData : tabtoy.ITableSerializable
    {
        public int ID;
        /// <summary>
        /// Initializers give empty strings and an empty list rather than null, since Deserialize
        /// assigns only the fields whose tags it meets.
        /// </summary>
        public string Desc = string.Empty;
        public List<string> AudioName = new List<string>();
        public string ImageName = string.Empty;
        public int AudioResPathId;
        public int ImageResPathId;
        public bool IsHumanVoice;

        public void Deserialize( tabtoy.TableReader reader )
        {
            uint tag = 0;
            while(reader.ReadTag(ref tag))
            {
                switch (tag)
                {
                    // ID
                    case 131072:
                        reader.ReadInt32(ref ID);
                        break;
                    // Desc
                    case 524289:
                        reader.ReadString(ref Desc);
                        break;
                    // AudioName
                    case 7077890:
                        // Unlike the other string fields, AudioName is passed as a list to
                        // ReadString, so one tag yields several names.
                        reader.ReadString(ref AudioName);
                        break;
                    // ImageName
                    case 524291:
                        reader.ReadString(ref ImageName);
                        break;
                    // AudioResPathId
                    case 131076:
                        reader.ReadInt32(ref AudioResPathId);
                        break;
                    // ImageResPathId
                    case 131077:
                        reader.ReadInt32(ref ImageResPathId);
                        break;
                    // IsHumanVoice
                    case 589830:
                        reader.ReadBool(ref IsHumanVoice);
                        break;
                default:
                    reader.SkipFiled(tag);
                    break;
                }
            }
        }
    }



    /// <summary>
    /// Holds each sheet twice: as a list in read order, and as a dictionary keyed by the row's ID
    /// that Deserialize fills only at its end.
    /// </summary>
    public class Table
    {
        public List<TabToySpace.MetronomeData> MetronomeData = new List<TabToySpace.MetronomeData>();
        public Dictionary< int, TabToySpace.MetronomeData > MetronomeDataByID = new Dictionary< int, TabToySpace.MetronomeData >();

        public List<TabToySpace.MetronomeAudioData> MetronomeAudioData = new List<TabToySpace.MetronomeAudioData>();
        public Dictionary< int, TabToySpace.MetronomeAudioData > MetronomeAudioDataByID = new Dictionary< int, TabToySpace.MetronomeAudioData >();

        public List<TabToySpace.ResPathData> ResPathData = new List<TabToySpace.ResPathData>();
        public Dictionary< int, TabToySpace.ResPathData > ResPathDataByResPathId = new Dictionary< int, TabToySpace.ResPathData >();


        /// <summary>
        /// Deserialize clears nothing itself, so call this first when reading into a Table that
        /// already holds data.
        /// </summary>
        public void ResetData()
        {

            this.MetronomeData.Clear();

            this.MetronomeAudioData.Clear();

            this.ResPathData.Clear();


            MetronomeDataByID.Clear();
            MetronomeAudioDataByID.Clear();
            ResPathDataByResPathId.Clear();

        }

        public void Deserialize( tabtoy.TableReader reader )
        {
            // The header is consumed before the tag loop starts.
            reader.ReadHeader();


            uint tag = 0;
            while(reader.ReadTag(ref tag))
            {
                // Only a sheet tag is handled; it is followed by the sheet's name, which picks the
                // row type and the target list.
                if (tag == 7274496)
                {
                    string sheetName = string.Empty;
                    reader.ReadString(ref sheetName);

                    switch (sheetName)
                {
                    case "MetronomeData":
                        reader.ReadStruct<TabToySpace.MetronomeData>(ref this.MetronomeData); 
                        break;
                    case "MetronomeAudioData":
                        reader.ReadStruct<TabToySpace.MetronomeAudioData>(ref this.MetronomeAudioData); 
                        break;
                    case "ResPathData":
                        reader.ReadStruct<TabToySpace.ResPathData>(ref this.ResPathData); 
                        break;
                    // An unknown sheet name sends the sheet tag to SkipFiled.
                    default:
                        reader.SkipFiled(tag);
                        break;
                    }
                }
            }



            // Indexing runs after every sheet is read and uses the indexer rather than Add, so a
            // repeated ID keeps the later row instead of throwing. With two rows of ID 5, the list
            // holds both and the dictionary holds the second.
            foreach (var data in this.MetronomeData)
            {
                MetronomeDataByID[data.ID] = data;
            }
            foreach (var data in this.MetronomeAudioData)
            {
                MetronomeAudioDataByID[data.ID] = data;
            }
            foreach (var data in this.ResPathData)
            {
                ResPathDataByResPathId[data.ResPathId] = data;
            }
        }


    }



}
