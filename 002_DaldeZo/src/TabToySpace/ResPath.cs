/*
 * ResPathData is one table row pairing a ResPathId with a path string. Its Deserialize reads field
 * tags until ReadTag returns false, fills the matching field and hands any other tag to SkipFiled.
 * ITableSerializable is the Deserialize contract that the row types implement.
 */
namespace TabToySpace
{
    using System.IO;
    using tabtoy;
    

    public class ResPathData : tabtoy.ITableSerializable
    {
        public int ResPathId;
        /// <summary>
        /// Starts empty, so a row with no Path field keeps an empty string instead of null.
        /// </summary>
        public string Path = string.Empty;

        public void Deserialize( tabtoy.TableReader reader )
        {
            uint tag = 0;
            while(reader.ReadTag(ref tag))
            {
                switch (tag)
                {
                    // ResPathId
                    case 131072:
                        reader.ReadInt32(ref ResPathId);
                        break;
                    // Path
                    case 524289:
                        reader.ReadString(ref Path);
                        break;
                default:
                    reader.SkipFiled(tag);
                    break;
                }
            }
        }
    }



}

namespace tabtoy
{
    /// <summary>
    /// 可序列化的类型
    /// </summary>
    public interface ITableSerializable
    {
        void Deserialize(TableReader reader);
    }
}
