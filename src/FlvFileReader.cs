/*
 * Parses an FLV stream tag by tag. ReadFlv dispatches on each tag's type byte: script tags are
 * decoded recursively into Values, video tags record keyframe positions and the frame size, and
 * audio tags are skipped. Keys in Values come from objStack, a path of names that ReadValue pushes
 * and pops while descending, so nested fields get dotted keys. All reads go through big-endian
 * helpers on one BinaryReader over the shared stream. Callers construct the reader, call ReadFlv,
 * query VideoSize, Values or KeyFrames, then call CloseFile; DoubleConverter turns 64-bit IEEE
 * patterns into doubles and back.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace ScreencastRecorder
{
    class FlvFileReader
    {
        /// <summary>
        /// Both fields refer to the same stream: reads use br, while position checks and skips use
        /// fs directly.
        /// </summary>
        BinaryReader br;
        Stream fs;
        /// <summary>
        /// Path of names from the root "flv" down to the value being read; CurrentDepth joins it
        /// into the key for Values.
        /// </summary>
        LinkedList<string> objStack;
        int width, height;
        /// <summary>
        /// Never set true here, so every video tag overwrites width and height with that tag's
        /// values.
        /// </summary>
        bool readSize;
        List<FrameInfo> iFrames = new List<FrameInfo>(); //frame snapshot fro iframe index


        /// <summary>
        /// Keys are dotted paths; NameValueCollection.Add keeps repeats, so a path seen twice holds
        /// both values, which Get returns comma-joined.
        /// </summary>
        NameValueCollection values = new NameValueCollection();

        public FlvFileReader(String fileName)
        {
            Init(System.IO.File.OpenRead(fileName));
        }


        public long Length
        {
            get { return fs.Length; }
        }

        /// <summary>
        /// Closes the reader and the stream and drops both references, so Length and every later
        /// read fail with a NullReferenceException.
        /// </summary>
        public void CloseFile()
        {
            br.Close();
            fs.Close();
            fs = null;
            br = null;
        }

        /// <summary>
        /// Seeding the stack with "flv" makes every key in Values start with "flv.".
        /// </summary>
        private  void Init(Stream s)
        {
            br = new BinaryReader(s);
            fs = s;
            objStack = new LinkedList<string>();
            objStack.AddFirst("flv");
            readSize = false;
        }

        public FlvFileReader(Stream s)
        {
            Init(s);
        }
    
        private void AddLayer(string layerName)
        {
            objStack.AddLast(new LinkedListNode<string>(layerName));
        }

        private void RemoveLayer()
        {
            objStack.RemoveLast();
        }

        /// <summary>
        /// Puts a dot after every element; with the stack flv, A, B the result is "flv.A.B.".
        /// </summary>
        private string CurrentDepth
        {
            get
            {
                StringBuilder sb = new StringBuilder(100);
                foreach (string s in objStack)
                {
                    sb.Append(s + '.');
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// The name argument is ignored: ReadValue has already pushed it, so the current path ends
        /// with it.
        /// </summary>
        private string BldName(string name)
        {
            return CurrentDepth;
        }

        public Size VideoSize
        {
            get { return new Size(width, height); }
        }

        public NameValueCollection Values
        {
            get
            {
                return values;
            }
        }

        public List<FrameInfo> KeyFrames
        {
            get
            {
                return iFrames;
            }
        }


        private void WriteBool(string name, bool val)
        {
            values.Add(BldName(name), val.ToString());
        }

        private void WriteString(string name, string val)
        {
            values.Add(BldName(name), val);
        }

        private void WriteDouble(string name, double val)
        {
            values.Add(BldName(name), val.ToString());
        }

        private void WriteUInt(string name, UInt32 val)
        {
            values.Add(BldName(name), val.ToString());
        }

        /// <summary>
        /// With expectHdr, the 13-byte file header (3 signature, 1 version, 1 flags, 4 offset, 4
        /// first previous-tag size) is consumed first, so the loop starts on a tag type byte; pass
        /// false when the stream is already positioned there. The loop ends at end of stream, or
        /// returns on the first type byte other than 0x12, 0x09 or 0x08, leaving the stream just
        /// past that byte. A tag cut short at the end makes BinaryReader throw
        /// EndOfStreamException.
        /// </summary>
        public void ReadFlv(bool expectHdr)
        {
            if (expectHdr)
            {
                char[] sig = br.ReadChars(3);
                byte vers = br.ReadByte();
                byte flags = br.ReadByte();
                UInt32 dataOffset = GetBE32() + 5;
                UInt32 prevTagSize = GetBE32();
            }
            byte id = 0;
            int count = 0;
            while (fs.Position < fs.Length)
            {
                id = br.ReadByte();
                switch (id)
                {
                    case 0x12:
                        ReadHeader();
                        break;
                    case 0x09:
                        ReadVideoTag();
                        count++;
                        break;
                    case 0x08:
                        ReadAudioTag();
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// pos must point just past a video tag's 0x09 type byte, which is where ReadVideoTag takes
        /// startPos for keyframes. The re-read overwrites width and height and, for a keyframe,
        /// appends another entry to KeyFrames.
        /// </summary>
        public void ReadVideoPacketAt(long pos)
        {
            br.BaseStream.Seek(pos, SeekOrigin.Begin);
            ReadVideoTag();
        }

        /// <summary>
        /// Tag header: 24-bit data size, 24-bit timestamp, then a 32-bit read covering the extended
        /// timestamp byte and the 3-byte stream id. The size includes the info byte, so size - 1
        /// bytes are skipped, followed by the 4-byte previous tag size.
        /// </summary>
        private void ReadAudioTag()
        {
            UInt32 size = GetBE24();
            GetBE24(); //timestamp
            GetBE32();
            GetByte(); //info
            ReadAudioData(size - 1);
            UInt32 prevTagSize = GetBE32();
        }

        /// <summary>
        /// The high nibble of the info byte is the frame type: 0x13 gives 1, a keyframe, so its tag
        /// position and 24-bit timestamp go into KeyFrames. Each of the next two 16-bit fields
        /// keeps only its low 12 bits, so bytes 0x33 0x20 give width 0x320 = 800. The info byte
        /// plus four more have then been read, so size - 5 bytes remain to skip.
        /// </summary>
        private void ReadVideoTag()
        {
            //get start of tag here for future reference
            long startPos = fs.Position;
            UInt32 size = GetBE24();
            UInt32 timestamp = GetBE24();
            GetBE32(); //timestamp ext
            int info = GetByte();
            //if frametype == 1 (keyframe from docs)
            if((info >> 4) == 1) //frametype == 1
            {
                //push it
                iFrames.Add(new FrameInfo(startPos, timestamp));
            }
            if (readSize)
            {
                SkipVideoData(size - 1);
            }
            else
            {
                width = GetBE16();

                width &= 0x0fff;
                height = GetBE16();

                height &= 0x0fff;
                SkipVideoData(size - 5);
                
            }
            UInt32 prevTagSize = GetBE32();
        }

        /// <summary>
        /// Skips the payload with a relative seek, without reading or checking the bytes.
        /// </summary>
        private void ReadAudioData(uint size)
        {
            fs.Seek((int)size, SeekOrigin.Current);
        }


        private void ReadVideoData(uint size)
        {
            UInt32 info = GetBE32(); //first 4 bytes of actual video data
            uint frameType = (info & 0xf0000000) >> 28;
            uint tempWidth = (info & 0x0fff0000) >> 16;
            uint tempHeight = (info & 0x0000f000) >> 12;
            uint remainder = info & 0x00000fff;
            uint macroblockWidth = (frameType + 1) * 16;
            uint macroblockHeight = (tempHeight + 1) * 16;
            uint mbw = tempWidth / macroblockWidth;

            if (tempWidth % macroblockWidth != 0)
                mbw++;
            uint mbh = remainder / macroblockHeight;
            if (remainder % macroblockHeight != 0)
                mbh++;

            int loopCount = (int)(mbh * mbw);
            for (int i = 0; i < loopCount; i++)
            {
                int j = GetBE16();
                byte[] dummyArr = br.ReadBytes(j);
            }
        }

        private void SkipVideoData(uint size)
        {
            fs.Seek(size, SeekOrigin.Current);
        }

        private void ReadHeader()
        {
            // After the value, the empty name, the 0x09 end marker and the 32-bit read consume the
            // rest of the tag and the previous-tag-size field, assuming the tag holds a single
            // name/value pair.
            long startPos = fs.Position;
            // No name has been pushed yet, so size, timestamp and the next four bytes are all
            // stored under the key "flv.".
            UInt32 size = GetBE24();
            WriteUInt("size", size);
            WriteUInt("timestamp", GetBE24());
            WriteUInt("reserved", GetBE32());
            // This byte is the type marker of the tag's name string, which ReadString reads next.
            GetByte();
            string name = ReadString();
            ReadValue(name);

            ReadString();
            GetByte();
            UInt32 v = GetBE32();
        }


        /// <summary>
        /// Pushes name, reads one type marker and its payload, stores scalars under the full path,
        /// then pops, so the stack is balanced on a normal return. Returns true only for
        /// END_OF_OBJECT; the OBJECT loop relies on that to stop after the empty name and 0x09 that
        /// close an object. EnsureSufficientExecutionStack throws
        /// InsufficientExecutionStackException on very deep nesting instead of overflowing the
        /// stack. DATE payloads are read and discarded, and types without a case consume only their
        /// marker.
        /// </summary>
        private bool ReadValue(string name)
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            AddLayer(name);
            byte type = GetByte();
            bool done = false;
            switch ((FlvBlockTypes)type)
            {
                case FlvBlockTypes.NUMBER:
                    WriteDouble(name, ReadDouble());
                    break;
                case FlvBlockTypes.BOOL:
                    WriteBool(name, ReadBool());
                    break;
                case FlvBlockTypes.STRING:
                    WriteString(name, ReadString());
                    break;
                case FlvBlockTypes.MIXEDARRAY:
                    DumpMixedArray(LoadMixedArray());
                    break;
                case FlvBlockTypes.DATE:
                    double val = br.ReadDouble(); //milliseconds since unix epoch
                    short off = br.ReadInt16(); //local time offset
                    break;
                case FlvBlockTypes.OBJECT:
                    bool end = false;
                    while (!end)
                    {
                        string fieldName = ReadString();
                        end = ReadValue(fieldName);
                    }
                    break;
                case FlvBlockTypes.END_OF_OBJECT:
                    done = true;
                    break;
                case FlvBlockTypes.ARRAY:
                    // Elements are keyed by index, so element 0 of field A under name N lands at
                    // "flv.N.A.[0]."; a length of 0 reads nothing.
                    UInt32 length = GetBE32();
                    for (int i = 0; i < length; i++)
                    {
                        ReadValue("[" + i + "]");
                    }
                    break;
            }
            RemoveLayer();
            return done;
        }

        private bool ReadBool()
        {
            return GetByte() != 0;
        }

        /// <summary>
        /// Reads a 32-bit count, then that many name/value pairs, each stored in Values by
        /// ReadValue; the returned list stays empty.
        /// </summary>
        private IList<MixedArrayEntry> LoadMixedArray()
        {
            UInt32 maxIn = GetBE32();
            IList<MixedArrayEntry> ret = new List<MixedArrayEntry>();

            for (Int64 i = 0; i < maxIn; i++)
            {
                string name = ReadString();
                ReadValue(name);
            }
            return ret;
        }

        private double ReadDouble()
        {     
            return DoubleConverter.av_int2dbl(GetBE64());
        }

        /// <summary>
        /// Reads a 16-bit length, then one char per byte with no decoding, so multi-byte UTF-8 text
        /// comes out as several chars; a length of 0 gives an empty string.
        /// </summary>
        private string ReadString()
        {
            int l = GetBE16();
            StringBuilder sb = new StringBuilder(l);
            for (int i = 0; i < l; i++)
            {
                sb.Append((char)GetByte(), 1);
            }
            return sb.ToString();
        }

        /// <summary>
        /// BinaryReader reads little-endian, so bytes are combined by hand; C# evaluates operands
        /// left to right, so the first byte read lands in the top bits.
        /// </summary>
        private UInt64 GetBE64()
        {
            return ((UInt64)br.ReadByte() << 56) +
            ((UInt64)br.ReadByte() << 48) +
            ((UInt64)br.ReadByte() << 40) +
            ((UInt64)br.ReadByte() << 32) +
            ((UInt64)br.ReadByte() << 24) +
            ((UInt64)br.ReadByte() << 16) +
            ((UInt64)br.ReadByte() << 8) +
            ((UInt64)br.ReadByte());
        }

        /// <summary>
        /// Bytes 00 00 01 2C give 300.
        /// </summary>
        private UInt32 GetBE32()
        {
            return ((UInt32)br.ReadByte() << 24) + ((UInt32)br.ReadByte() << 16) + ((UInt32)br.ReadByte() << 8) + ((UInt32)br.ReadByte());
        }

        private UInt32 GetBE24()
        {
            return ((UInt32)br.ReadByte() << 16) + ((UInt32)br.ReadByte() << 8) + ((UInt32)br.ReadByte());
        }

        /// <summary>
        /// Returns 0 to 65535 as an int; bytes 01 40 give 320.
        /// </summary>
        private Int32 GetBE16()
        {
            return (br.ReadByte() << 8) + br.ReadByte();
        }

        private byte GetByte()
        {
            return br.ReadByte();

        }

        //get heade locations into arguments
        private void GetHdrLocs(ref int sizeLoc, ref int durLoc, BinaryReader br)
        {
            byte[] data = br.ReadBytes(2000);
            durLoc = FindStringInByteArray(data, "duration");
            sizeLoc = FindStringInByteArray(data, "filesize");
        }

        //quick search, matching from the last character backwards
        private int FindStringInByteArray(byte[] arr, string val)
        {
            for (int i = val.Length - 1; i < arr.Length; i++)
            {
                if (arr[i] == val[val.Length - 1])
                {
                    bool found = true;
                    for (int j = 1; j < val.Length - 1; j++)
                    {
                        if (arr[i - j] != val[val.Length - j - 1])
                        {
                            found = false;
                            break;
                        }
                    }
                    if (found) return i - val.Length;
                }
            }
            return -1;
        }


        private void DumpMixedArray(IList<MixedArrayEntry> dmp)
        {
            foreach (MixedArrayEntry n in dmp)
            {
            }
        }


    }

    public static class DoubleConverter
    {
        /// <summary>
        /// Rebuilds a double from its IEEE 754 bits. Under default unchecked arithmetic, v + v
        /// drops the sign bit, so values above 0xFFE0000000000000 are those with an all-ones
        /// exponent and a nonzero mantissa, returned as NaN. Otherwise the implicit leading bit is
        /// added to the 52-bit mantissa, an arithmetic shift turns the sign into -1 or 1, and 1075
        /// removes the bias 1023 plus the 52 mantissa bits. For 0x3FF0000000000000 the significand
        /// is 2^52, the exponent 1023 and the power -52, giving 1.0.
        /// </summary>
        public static double av_int2dbl(UInt64 v)
        {
            if (v + v > 0xFFE0000000000000)
            {
                return Double.NaN;
            }
            UInt64 mantissa = v & 0xFFFFFFFFFFFFF;
            UInt64 significand = mantissa + 0x10000000000000;
            Int64 sign = ((Int64)v >> 63) | 1;
            UInt64 exponent = (v >> 52) & 0x7FF;
            Int64 power = (Int64)exponent - 1075;

            return (Int64)significand * sign * Math.Pow(2, power);
        }

        /// <summary>
        /// Returns 0 early for zero, whose logarithm in frexp would be negative infinity. For 6,
        /// frexp gives co 0.75 and e 3, so the exponent field is 1025 and the mantissa is (0.75 -
        /// 0.5) * 2^53 = 2^51, which encodes 1.5 * 2^2.
        /// </summary>
        public static UInt64 av_dbl2int(double d)
        {
            if (d == 0)
            {
                return 0;
            }
            int e;
            double co;
            frexp(d, out co, out e);


            UInt64 sign;
            if (d < 0) sign = 1;
            else sign = 0;
            sign <<= 63;

            // frexp yields co in [0.5, 1), so the biased exponent is e + 1022. The 2^53 factor
            // turns co - 0.5 into the 52-bit mantissa.
            UInt64 exponent = 1022 + (UInt64)e;
            exponent <<= 52;

            UInt64 mantissa = (UInt64)((Math.Abs(co) - 0.5) * 9007199254740992);

            return sign | exponent | mantissa;
        }

        /// <summary>
        /// For 6, log2 gives 2.58, truncated to 2 with co 1.5; the loop then raises e to 3 and co
        /// to 0.75.
        /// </summary>
        public static void frexp(double d, out double co, out int e)
        {
            //may not need but negaives screw up the function later
            d = Math.Abs(d);
            // Estimates the exponent from the logarithm, then raises it until co is below 1.
            e = (int)(Math.Log10(d) / Math.Log10(2));
            co = (d / Math.Pow(2, e));
            while (co >= 1)
            {
                e++;
                co = (d / Math.Pow(2, e));
            }
        }
    }

    /// <summary>
    /// Holds a name and a value as strings, both public and set by the constructor.
    /// </summary>
    public class MixedArrayEntry
    {
        public string name;
        public string value;

        public MixedArrayEntry(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
