// Stand-in of tabtoy's TableReader (the reader half of tabtoy's binary table export; the generated rows and
// ITableSerializable are in 002_DaldeZo/src/TabToySpace). The format it reads, all numbers little-endian:
//   file   = header, then fields until the end of the stream
//   header = string "TABTOY", int32 version (3)
//   field  = uint32 tag, then the value; tag = (type << 16) | field index
//   types  = 2 int32 (4 bytes), 3 int64 (8), 7 float (4), 8 string (int32 byte count + UTF-8), 9 bool (1 byte),
//            11 struct (int32 byte count + its own fields), 100 + t a list of t (int32 count + the values)
//   At the top level, tag 0x6F0000 (a list of structs) is a sheet: string sheet name, then the rows as a list of
//   structs. A row's fields end where its byte count ends, so a reader can skip columns it does not know.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace tabtoy
{
    public class TableReader
    {
        const string Magic = "TABTOY";
        const int Version = 3;

        const int TypeInt32 = 2;
        const int TypeInt64 = 3;
        const int TypeFloat = 7;
        const int TypeString = 8;
        const int TypeBool = 9;
        const int TypeStruct = 11;
        const int ListBase = 100;

        readonly BinaryReader reader;
        readonly Stream stream;
        // Fields of this reader end here: the stream's end, or a row's end for a row's reader.
        readonly long end;

        public TableReader(Stream stream) : this(stream, stream.Length)
        {
        }

        TableReader(Stream stream, long end)
        {
            this.stream = stream;
            this.end = end;
            reader = new BinaryReader(stream, Encoding.UTF8, true);
        }

        public void ReadHeader()
        {
            string magic = string.Empty;
            ReadString(ref magic);
            if (magic != Magic)
            {
                throw new InvalidDataException("not a tabtoy table: header '" + magic + "'");
            }
            int version = ReadInt();
            if (version != Version)
            {
                throw new InvalidDataException("tabtoy table version " + version + ", expected " + Version);
            }
        }

        /// <summary>Reads the next field's tag; false when this reader's fields are used up.</summary>
        public bool ReadTag(ref uint tag)
        {
            if (stream.Position >= end)
            {
                return false;
            }
            Need(4);
            tag = reader.ReadUInt32();
            return true;
        }

        public void ReadInt32(ref int value)
        {
            value = ReadInt();
        }

        public void ReadBool(ref bool value)
        {
            Need(1);
            value = reader.ReadByte() != 0;
        }

        public void ReadString(ref string value)
        {
            int length = ReadCount();
            Need(length);
            value = Encoding.UTF8.GetString(reader.ReadBytes(length));
        }

        public void ReadString(ref List<string> value)
        {
            int count = ReadCount();
            for (int i = 0; i < count; i++)
            {
                string item = string.Empty;
                ReadString(ref item);
                value.Add(item);
            }
        }

        /// <summary>Appends the rows of a struct list; each row reads only its own bytes.</summary>
        public void ReadStruct<T>(ref List<T> value) where T : ITableSerializable, new()
        {
            int count = ReadCount();
            for (int i = 0; i < count; i++)
            {
                int size = ReadCount();
                Need(size);
                long rowEnd = stream.Position + size;
                var row = new T();
                row.Deserialize(new TableReader(stream, rowEnd));
                stream.Position = rowEnd;
                value.Add(row);
            }
        }

        /// <summary>Skips the value of a field whose tag the caller does not know.</summary>
        public void SkipFiled(uint tag)
        {
            int type = (int)(tag >> 16);
            if (type >= ListBase)
            {
                int count = ReadCount();
                for (int i = 0; i < count; i++)
                {
                    SkipValue(type - ListBase);
                }
            }
            else
            {
                SkipValue(type);
            }
        }

        void SkipValue(int type)
        {
            int size;
            switch (type)
            {
                case TypeInt32:
                case TypeFloat:
                    size = 4;
                    break;
                case TypeInt64:
                    size = 8;
                    break;
                case TypeBool:
                    size = 1;
                    break;
                case TypeString:
                case TypeStruct:
                    size = ReadCount();
                    break;
                default:
                    throw new InvalidDataException("tabtoy table: unknown field type " + type);
            }
            Need(size);
            stream.Position += size;
        }

        int ReadInt()
        {
            Need(4);
            return reader.ReadInt32();
        }

        int ReadCount()
        {
            int count = ReadInt();
            if (count < 0)
            {
                throw new InvalidDataException("tabtoy table: negative length " + count);
            }
            return count;
        }

        void Need(long bytes)
        {
            if (stream.Position + bytes > end)
            {
                throw new InvalidDataException("tabtoy table: data ends inside a field");
            }
        }
    }
}
