/*
 * Declares DICOM pixel format and photometric codes, a comparer for ordering slices by a tag, and
 * DcmInfo, which turns one file's parsed tags into image geometry and a pixel format. getDcmInfo
 * takes the tag dictionary from getElementsOfFile and rejects anything other than uncompressed
 * little-endian data with an integer PixelDataAt element. It fills the fields that
 * DCM2Volume.loadFile then uses to size the texture and decode each slice. It returns 1 on
 * success, or 0 after logging why the file was rejected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace VolumeViewer
{
    public partial struct DICOM
    {
        /// <summary>
        /// DcmInfo assigns one of these codes, and DCM2Volume.loadFile chooses a texture format and
        /// buffer for each. Codes it has no case for, UNKNOWN and BINARY included, are reported as
        /// unsupported.
        /// </summary>
        public enum FormatCode
        {
            DICOM_TYPE_UNKNOWN = 0,
            DICOM_TYPE_BINARY = 0x0001,
            DICOM_TYPE_UINT8 = 0x0002,
            DICOM_TYPE_INT16 = 0x0004,
            DICOM_TYPE_INT32 = 0x0008,
            DICOM_TYPE_FLOAT32 = 0x0010,
            DICOM_TYPE_RGB24 = 0x0080,
            DICOM_TYPE_INT8 = 0x0100,
            DICOM_TYPE_UINT16 = 0x0200,
            DICOM_TYPE_UINT32 = 0x0300,
            DICOM_TYPE_RGBA32 = 0x0900
        }

        /// <summary>
        /// getDcmInfo assigns only MONOCHROME1, MONOCHROME2 and RGB, and loadFile changes its
        /// decoding only for MONOCHROME1.
        /// </summary>
        public enum PhotometricInterpretationCode
        {
            MONOCHROME1,
            MONOCHROME2,
            PALETTE_COLOR,
            RGB,
            HSV,
            YBR_FULL,
            ARGB,
            CMYK,
            YBR_FULL_422,
            YBR_PARTIAL_422,
            YBR_PARTIAL_420,
            YBR_ICT,
            YBR_RCT
        }

        /// <summary>
        /// Orders tag dictionaries by the value stored under sortKey; loadFile uses it to put
        /// series slices in sequence.
        /// </summary>
        public class DictStrStrComparer : IComparer<Dictionary<string, string>>
        {
            public string sortKey { get; set; }

            public DictStrStrComparer(string iSortKey)
            {
                this.sortKey = iSortKey;
            }

            /// <summary>
            /// Values that both parse as numbers are compared numerically, so "2" sorts before
            /// "10", whereas a text comparison would put "10" first. A numeric value sorts before a
            /// non-numeric one. Two non-numeric values are compared as text, ignoring case.
            /// </summary>
            public int Compare(Dictionary<string, string> d1, Dictionary<string, string> d2)
            {
                //first try to parse both as float if they are numeric, then sort based on float value (handles the case #'s without padding)
                float val1, val2;
                // Both dictionaries must contain sortKey; the indexer throws KeyNotFoundException
                // if one does not.
                bool parsed1 = float.TryParse(d1[sortKey], NumberStyles.Any, CultureInfo.InvariantCulture, out val1);
                bool parsed2 = float.TryParse(d2[sortKey], NumberStyles.Any, CultureInfo.InvariantCulture, out val2);

                if (parsed1 && parsed2)
                {
                    if (val1 > val2)
                        return 1;
                    if (val1 < val2)
                        return -1;
                    if (val1 == val2)
                        return 0;
                }

                if (parsed1 && !parsed2)
                    return -1;

                if (!parsed1 && parsed2)
                    return 1;

                //if it isn't numeric, sort as strings
                return string.Compare(d1[sortKey], d2[sortKey], true);
            }


        }

        /// <summary>
        /// Image geometry in voxels (nx columns, ny rows, nz slices) and voxel spacing (dx, dy,
        /// dz), plus the byte layout and format that loadFile decodes from. The fields are valid
        /// only after getDcmInfo has returned 1.
        /// </summary>
        public class DcmInfo
        {
            public int nx = 0;
            public int ny = 0;
            public int nz = 0;
            public float dx = 0;
            public float dy = 0;
            public float dz = 0;
            public int numVoxels = 0;
            public int bytesPerVoxel = 0;
            public int bytesPerChannel = 0;
            public int numChannels = 0;
            public int bitsStored = 0;
            public int pixelRepresentation = 0;
            public int pixelDataLength = 0;
            public PhotometricInterpretationCode photometricInterpretation;
            public PlanarConfiguration planarConfiguration;
            public Dictionary<string, string> tags;
            public FormatCode format = FormatCode.DICOM_TYPE_UNKNOWN;

            /// <summary>
            /// The checks run in order, and each failure logs a message and returns 0 at once,
            /// leaving earlier fields set. The transfer syntax is checked first, then the pixel
            /// data length, channel layout, photometric interpretation, dimensions, spacing and
            /// format.
            /// </summary>
            public int getDcmInfo(string fName, bool needsSwapping)
            {
                this.tags = getElementsOfFile(fName, needsSwapping);

                if (this.tags == null)
                    return 0;

                if (!this.tags.ContainsKey("TransferSyntaxUID"))
                {
                    Debug.Log("No TransferSyntax specified in " + fName);
                    return 0;
                }

                // The two accepted UIDs are the uncompressed little-endian transfer syntaxes,
                // implicit VR and explicit VR. Each value must end with the null byte that pads a
                // UID to an even length, or it will not match.
                if (!this.tags["TransferSyntaxUID"].Equals("1.2.840.10008.1.2\0") && !this.tags["TransferSyntaxUID"].Equals("1.2.840.10008.1.2.1\0"))
                {
                    Debug.Log("Unsupported TransferSyntax " + this.tags["TransferSyntaxUID"].Substring(0, this.tags["TransferSyntaxUID"].Length) + " in " + fName);
                    return 0;
                }

                string[] pixelDataAt;
                // A PixelDataAt value has the form "offset\length". The float pixel data variants
                // are recognised but rejected.
                if (this.tags.ContainsKey("PixelDataAt"))
                    pixelDataAt = this.tags["PixelDataAt"].Split('\\');
                else if (this.tags.ContainsKey("FloatPixelDataAt"))
                {
                    pixelDataAt = this.tags["FloatPixelDataAt"].Split('\\');
                    Debug.Log("Error: FloatPixelDataAt not supported!");
                    return 0;
                }
                else if (this.tags.ContainsKey("DoubleFloatPixelDataAt"))
                {
                    pixelDataAt = this.tags["DoubleFloatPixelDataAt"].Split('\\');
                    Debug.Log("Error: DoubleFloatPixelData not supported!");
                    return 0;
                }
                else
                {
                    Debug.Log("Error: No PixelData!");
                    return 0;
                }

                long dataLength = long.Parse(pixelDataAt[1], CultureInfo.InvariantCulture);
                // In DICOM, a length of 0xFFFFFFFF means undefined length, which encapsulated
                // (compressed) pixel data uses, so such data is refused.
                if (dataLength == uint.MaxValue)
                {
                    Debug.Log("Error: Data length is undefined!");
                    return 0;
                }

                if (dataLength < 0)
                {
                    Debug.Log("Error: Invalid data length!");
                    return 0;
                }

                if (dataLength > int.MaxValue)
                {
                    Debug.Log("Error: Max data length exceeded. Data larger than " + int.MaxValue);
                    return 0;
                }

                this.pixelDataLength = (int)dataLength;

                // With no SamplesPerPixel tag, one channel is assumed.
                this.numChannels = 1;
                if (this.tags.ContainsKey("SamplesPerPixel"))
                    this.numChannels = int.Parse(this.tags["SamplesPerPixel"], CultureInfo.InvariantCulture);

                if (!this.tags.ContainsKey("BitsAllocated"))
                {
                    Debug.Log("Error: No BitsAllocated element present!");
                    return 0;
                }
                // BitsAllocated is stored in bitsStored only long enough to work out
                // bytesPerChannel, rounding up: 12 bits give ceil(1.5) = 2 bytes. A BitsStored tag
                // replaces the value below.
                this.bitsStored = int.Parse(this.tags["BitsAllocated"], CultureInfo.InvariantCulture);
                this.bytesPerChannel = (int)Math.Ceiling(this.bitsStored / 8.0);
                // Zero or negative channel counts or widths are refused, since later code divides
                // by bytesPerVoxel and bytesPerChannel.
                if (this.numChannels < 1 || this.bytesPerChannel < 1 || (long)this.bytesPerChannel * this.numChannels > int.MaxValue)
                {
                    Debug.Log("Error: Invalid SamplesPerPixel or BitsAllocated element!");
                    return 0;
                }
                this.bytesPerVoxel = this.bytesPerChannel * this.numChannels;

                if (this.tags.ContainsKey("BitsStored"))
                    this.bitsStored = int.Parse(this.tags["BitsStored"], CultureInfo.InvariantCulture); //number of bits per channel in PixelData
                // PixelRepresentation 0 selects the unsigned formats below, and any other value
                // selects the signed ones.
                this.pixelRepresentation = 0; //signed/unsiged
                if (this.tags.ContainsKey("PixelRepresentation"))
                    this.pixelRepresentation = int.Parse(this.tags["PixelRepresentation"], CultureInfo.InvariantCulture);

                // With no tag present the default is Interlaced. A tag value is shifted up by one
                // to form the PlanarConfiguration enum value.
                this.planarConfiguration = PlanarConfiguration.Interlaced;
                if (this.tags.ContainsKey("PlanarConfiguration"))
                    this.planarConfiguration = (PlanarConfiguration)(1 + int.Parse(this.tags["PlanarConfiguration"], CultureInfo.InvariantCulture));
                // If no PhotometricInterpretation tag is present, or its value is not one of the
                // three checked below, three channels are taken as RGB and anything else as
                // MONOCHROME2.
                if (this.numChannels == 3)
                    this.photometricInterpretation = PhotometricInterpretationCode.RGB;
                else
                    this.photometricInterpretation = PhotometricInterpretationCode.MONOCHROME2;
                if (this.tags.ContainsKey("PhotometricInterpretation"))
                {
                    if (this.tags["PhotometricInterpretation"].Equals("MONOCHROME1"))
                        this.photometricInterpretation = PhotometricInterpretationCode.MONOCHROME1;
                    else if (this.tags["PhotometricInterpretation"].Equals("MONOCHROME2"))
                        this.photometricInterpretation = PhotometricInterpretationCode.MONOCHROME2;
                    else if (this.tags["PhotometricInterpretation"].Equals("RGB"))
                        this.photometricInterpretation = PhotometricInterpretationCode.RGB;
                }
                else
                    Debug.Log("No PhotometricInterpretation tag present. Assuming " + this.photometricInterpretation);

                // Integer division drops any bytes left over beyond a whole voxel.
                this.numVoxels = this.pixelDataLength / this.bytesPerVoxel;

                if (!this.tags.ContainsKey("Columns"))
                {
                    Debug.Log("Error: No Columns element present!");
                    return 0;
                }
                this.nx = int.Parse(this.tags["Columns"], CultureInfo.InvariantCulture);

                if (!this.tags.ContainsKey("Rows"))
                {
                    Debug.Log("Error: No Rows element present!");
                    return 0;
                }
                this.ny = int.Parse(this.tags["Rows"], CultureInfo.InvariantCulture);

                if (this.nx < 1 || this.ny < 1)
                {
                    Debug.Log("Error: Invalid Columns or Rows element!");
                    return 0;
                }

                // This is the depth implied by the data length. For example, 524288 bytes of
                // 16-bit mono at 512 x 512 give 262144 voxels, so nz = 1.
                this.nz = this.numVoxels / this.nx / this.ny;

                if (this.nz < 1)
                {
                    Debug.Log("Error: Not enough PixelData for specified dimensions.");
                    return 0;
                }

                // Spacing defaults to 1 on each axis. dz comes from SpacingBetweenSlices when
                // present, otherwise from SliceThickness.
                this.dx = 1.0f;
                this.dy = 1.0f;
                this.dz = 1.0f;
                if (this.tags.ContainsKey("PixelSpacing"))
                {
                    string[] pixelDims = this.tags["PixelSpacing"].Split('\\');
                    if (pixelDims.Length >= 2)
                    {
                        this.dx = float.Parse(pixelDims[0], CultureInfo.InvariantCulture);
                        this.dy = float.Parse(pixelDims[1], CultureInfo.InvariantCulture);
                    }
                }
                if (this.tags.ContainsKey("SpacingBetweenSlices"))
                    this.dz = float.Parse(this.tags["SpacingBetweenSlices"], CultureInfo.InvariantCulture);
                else if (this.tags.ContainsKey("SliceThickness"))
                    this.dz = float.Parse(this.tags["SliceThickness"], CultureInfo.InvariantCulture);

                // Four single-byte channels map to RGBA32, three single-byte channels to RGB24,
                // and one channel maps by its width and PixelRepresentation (for example, 2 bytes
                // with PixelRepresentation 1 give INT16). Any other combination, such as three
                // 16-bit channels, stays UNKNOWN and is rejected.
                this.format = FormatCode.DICOM_TYPE_UNKNOWN;
                if (this.numChannels == 4 && this.bytesPerVoxel == 4)
                    this.format = FormatCode.DICOM_TYPE_RGBA32;
				else if (this.numChannels == 3 && this.bytesPerVoxel == 3)
                    this.format = FormatCode.DICOM_TYPE_RGB24;
                else if (this.numChannels == 1)
                {
                    if (this.bytesPerVoxel == 1)
                        this.format = this.pixelRepresentation == 0 ? FormatCode.DICOM_TYPE_UINT8 : FormatCode.DICOM_TYPE_INT8;
                    else if (this.bytesPerVoxel == 2)
                        this.format = this.pixelRepresentation == 0 ? FormatCode.DICOM_TYPE_UINT16 : FormatCode.DICOM_TYPE_INT16;
                    else if (this.bytesPerVoxel == 4)
                    {
                        if (this.tags.ContainsKey("PixelDataAt"))
                            this.format = this.pixelRepresentation == 0 ? FormatCode.DICOM_TYPE_UINT32 : FormatCode.DICOM_TYPE_INT32;
                        else if (this.tags.ContainsKey("FloatPixelDataAt"))
                            this.format = FormatCode.DICOM_TYPE_FLOAT32;
                    }
                }

                if (this.format == FormatCode.DICOM_TYPE_UNKNOWN)
                {
                    Debug.Log("Error: Unsupported DICOM format.");
                    return 0;
                }

                return 1; //success
            }
        }
    }
}
