/*
 * Reads the header of a DICOM file into a dictionary of text values keyed by keyword, and offers
 * in-place byte helpers for its pixel data. getElementsOfFile checks the preamble and the "DICM"
 * marker, then walks the elements one by one. It reads the 0002 meta group as explicit VR and the
 * rest as the transfer syntax says, and keeps only the tags in the dictionary table, which
 * getValue turns into text. Pixel data is not read; its offset and length are stored instead.
 * swapBytes can reorder those bytes and the maskBits helpers can clear their unused high bits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace VolumeViewer
{
    public partial struct DICOM
    {
        public enum ByteOrder
        {
            LittleEndian,
            BigEndian
        }

        //keyword and VR of the elements that are read, by tag (group << 16 | element); all others are stepped over
        private static readonly Dictionary<uint, string[]> dictionary = new Dictionary<uint, string[]>
        {
            { 0x00020003, new string[] { "MediaStorageSOPInstanceUID", "UI" } },
            { 0x00020010, new string[] { "TransferSyntaxUID", "UI" } },
            { 0x00080018, new string[] { "SOPInstanceUID", "UI" } },
            { 0x0008103E, new string[] { "SeriesDescription", "LO" } },
            { 0x00180050, new string[] { "SliceThickness", "DS" } },
            { 0x00180088, new string[] { "SpacingBetweenSlices", "DS" } },
            { 0x0020000E, new string[] { "SeriesInstanceUID", "UI" } },
            { 0x00200011, new string[] { "SeriesNumber", "IS" } },
            { 0x00200013, new string[] { "InstanceNumber", "IS" } },
            { 0x00201041, new string[] { "SliceLocation", "DS" } },
            { 0x00280002, new string[] { "SamplesPerPixel", "US" } },
            { 0x00280004, new string[] { "PhotometricInterpretation", "CS" } },
            { 0x00280006, new string[] { "PlanarConfiguration", "US" } },
            { 0x00280010, new string[] { "Rows", "US" } },
            { 0x00280011, new string[] { "Columns", "US" } },
            { 0x00280030, new string[] { "PixelSpacing", "DS" } },
            { 0x00280100, new string[] { "BitsAllocated", "US" } },
            { 0x00280101, new string[] { "BitsStored", "US" } },
            { 0x00280103, new string[] { "PixelRepresentation", "US" } },
            { 0x7FE00008, new string[] { "FloatPixelData", "OF" } },
            { 0x7FE00009, new string[] { "DoubleFloatPixelData", "OD" } },
            { 0x7FE00010, new string[] { "PixelData", "OW" } }
        };

        //VRs with 2 reserved bytes and a 4 byte length in explicit VR
        private static readonly string[] longVRs = { "OB", "OD", "OF", "OL", "OV", "OW", "SQ", "SV", "UC", "UN", "UR", "UT", "UV" };

        /// <summary>
        /// Reports this machine's byte order from BitConverter. The needsSwapping flag given to
        /// getElementsOfFile reverses every number it reads, including those in the meta group.
        /// </summary>
        public static ByteOrder getByteOrder()
        {
            return BitConverter.IsLittleEndian ? ByteOrder.LittleEndian : ByteOrder.BigEndian;
        }

        //returns the elements of the file by keyword, or null if it isn't a DICOM file
        //pixel data is given as "<PixelData>At" = "offset\length", an undefined length as 4294967295
        public static Dictionary<string, string> getElementsOfFile(string fName, bool needsSwapping)
        {
            // File.OpenRead throws for a missing or unreadable file; only a file that is cut short
            // is caught below.
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fName)))
            {
                Stream stream = reader.BaseStream;

                //128 byte preamble, then "DICM"
                byte[] prefix = reader.ReadBytes(132);
                // Gives null for a file shorter than 132 bytes or for anything without the marker
                // at byte 128, such as a plain PNG.
                if (prefix.Length < 132 || !Encoding.ASCII.GetString(prefix, 128, 4).Equals("DICM"))
                    return null;

                Dictionary<string, string> elements = new Dictionary<string, string>();
                // FileName and FilePath are always present, so even a file with no readable
                // elements gives these two entries.
                elements["FileName"] = Path.GetFileName(fName);
                elements["FilePath"] = fName;

                bool explicitVR = true; //the meta group (0002) is explicit VR little endian
                bool inMetaGroup = true;
                // Stays above zero while inside a sequence of undefined length. Elements read
                // there are skipped, so a nested item's Rows or PixelSpacing cannot overwrite the
                // top-level values.
                int sequenceDepth = 0; //elements inside sequences are stepped over

                try
                {
                    while (stream.Position < stream.Length)
                    {
                        uint group = readNumber(reader, 2, needsSwapping);
                        // Example: group 0x0028 and element 0x0010 give 0x00280010, the Rows key
                        // of the table.
                        uint tag = group << 16 | readNumber(reader, 2, needsSwapping);

                        // Runs once, at the first tag outside group 0002. The meta group has to be
                        // read before the transfer syntax it names can apply.
                        if (inMetaGroup && group != 0x0002)
                        {
                            //the dataset follows in the transfer syntax, implicit or explicit VR little endian
                            inMetaGroup = false;
                            string transferSyntax;
                            // Only the implicit VR little endian UID switches to implicit VR; any
                            // other UID, or none at all, keeps explicit VR. The NUL padding at the
                            // end of UI values is trimmed first, because getValue trims only
                            // spaces.
                            if (elements.TryGetValue("TransferSyntaxUID", out transferSyntax))
                                explicitVR = !transferSyntax.TrimEnd('\0').Equals("1.2.840.10008.1.2");
                        }

                        string vr = "UN";
                        uint length;
                        // Items and delimiters in group FFFE never carry a VR. In implicit VR the
                        // VR comes from the table, so a US tag such as Rows is still decoded as a
                        // binary number; unknown tags stay UN.
                        if (group == 0xFFFE || !explicitVR)
                        {
                            //items, delimitation items and implicit VR elements: tag and 4 byte length
                            if (dictionary.ContainsKey(tag))
                                vr = dictionary[tag][1];
                            length = readNumber(reader, 4, needsSwapping);
                        }
                        else
                        {
                            vr = Encoding.ASCII.GetString(reader.ReadBytes(2));
                            // Long VRs such as OW have 2 reserved bytes and then a 4-byte length.
                            // Others, such as US or DS, have a 2-byte length right after the VR.
                            if (Array.IndexOf(longVRs, vr) >= 0)
                            {
                                reader.ReadBytes(2);
                                length = readNumber(reader, 4, needsSwapping);
                            }
                            else
                                length = readNumber(reader, 2, needsSwapping);
                        }

                        // The stream now sits at the first value byte. For 512x512 16-bit pixels
                        // at offset 1234, the entry is PixelDataAt = "1234\524288". The 7FE0 tags
                        // are only located, never read as values.
                        if (sequenceDepth == 0 && group == 0x7FE0 && dictionary.ContainsKey(tag))
                            elements[dictionary[tag][0] + "At"] = stream.Position.ToString(CultureInfo.InvariantCulture) + "\\" + length.ToString(CultureInfo.InvariantCulture);

                        // An undefined length (0xFFFFFFFF) on a sequence or on encapsulated pixel
                        // data raises the depth until its (FFFE,E0DD). An item of undefined length
                        // does not raise it; the item's (FFFE,E00D) has length 0 and is simply
                        // sought over. Everything not kept, including items of defined length, is
                        // skipped whole by seeking past its length.
                        if (tag == 0xFFFEE0DD)
                            sequenceDepth--; //end of a sequence of undefined length
                        else if (length == uint.MaxValue)
                        {
                            //a sequence (or encapsulated pixel data) of undefined length ends with (FFFE,E0DD);
                            //the elements of an item of undefined length follow, up to (FFFE,E00D)
                            if (tag != 0xFFFEE000)
                                sequenceDepth++;
                        }
                        else if (sequenceDepth == 0 && group != 0x7FE0 && dictionary.ContainsKey(tag))
                        {
                            // A length running past the end of the file stops the walk and returns
                            // what was read so far.
                            if (length > stream.Length - stream.Position)
                                break;
                            // The cast to int stays in range because length was just bounded by
                            // the bytes left.
                            elements[dictionary[tag][0]] = getValue(reader.ReadBytes((int)length), vr, needsSwapping);
                        }
                        else
                            stream.Seek(length, SeekOrigin.Current);
                    }
                }
                catch (EndOfStreamException)
                {
                    // A file cut short in the middle of an element still returns the elements read
                    // before the cut.
                    Debug.Log("Unexpected end of file " + fName);
                }

                return elements;
            }
        }

        //reads a number of 2 or 4 bytes
        private static uint readNumber(BinaryReader reader, int numBytes, bool needsSwapping)
        {
            byte[] bytes = reader.ReadBytes(numBytes);
            // A short read becomes an EndOfStreamException, which getElementsOfFile catches.
            if (bytes.Length < numBytes)
                throw new EndOfStreamException();
            // Example: the big-endian bytes 00 10 are reversed to 10 00, so ToUInt16 gives 0x0010
            // on a little-endian machine.
            if (needsSwapping)
                Array.Reverse(bytes);
            return numBytes == 2 ? BitConverter.ToUInt16(bytes, 0) : BitConverter.ToUInt32(bytes, 0);
        }

        //text as stored less trailing spaces, binary numbers as invariant text; several values separated by '\'
        private static string getValue(byte[] value, string vr, bool needsSwapping)
        {
            int bytesPerValue = 0;
            // Only US, SS, UL, SL, FL and FD are decoded as binary. Every other VR, such as DS,
            // IS, UI or CS, comes back as ASCII text without trailing spaces, so PixelSpacing
            // stays "0.800781\0.800781".
            if (vr.Equals("US") || vr.Equals("SS"))
                bytesPerValue = 2;
            else if (vr.Equals("UL") || vr.Equals("SL") || vr.Equals("FL"))
                bytesPerValue = 4;
            else if (vr.Equals("FD"))
                bytesPerValue = 8;
            else
                return Encoding.ASCII.GetString(value).TrimEnd(' ');

            // Integer division drops a trailing partial value, so a 5-byte US value gives two
            // numbers.
            int count = value.Length / bytesPerValue;
            if (needsSwapping)
                swapBytes(count, bytesPerValue, ref value, 0);

            string[] values = new string[count];
            for (int i = 0; i < count; i++)
            {
                int at = i * bytesPerValue;
                if (vr.Equals("US"))
                    values[i] = BitConverter.ToUInt16(value, at).ToString(CultureInfo.InvariantCulture);
                else if (vr.Equals("SS"))
                    values[i] = BitConverter.ToInt16(value, at).ToString(CultureInfo.InvariantCulture);
                else if (vr.Equals("UL"))
                    values[i] = BitConverter.ToUInt32(value, at).ToString(CultureInfo.InvariantCulture);
                else if (vr.Equals("SL"))
                    values[i] = BitConverter.ToInt32(value, at).ToString(CultureInfo.InvariantCulture);
                else if (vr.Equals("FL"))
                    values[i] = BitConverter.ToSingle(value, at).ToString(CultureInfo.InvariantCulture);
                else
                    values[i] = BitConverter.ToDouble(value, at).ToString(CultureInfo.InvariantCulture);
            }
            // Several values are joined with '\', as in DICOM text; a Columns value of 512 gives
            // "512".
            return string.Join("\\", values);
        }

        //reverses the bytes of count values of bytesPerValue bytes each
        public static void swapBytes(int count, int bytesPerValue, ref byte[] data, int offset)
        {
            // Example: count 2 with bytesPerValue 2 turns 01 02 03 04 into 02 01 04 03, starting
            // at offset.
            for (int i = 0; i < count; i++)
                Array.Reverse(data, offset + i * bytesPerValue, bytesPerValue);
        }

        //keep the low bitsStored bits of each of count values (in this machine's byte order)
        public static void maskBits8(int bitsStored, int count, ref byte[] data, int offset)
        {
            // bitsStored 8 gives the mask 0xFF. Shifting a ulong keeps bitsStored 32 from
            // overflowing in maskBits32, where (1UL << 32) - 1 is 0xFFFFFFFF.
            maskBits(new byte[] { (byte)((1UL << bitsStored) - 1) }, count, data, offset);
        }

        public static void maskBits16(int bitsStored, int count, ref byte[] data, int offset)
        {
            // BitConverter gives the mask in this machine's byte order, so the data must already
            // be in that order. bitsStored 12 gives 0x0FFF, which is the bytes FF 0F on a
            // little-endian machine.
            maskBits(BitConverter.GetBytes((ushort)((1UL << bitsStored) - 1)), count, data, offset);
        }

        public static void maskBits32(int bitsStored, int count, ref byte[] data, int offset)
        {
            maskBits(BitConverter.GetBytes((uint)((1UL << bitsStored) - 1)), count, data, offset);
        }

        private static void maskBits(byte[] mask, int count, byte[] data, int offset)
        {
            // Walks the count values byte by byte, ANDing each byte with the mask byte at the same
            // place within its value.
            for (int i = 0; i < count * mask.Length; i++)
                data[offset + i] &= mask[i % mask.Length];
        }
    }
}
