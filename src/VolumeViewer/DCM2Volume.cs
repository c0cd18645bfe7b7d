/*
 * Loads DICOM pixel data into a Unity Texture3D whose sides are padded to powers of two, taking it
 * from one file or from a directory of one-slice files that belong to the same series. loadFile
 * runs as a coroutine: it parses the header through DICOM.DcmInfo.getDcmInfo, then in series mode
 * gathers sibling files with DICOM.getElementsOfFile and orders them with
 * DICOM.DictStrStrComparer. It then reads one slice per frame into a Color or Color32 buffer,
 * centred in the padded grid. Scalar formats wider than one byte are rescaled to 0..1 in a second
 * pass, using the minimum and maximum seen while reading. Results land in the public volume and
 * dcmInfo fields, and the caller learns the outcome through the completed and returned flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace VolumeViewer
{
    /// <summary>
    /// Each call to loadFile replaces dcmInfo once the file is found to exist, and replaces volume
    /// only after the header has been accepted and any series gathered. An instance used for a
    /// second file therefore loses the first file's results.
    /// </summary>
    public class DCM2Volume
    {
        public Volume volume = null;
        public DICOM.DcmInfo dcmInfo = null;

        /// <summary>
        /// Because it yields null, this method runs as a Unity coroutine and has no usable return
        /// value. The caller polls completed.val, which is set on each early exit and at the normal
        /// end, and reads returned.val for the result (1 success, 0 failure). forceTextureFormat
        /// changes only the texture format. A planarConfig other than Unknown overrides the file's
        /// own value. loadingProgressChanged receives values that climb to 1 by the end.
        /// </summary>
        public IEnumerator loadFile(string fName, VolumeTextureFormat forceTextureFormat, FloatEvent loadingProgressChanged, PlanarConfiguration planarConfig, Ref<bool> completed, Ref<int> returned)
        {
            // Becomes true only when the first file holds a single slice. It decides whether pixel
            // data comes from one stream kept open, or from a freshly opened file for each slice.
            bool multipleFiles = false;

            // Starts at success, and each failure exit sets it to 0.
            returned.val = 1; //1 success, 0 failed

            // A full path lets Path.GetDirectoryName find the folder to search below, even when
            // the input was relative.
            fName = Path.GetFullPath(fName);
            if (!File.Exists(fName))
            {
                Debug.Log("File doesn't exist: " + fName);
                returned.val = 0;
                completed.val = true;
                yield break;
            }

            this.dcmInfo = new DICOM.DcmInfo();

            // Both accepted transfer syntaxes are little-endian, so multi-byte values are swapped
            // only when DICOM.getByteOrder reports a big-endian host.
            bool needsSwapping = false;
            if (DICOM.getByteOrder() == DICOM.ByteOrder.BigEndian)
                needsSwapping = true;

            // On success this fills the dimensions, spacing, format and tag dictionary; 0 means
            // the header was rejected and a message was already logged.
            int success = this.dcmInfo.getDcmInfo(fName, needsSwapping);
            if (success == 0)
            {
                Debug.Log("Unable to obtain DICOM info for " + fName);
                returned.val = 0;
                completed.val = true;
                yield break;
            }

            List<Dictionary<string, string>> tagList = null;
            // When the first file's pixel data holds exactly one slice, the file is treated as one
            // slice of a series stored one slice per file.
            if (this.dcmInfo.nz == 1)
            {
                //could be a series, try to load slices with the same series tags
                multipleFiles = true;
                // imgType is set to the first entry of imgTypes that the first file carries. If
                // none is found it stays -1, and no other file is then filtered by series.
                int imgType = -1;
                string[] imgTypes = { "SeriesInstanceUID", "SeriesNumber", "SeriesDescription" };
                // seqType is set to the first entry of seqTypes that the first file carries; this
                // is the tag used to order the slices.
                int seqType = -1;
                string[] seqTypes = { "SliceLocation", "InstanceNumber", "MediaStorageSOPInstanceUID", "SOPInstanceUID", "FileName" };
                tagList = new List<Dictionary<string, string>>();
                if (this.dcmInfo.tags.ContainsKey(imgTypes[0]))
                    imgType = 0;
                else if (this.dcmInfo.tags.ContainsKey(imgTypes[1]))
                    imgType = 1;
                else if (this.dcmInfo.tags.ContainsKey(imgTypes[2]))
                    imgType = 2;

                //SOPInstanceUID and FileName is not guaranteed to be increasing or decreasing, but is the last resort so it's fine
                if (this.dcmInfo.tags.ContainsKey(seqTypes[0]))
                    seqType = 0;
                else if (this.dcmInfo.tags.ContainsKey(seqTypes[1]))
                    seqType = 1;
                else if (this.dcmInfo.tags.ContainsKey(seqTypes[2]))
                    seqType = 2;
                else if (this.dcmInfo.tags.ContainsKey(seqTypes[3]))
                    seqType = 3;
                else if (this.dcmInfo.tags.ContainsKey(seqTypes[4]))
                    seqType = 4;

                // The opened file's own tags go into the list first, so it counts as one of the
                // slices. The sort further down decides its final position.
                tagList.Add(this.dcmInfo.tags);

                //cycle through every other file in the directory and store the ones that appear to be part of a volume
                string[] filesInDir = Directory.GetFiles(Path.GetDirectoryName(fName));
                foreach (string filePath in filesInDir)
                {
                    // Files are compared by name only, which stops the opened file from being
                    // added a second time.
                    if (!Path.GetFileName(filePath).Equals(Path.GetFileName(fName)))
                    {
                        // Files for which getElementsOfFile returns null, and files with no
                        // PixelDataAt entry, cannot supply a slice and are skipped.
                        Dictionary<string, string> tags = DICOM.getElementsOfFile(filePath, needsSwapping);
                        if (tags == null)
                            continue;
                        if (!tags.ContainsKey("PixelDataAt"))
                            continue;

                        if (imgType >= 0)
                        {
                            string imgValue;
                            // A file joins only if it has the series tag and its value equals the
                            // first file's value as an exact string.
                            if (!tags.TryGetValue(imgTypes[imgType], out imgValue) || !imgValue.Equals(this.dcmInfo.tags[imgTypes[imgType]]))
                                continue;
                        }

                        // Files without the ordering tag are dropped, so the comparer finds that
                        // key in every dictionary it is given.
                        if (seqType >= 0 && !tags.ContainsKey(seqTypes[seqType]))
                            continue;

                        // The second backslash-separated field of PixelDataAt is the pixel data
                        // length in bytes. Only files whose length matches the first file's are
                        // kept, so every slice reads the same number of bytes.
                        if (this.dcmInfo.pixelDataLength != int.Parse(tags["PixelDataAt"].Split('\\')[1], CultureInfo.InvariantCulture))
                            continue;

                        tagList.Add(tags);
                    }
                }
                // The depth becomes the number of accepted files, the first one included; for
                // example, 120 matching files give nz = 120.
                this.dcmInfo.nz = tagList.Count;
                // Slices are ordered by the chosen tag: numerically when both values parse as
                // numbers, otherwise as text.
                tagList.Sort(new DICOM.DictStrStrComparer(seqTypes[seqType]));
            }

            int numPixels = this.dcmInfo.nx * this.dcmInfo.ny;

            this.volume = new Volume();
            // Each side is rounded up to a power of two for the texture; for example, 300 columns
            // become 512.
            this.volume.nx = Mathf.NextPowerOfTwo(this.dcmInfo.nx);
            this.volume.ny = Mathf.NextPowerOfTwo(this.dcmInfo.ny);
            this.volume.nz = Mathf.NextPowerOfTwo(this.dcmInfo.nz);

            this.volume.dx = this.dcmInfo.dx;
            this.volume.dy = this.dcmInfo.dy;
            this.volume.dz = this.dcmInfo.dz;

            // These offsets centre the image in the padded grid. For 300 columns in 512, startX =
            // floor(212 / 2) = 106, so columns 106 to 405 hold data.
            int startX = (int)Mathf.Floor((this.volume.nx - this.dcmInfo.nx) / 2f);
            int startY = (int)Mathf.Floor((this.volume.ny - this.dcmInfo.ny) / 2f);
            int startZ = (int)Mathf.Floor((this.volume.nz - this.dcmInfo.nz) / 2f);

            // The voxel count is computed in long. The load is refused if rounding left a side
            // smaller than the image, or if the padded count would not fit in the int that
            // numVoxels and the array sizes below use.
            long paddedVoxels = (long)this.volume.nx * this.volume.ny * this.volume.nz;
            if (this.volume.nx < this.dcmInfo.nx || this.volume.ny < this.dcmInfo.ny || this.volume.nz < this.dcmInfo.nz || paddedVoxels > int.MaxValue)
            {
                Debug.Log("Error: Volume dimensions too large: " + this.dcmInfo.nx + " x " + this.dcmInfo.ny + " x " + this.dcmInfo.nz);
                returned.val = 0;
                completed.val = true;
                yield break;
            }

            this.volume.numVoxels = this.volume.nx * this.volume.ny * this.volume.nz;

            // Exactly one of these arrays is allocated, and the source format decides which.
            // Color32 is used for 8-bit and RGB/RGBA data; Color is used for wider scalars, which
            // are rescaled later.
            Color[] volColors = null;
            Color32[] volColors32 = null;
            // Formats that need the later rescaling pass use 0.5, so reading reports progress from
            // 0 to 0.5 and the rescaling pass from 0.5 to 1.
            float progressMultiplier = 1.0f;

            switch (this.dcmInfo.format)
            {
                // Single-channel 8-bit data maps to Alpha8, 16-bit data to RHalf, and 32-bit data
                // to RFloat. Any other format, UNKNOWN and BINARY included, ends the load.
                case DICOM.FormatCode.DICOM_TYPE_UINT8:
                case DICOM.FormatCode.DICOM_TYPE_INT8:
                    this.volume.format = TextureFormat.Alpha8;
                    volColors32 = new Color32[this.volume.numVoxels];
                    break;
                case DICOM.FormatCode.DICOM_TYPE_INT16:
                case DICOM.FormatCode.DICOM_TYPE_UINT16:
                    this.volume.format = TextureFormat.RHalf;
                    volColors = new Color[this.volume.numVoxels];
                    progressMultiplier = 0.5f;
                    break;
                case DICOM.FormatCode.DICOM_TYPE_INT32:
                case DICOM.FormatCode.DICOM_TYPE_FLOAT32:
                case DICOM.FormatCode.DICOM_TYPE_UINT32:
                    this.volume.format = TextureFormat.RFloat;
                    volColors = new Color[this.volume.numVoxels];
                    progressMultiplier = 0.5f;
                    break;
                case DICOM.FormatCode.DICOM_TYPE_RGB24:
                    this.volume.format = TextureFormat.RGB24;
                    volColors32 = new Color32[this.volume.numVoxels];
                    break;
                case DICOM.FormatCode.DICOM_TYPE_RGBA32:
                    this.volume.format = TextureFormat.RGBA32;
                    volColors32 = new Color32[this.volume.numVoxels];
                    break;
                default:
                    Debug.Log("Format not supported: " + this.dcmInfo.format);
                    returned.val = 0;
                    completed.val = true;
                    yield break;
            }

            // A forced format replaces only the texture format; the buffer chosen above stays the
            // same, and SetPixels or SetPixels32 convert it into that format. Values not listed
            // here keep the format chosen from the source.
            switch (forceTextureFormat)
            {
                case VolumeTextureFormat.Alpha8:
                    this.volume.format = TextureFormat.Alpha8;
                    break;
                case VolumeTextureFormat.RFloat:
                    this.volume.format = TextureFormat.RFloat;
                    break;
                case VolumeTextureFormat.RHalf:
                    this.volume.format = TextureFormat.RHalf;
                    break;
                case VolumeTextureFormat.RGB24:
                    this.volume.format = TextureFormat.RGB24;
                    break;
                case VolumeTextureFormat.RGBA32:
                    this.volume.format = TextureFormat.RGBA32;
                    break;
                case VolumeTextureFormat.ARGB32:
                    this.volume.format = TextureFormat.ARGB32;
                    break;
                case VolumeTextureFormat.RGBAFloat:
                    this.volume.format = TextureFormat.RGBAFloat;
                    break;
                case VolumeTextureFormat.RGBAHalf:
                    this.volume.format = TextureFormat.RGBAHalf;
                    break;
            }

            if (planarConfig != PlanarConfiguration.Unknown)
                this.dcmInfo.planarConfiguration = planarConfig;

            // Texture3D creation can throw UnityException when the format or size is unsupported.
            // Both that case and a null result end the load with the same advice.
            try
            {
                this.volume.texture = new Texture3D(this.volume.nx, this.volume.ny, this.volume.nz, this.volume.format, false);
            }
            catch (UnityException)
            {
                Debug.Log("Couldn't create Texture3D(" + this.volume.nx + ", " + this.volume.ny + ", " + this.volume.nz + ", " + this.volume.format + ", false).\n" +
                    "Try forcing a different format in the VolumeFileLoader component.");
                returned.val = 0;
                completed.val = true;
                yield break;
            }
            if (this.volume.texture == null)
            {
                Debug.Log("Couldn't create Texture3D(" + this.volume.nx + ", " + this.volume.ny + ", " + this.volume.nz + ", " + this.volume.format + ", false).\n" +
                    "Try forcing a different format in the VolumeFileLoader component.");
                returned.val = 0;
                completed.val = true;
                yield break;
            }

            BinaryReader imgReader = null;
            int offset = 0;

            // For a single file, one reader stays open for every slice and starts at the pixel
            // data offset, which is the first field of PixelDataAt. Each ReadBytes call below then
            // continues where the previous slice ended.
            if (!multipleFiles)
            {
                imgReader = new BinaryReader(File.Open(fName, FileMode.Open));
                offset = int.Parse(this.dcmInfo.tags["PixelDataAt"].Split('\\')[0], CultureInfo.InvariantCulture);
                imgReader.BaseStream.Seek(offset, SeekOrigin.Begin);
            }

            // The byte size of one slice; for example, 512 x 512 pixels of 16-bit mono is 524288
            // bytes.
            int numBytesPerSlice = this.dcmInfo.bytesPerVoxel * numPixels;
            byte[] data = new byte[numBytesPerSlice];

            // The loops cover only the image region inside the padded grid. Padding voxels are
            // never written, so they keep the arrays' default of zero.
            int stopZ = startZ + this.dcmInfo.nz;
            int stopY = startY + this.dcmInfo.ny;
            int stopX = startX + this.dcmInfo.nx;

            // These are updated only for the Color formats, and the rescaling pass after the loop
            // depends on them.
            float maxValue = 0.0f;
            float minValue = float.PositiveInfinity;

            for (int z = startZ; z < stopZ; z++)
            {
                // Voxels are laid out with x fastest, then y, then z, using the padded sizes:
                // index = z*ny*nx + y*nx + x.
                int layerIndex = z * this.volume.ny * this.volume.nx;

                if (multipleFiles)
                {
                    // In series mode, the slice for z is entry z - startZ of the sorted list. That
                    // file is opened and positioned at its own pixel data offset.
                    imgReader = new BinaryReader(File.Open(tagList[z - startZ]["FilePath"], FileMode.Open));
                    offset = int.Parse(tagList[z - startZ]["PixelDataAt"].Split('\\')[0], CultureInfo.InvariantCulture);
                    imgReader.BaseStream.Seek(offset, SeekOrigin.Begin);
                }

                // A short read means the file holds less pixel data than the header claims. The
                // reader is closed and the load fails.
                data = imgReader.ReadBytes(numBytesPerSlice);
                if (data.Length < numBytesPerSlice)
                {
                    Debug.Log("Error: Not enough PixelData in file.");
                    imgReader.BaseStream.Close();
                    imgReader.Close();
                    returned.val = 0;
                    completed.val = true;
                    yield break;
                }
                // Swapping works per channel value, with the width given by bytesPerChannel;
                // single-byte data is left as it is.
                if (needsSwapping && this.dcmInfo.bytesPerChannel > 1)
                    DICOM.swapBytes(numBytesPerSlice / this.dcmInfo.bytesPerChannel, this.dcmInfo.bytesPerChannel, ref data, 0);

                // In MONOCHROME1 data, lower values display brighter. Inverting every byte flips
                // every bit of each value, so 0 becomes the largest value. This step runs after
                // byte swapping and before bit masking.
                if (this.dcmInfo.photometricInterpretation == DICOM.PhotometricInterpretationCode.MONOCHROME1)
                {
                    for (int i = 0; i < numBytesPerSlice; i++)
                        data[i] = (byte)~data[i];
                }

                // dataIndex walks the slice buffer in file order, while x and y walk positions in
                // the padded grid.
                int dataIndex = 0;

                switch (this.dcmInfo.format)
                {
                    case DICOM.FormatCode.DICOM_TYPE_INT8:
                        // The masking helpers receive a count of values: bytes for the 8-bit
                        // cases, pixels for the 16- and 32-bit cases.
                        if (this.dcmInfo.bitsStored != 8)
                            DICOM.maskBits8(this.dcmInfo.bitsStored, numBytesPerSlice, ref data, 0);
                        for (int y = startY; y < stopY; y++)
                        {
                            int yIndex = y * this.volume.nx;
                            for (int x = startX; x < stopX; x++)
                            {
                                // Flipping the top bit moves signed bytes into 0..255 and keeps
                                // their order: -128 (0x80) becomes 0, -1 (0xFF) becomes 127, and 0
                                // becomes 128.
                                byte j = data[dataIndex] > 127 ? (byte)(data[dataIndex] - 128) : (byte)(data[dataIndex] + 128);
                                // The value is stored in both red and alpha.
                                volColors32[layerIndex + yIndex + x] = new Color32(j, 0, 0, j);
                                dataIndex++;
                            }
                        }
                        break;
                    case DICOM.FormatCode.DICOM_TYPE_UINT8:
                        if (this.dcmInfo.bitsStored != 8)
                            DICOM.maskBits8(this.dcmInfo.bitsStored, numBytesPerSlice, ref data, 0);
                        for (int y = startY; y < stopY; y++)
                        {
                            int yIndex = y * this.volume.nx;
                            for (int x = startX; x < stopX; x++)
                            {
                                volColors32[layerIndex + yIndex + x] = new Color32(data[dataIndex], 0, 0, data[dataIndex]);
                                dataIndex++;
                            }
                        }
                        break;
                    case DICOM.FormatCode.DICOM_TYPE_INT16:
                        if (this.dcmInfo.bitsStored != 16)
                            DICOM.maskBits16(this.dcmInfo.bitsStored, numPixels, ref data, 0);
                        for (int y = startY; y < stopY; y++)
                        {
                            int yIndex = y * this.volume.nx;
                            for (int x = startX; x < stopX; x++)
                            {
                                // The same shift, at 16 bits: 0xFFFF (-1) becomes 32767 and 0
                                // becomes 32768, so the signed order is kept in an unsigned range.
                                // Values stay raw here and are rescaled after all slices are read.
                                ushort v = BitConverter.ToUInt16(data, dataIndex);
                                int idx = layerIndex + yIndex + x;
                                volColors[idx] = new Color(v > 32767 ? (float)v - 32768.0f : (float)v + 32768.0f, 0, 0, 0);
                                if (maxValue < volColors[idx].r)
                                    maxValue = volColors[idx].r;
                                if (minValue > volColors[idx].r)
                                    minValue = volColors[idx].r;
                                dataIndex += 2;
                            }
                        }
                        break;
                    case DICOM.FormatCode.DICOM_TYPE_UINT16:
                        if (this.dcmInfo.bitsStored != 16)
                            DICOM.maskBits16(this.dcmInfo.bitsStored, numPixels, ref data, 0);
                        for (int y = startY; y < stopY; y++)
                        {
                            int yIndex = y * this.volume.nx;
                            for (int x = startX; x < stopX; x++)
                            {
                                int idx = layerIndex + yIndex + x;
                                volColors[idx] = new Color(BitConverter.ToUInt16(data, dataIndex), 0, 0, 0);
                                if (maxValue < volColors[idx].r)
                                    maxValue = volColors[idx].r;
                                if (minValue > volColors[idx].r)
                                    minValue = volColors[idx].r;
                                dataIndex += 2;
                            }
                        }
                        break;
                    case DICOM.FormatCode.DICOM_TYPE_INT32:
                        if (this.dcmInfo.bitsStored != 32)
                            DICOM.maskBits32(this.dcmInfo.bitsStored, numPixels, ref data, 0);
                        for (int y = startY; y < stopY; y++)
                        {
                            int yIndex = y * this.volume.nx;
                            for (int x = startX; x < stopX; x++)
                            {
                                int idx = layerIndex + yIndex + x;
                                volColors[idx] = new Color(BitConverter.ToInt32(data, dataIndex), 0, 0, 0);
                                if (maxValue < volColors[idx].r)
                                    maxValue = volColors[idx].r;
                                if (minValue > volColors[idx].r)
                                    minValue = volColors[idx].r;
                                dataIndex += 4;
                            }
                        }
                        break;
                    case DICOM.FormatCode.DICOM_TYPE_UINT32:
                        if (this.dcmInfo.bitsStored != 32)
                            DICOM.maskBits32(this.dcmInfo.bitsStored, numPixels, ref data, 0);
                        for (int y = startY; y < stopY; y++)
                        {
                            int yIndex = y * this.volume.nx;
                            for (int x = startX; x < stopX; x++)
                            {
                                int idx = layerIndex + yIndex + x;
                                volColors[idx] = new Color(BitConverter.ToUInt32(data, dataIndex), 0, 0, 0);
                                if (maxValue < volColors[idx].r)
                                    maxValue = volColors[idx].r;
                                if (minValue > volColors[idx].r)
                                    minValue = volColors[idx].r;
                                dataIndex += 4;
                            }
                        }
                        break;
                    case DICOM.FormatCode.DICOM_TYPE_FLOAT32:
                        if (this.dcmInfo.bitsStored != 32)
                            DICOM.maskBits32(this.dcmInfo.bitsStored, numPixels, ref data, 0);
                        for (int y = startY; y < stopY; y++)
                        {
                            int yIndex = y * this.volume.nx;
                            for (int x = startX; x < stopX; x++)
                            {
                                int idx = layerIndex + yIndex + x;
                                volColors[idx] = new Color(BitConverter.ToSingle(data, dataIndex), 0, 0, 0);
                                if (maxValue < volColors[idx].r)
                                    maxValue = volColors[idx].r;
                                if (minValue > volColors[idx].r)
                                    minValue = volColors[idx].r;
                                dataIndex += 4;
                            }
                        }
                        break;
                    case DICOM.FormatCode.DICOM_TYPE_RGB24:
                        if (this.dcmInfo.bitsStored != 8)
                            DICOM.maskBits8(this.dcmInfo.bitsStored, numBytesPerSlice, ref data, 0);
                        // Separated planar data stores all red bytes of the slice, then all green
                        // bytes, then all blue bytes. The first pass creates each Color32 with
                        // alpha 255, and the later passes fill in g and b.
                        if (this.dcmInfo.planarConfiguration == PlanarConfiguration.Separated)
                        {
                            for (int y = startY; y < stopY; y++)
                            {
                                int yIndex = y * this.volume.nx;
                                for (int x = startX; x < stopX; x++)
                                {
                                    volColors32[layerIndex + yIndex + x] = new Color32(data[dataIndex++], 0, 0, 255);
                                }
                            }
                            for (int y = startY; y < stopY; y++)
                            {
                                int yIndex = y * this.volume.nx;
                                for (int x = startX; x < stopX; x++)
                                {
                                    volColors32[layerIndex + yIndex + x].g = data[dataIndex++];
                                }
                            }
                            for (int y = startY; y < stopY; y++)
                            {
                                int yIndex = y * this.volume.nx;
                                for (int x = startX; x < stopX; x++)
                                {
                                    volColors32[layerIndex + yIndex + x].b = data[dataIndex++];
                                }
                            }
                        }
                        else
                        {
                            // Interlaced data stores one triple per pixel. C# evaluates arguments
                            // left to right, so the three increments read r, g and b in that
                            // order.
                            for (int y = startY; y < stopY; y++)
                            {
                                int yIndex = y * this.volume.nx;
                                for (int x = startX; x < stopX; x++)
                                {
                                    volColors32[layerIndex + yIndex + x] = new Color32(data[dataIndex++], data[dataIndex++], data[dataIndex++], 255);
                                }
                            }
                        }
                        break;
                    case DICOM.FormatCode.DICOM_TYPE_RGBA32:
                        if (this.dcmInfo.bitsStored != 8)
                            DICOM.maskBits8(this.dcmInfo.bitsStored, numBytesPerSlice, ref data, 0);
                        if (this.dcmInfo.planarConfiguration == PlanarConfiguration.Separated)
                        {
                            for (int y = startY; y < stopY; y++)
                            {
                                int yIndex = y * this.volume.nx;
                                for (int x = startX; x < stopX; x++)
                                {
                                    // Alpha starts at 0 here, and the fourth plane overwrites it.
                                    volColors32[layerIndex + yIndex + x] = new Color32(data[dataIndex++], 0, 0, 0);
                                }
                            }
                            for (int y = startY; y < stopY; y++)
                            {
                                int yIndex = y * this.volume.nx;
                                for (int x = startX; x < stopX; x++)
                                {
                                    volColors32[layerIndex + yIndex + x].g = data[dataIndex++];
                                }
                            }
                            for (int y = startY; y < stopY; y++)
                            {
                                int yIndex = y * this.volume.nx;
                                for (int x = startX; x < stopX; x++)
                                {
                                    volColors32[layerIndex + yIndex + x].b = data[dataIndex++];
                                }
                            }
                            for (int y = startY; y < stopY; y++)
                            {
                                int yIndex = y * this.volume.nx;
                                for (int x = startX; x < stopX; x++)
                                {
                                    volColors32[layerIndex + yIndex + x].a = data[dataIndex++];
                                }
                            }
                        }
                        else
                        {
                            for (int y = startY; y < stopY; y++)
                            {
                                int yIndex = y * this.volume.nx;
                                for (int x = startX; x < stopX; x++)
                                {
                                    volColors32[layerIndex + yIndex + x] = new Color32(data[dataIndex++], data[dataIndex++], data[dataIndex++], data[dataIndex++]);
                                }
                            }
                        }
                        break;
                }

                // In series mode, each slice's file is closed before the next one is opened; a
                // single file's reader is closed after the loop.
                if (multipleFiles)
                {
                    imgReader.BaseStream.Close();
                    imgReader.Close();
                }

                // Progress is reported after each slice; for example, the 10th of 40 slices with
                // multiplier 0.5 reports 0.125.
                loadingProgressChanged.Invoke(progressMultiplier * ((z - startZ + 1) / (float)this.dcmInfo.nz));
                // Yielding here lets a frame pass between slices.
                yield return null;
            }

            if (!multipleFiles)
            {
                imgReader.BaseStream.Close();
                imgReader.Close();
            }

            // Color32 buffers are uploaded as they are; Color buffers are rescaled first.
            switch (this.dcmInfo.format)
            {
                case DICOM.FormatCode.DICOM_TYPE_UINT8:
                case DICOM.FormatCode.DICOM_TYPE_RGB24:
                case DICOM.FormatCode.DICOM_TYPE_INT8:
                case DICOM.FormatCode.DICOM_TYPE_RGBA32:
                    this.volume.texture.SetPixels32(volColors32);
                    break;
                case DICOM.FormatCode.DICOM_TYPE_INT16:
                case DICOM.FormatCode.DICOM_TYPE_INT32:
                case DICOM.FormatCode.DICOM_TYPE_FLOAT32:
                case DICOM.FormatCode.DICOM_TYPE_UINT16:
                case DICOM.FormatCode.DICOM_TYPE_UINT32:
                    // This is a linear rescale to 0..1. With a minimum of -1000 and a maximum of
                    // 3000, a voxel of 1000 becomes 2000 / 4000 = 0.5. Padding voxels lie outside
                    // these loops and stay 0.
                    float valueRange = maxValue - minValue;
                    // A volume of one value throughout maps to 0 rather than dividing by a zero range.
                    if (valueRange == 0)
                        valueRange = 1;
                    for (int z = startZ; z < stopZ; z++)
                    {
                        int layerIndex = z * this.volume.ny * this.volume.nx;
                        for (int y = startY; y < stopY; y++)
                        {
                            int yIndex = y * this.volume.nx;
                            for (int x = startX; x < stopX; x++)
                            {
                                int idx = layerIndex + yIndex + x;
                                volColors[idx].r = (volColors[idx].r - minValue) / valueRange;
                                // The rescaled value is copied to alpha as well, just as the 8-bit
                                // cases write their value into both red and alpha.
                                volColors[idx].a = volColors[idx].r;
                            }
                        }
                        // This pass reports the second half of the progress, from 0.5 up to 1.
                        loadingProgressChanged.Invoke(0.5f + progressMultiplier * ((z - startZ + 1) / (float)this.dcmInfo.nz));
                        yield return null;
                    }
                    this.volume.texture.SetPixels(volColors);
                    break;
            }

            // Apply uploads the pixels to the GPU, so it must follow SetPixels. completed is set
            // only afterwards, so a polling caller never sees a texture that is not yet uploaded.
            this.volume.texture.filterMode = FilterMode.Trilinear;
            this.volume.texture.wrapMode = TextureWrapMode.Clamp;
            this.volume.texture.Apply();

            completed.val = true;
        }
    }
}
