/*
 * Builds small DICOM files byte by byte in a fresh temporary folder, loads them through
 * DCM2Volume.loadFile and checks the resulting volume's size, spacing, texture format and pixel
 * values. El encodes one element, and Dcm assembles a whole file from El output, placing decoy
 * nested sequences before the real pixel data. Img supplies the image elements and Px16 packs
 * 16-bit samples. Load drives the loader's enumerator to its end and reports the return code, the
 * done flag and the last progress value. Each test instance owns its folder, created in the
 * constructor and deleted recursively in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using VolumeViewer;
using Xunit;

// DCM2Volume.loadFile on small DICOM files that the tests write themselves.
public class DicomTests : IDisposable
{
    /// <summary>
    /// Transfer syntax UIDs; Dcm compares against Implicit to choose the layout of every element
    /// after the meta group.
    /// </summary>
    const string Explicit = "1.2.840.10008.1.2.1", Implicit = "1.2.840.10008.1.2";
    /// <summary>
    /// A GUID per test instance keeps concurrently running tests from sharing files.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "dicom-" + Guid.NewGuid());

    public DicomTests() { Directory.CreateDirectory(dir); }
    public void Dispose() { Directory.Delete(dir, true); }

    // One element: tag, VR (explicit VR only), length (2 or 4 bytes), value. Items and delimiters: vr null.
    static byte[] El(bool imp, uint tag, string vr, byte[] v, uint len)
    {
        var m = new MemoryStream();
        var w = new BinaryWriter(m);
        // Group then element, each as a little-endian ushort.
        w.Write((ushort)(tag >> 16));
        w.Write((ushort)tag);
        // Items, delimiters, implicit VR and the OB, OW and SQ types take a 4-byte length, and
        // other explicit types take 2. Example: an explicit US element holding 2 bytes is tag (4)
        // + "US" (2) + length (2) + value (2) = 10 bytes.
        bool longLength = imp || vr == null || "OB OW SQ".Contains(vr);
        // Implicit VR and items write no VR at all; long-length explicit VRs are followed by two
        // zero bytes.
        if (!imp && vr != null)
            w.Write(Encoding.ASCII.GetBytes(longLength ? vr + "\0\0" : vr));
        if (longLength)
            w.Write(len);
        else
            w.Write((ushort)len);
        w.Write(v);
        return m.ToArray();
    }

    /// <summary>
    /// The usual form; the five-argument form is called directly only to write uint.MaxValue, the
    /// undefined length, with an empty value.
    /// </summary>
    static byte[] El(bool imp, uint tag, string vr, byte[] v) => El(imp, tag, vr, v, (uint)v.Length);

    static byte[] Cat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();

    // Writes a DICOM file: meta group, the given elements (string: text, int: US), two sequences
    // holding decoy Rows and PixelData (one of defined, one of undefined length), then the pixels.
    string Dcm(string name, string ts, byte[] pixels, params (uint tag, string vr, object val)[] els)
    {
        bool imp = ts == Implicit;
        var w = new BinaryWriter(File.Create(Path.Combine(dir, name)));
        // A 128-byte zero preamble and the DICM marker come before the meta group.
        w.Write(new byte[128]);
        w.Write(Encoding.ASCII.GetBytes("DICM"));
        // The transfer syntax element is always written with explicit VR, even in implicit files,
        // and padded with a NUL to even length.
        w.Write(El(false, 0x00020010, "UI", Encoding.ASCII.GetBytes(ts + (ts.Length % 2 == 1 ? "\0" : ""))));
        foreach (var (tag, vr, val) in els)
        {
            // Ints become 2-byte US values.
            if (val is int n)
                w.Write(El(imp, tag, vr, BitConverter.GetBytes((ushort)n)));
            else
            {
                string s = (string)val;
                // Odd-length strings are padded to even length, with a NUL for UI values and a
                // space otherwise; for example "2.5" becomes "2.5 ".
                w.Write(El(imp, tag, vr, Encoding.ASCII.GetBytes(s.Length % 2 == 1 ? s + (vr == "UI" ? "\0" : " ") : s)));
            }
        }
        // A Rows value of 7 that must not become the image's row count.
        byte[] rows = El(imp, 0x00280010, "US", BitConverter.GetBytes((ushort)7));
        // Item headers always use the implicit layout, since items carry no VR.
        byte[] item = El(true, 0xFFFEE000, null, rows);
        // A defined-length sequence with one item wrapping the decoy Rows.
        w.Write(El(imp, 0x00400275, "SQ", item));
        uint undef = uint.MaxValue;
        byte[] end = new byte[0];
        // An undefined-length sequence whose undefined-length item holds the decoy Rows, a 4-byte
        // decoy PixelData and a nested undefined-length sequence; delimiters close the inner item
        // and sequence first, then the outer ones.
        w.Write(Cat(El(imp, 0x00880200, "SQ", end, undef), El(true, 0xFFFEE000, null, end, undef), rows,
            El(imp, 0x7FE00010, "OB", new byte[4]),
            El(imp, 0x00081115, "SQ", end, undef), El(true, 0xFFFEE000, null, end, undef), El(true, 0xFFFEE00D, null, end),
            El(true, 0xFFFEE0DD, null, end), El(true, 0xFFFEE00D, null, end), El(true, 0xFFFEE0DD, null, end)));
        // With null pixels, the decoy inside the sequence is the only PixelData, which is what the
        // "no pixels" case relies on.
        if (pixels != null)
            w.Write(El(imp, 0x7FE00010, "OW", pixels));
        w.Close();
        return Path.Combine(dir, name);
    }

    // The image elements of a file: columns x rows, samples per pixel, bits allocated and stored, signed, photometric.
    static (uint, string, object)[] Img(int cols, int rows, int samples, int bits, int stored, int signed, string photo, params (uint, string, object)[] more) =>
        new (uint, string, object)[] { (0x00280002, "US", samples), (0x00280004, "CS", photo), (0x00280006, "US", 0),
            (0x00280010, "US", rows), (0x00280011, "US", cols), (0x00280100, "US", bits), (0x00280101, "US", stored),
            (0x00280103, "US", signed) }.Concat(more).ToArray();

    /// <summary>
    /// Each value is cut to 16 bits and written little-endian, so a negative short becomes its
    /// two's-complement pattern; for example, -10 is written as F6 FF.
    /// </summary>
    static byte[] Px16(IEnumerable<int> values) => values.SelectMany(v => BitConverter.GetBytes((ushort)v)).ToArray();

    /// <summary>
    /// Runs the loader's coroutine synchronously; progress keeps only the last value the FloatEvent
    /// reported.
    /// </summary>
    static (DCM2Volume d, int ret, bool done, float progress) Load(string path)
    {
        var d = new DCM2Volume();
        var done = new Ref<bool>();
        var ret = new Ref<int>();
        float progress = 0;
        var ev = new FloatEvent();
        ev.AddListener(p => progress = p);
        var e = d.loadFile(path, VolumeTextureFormat.FromFile, ev, PlanarConfiguration.Unknown, done, ret);
        // Draining the enumerator runs every yield step of the load without a frame loop.
        while (e.MoveNext()) { }
        return (d, ret.val, done.val, progress);
    }

    [Fact]
    public void SeriesLoadsInSliceOrderCentredAndScaled()
    {
        // File i gets location[slice[i]], so sorting by location gives slices 0..4 whatever the
        // file order. The asserted dz of 2.5 matches the spacing element, not these uneven gaps.
        string[] location = { "-5", "2.5", "10", "20", "100" };
        int[] slice = { 3, 0, 4, 1, 2 }; // file i holds slice[i]
        // 5 x 2 pixels, 12 of 16 bits stored (stray high bits), value 1000 + 100 * slice + 10 * y + x
        for (int i = 0; i < 5; i++)
            Dcm("f" + i, Explicit, Px16(Enumerable.Range(0, 10).Select(p => p << 12 | 1000 + 100 * slice[i] + 10 * (p / 5) + p % 5)),
                Img(5, 2, 1, 16, 12, 0, "MONOCHROME2", (0x00280030, "DS", "0.5\\0.25"), (0x00180088, "DS", "2.5"),
                    (0x0020000E, "UI", "1.2.3"), (0x00201041, "DS", location[slice[i]])));
        // Another series, with a different 0x0020000E value and pixel value 4000; merging it would
        // change both nz and the value range.
        Dcm("other", Explicit, Px16(Enumerable.Repeat(4000, 10)),
            Img(5, 2, 1, 16, 12, 0, "MONOCHROME2", (0x0020000E, "UI", "1.2.4"), (0x00201041, "DS", "7")));
        // A non-DICOM file in the same folder that the series scan has to pass over.
        File.WriteAllText(Path.Combine(dir, "notes.txt"), "not dicom");

        // Opening one file, here slice 4, is expected to bring in every file of its series.
        var (d, ret, done, progress) = Load(Path.Combine(dir, "f2"));

        Assert.Equal((1, true, 1f), (ret, done, progress));
        Assert.Equal(5, d.dcmInfo.nz);
        // Five columns and five slices are padded to 8, the two rows stay 2, and the spacing comes
        // from the "0.5\\0.25" and 2.5 elements.
        Assert.Equal((8, 2, 8, 0.5f, 0.25f, 2.5f), (d.volume.nx, d.volume.ny, d.volume.nz, d.volume.dx, d.volume.dy, d.volume.dz));
        Color[] px = d.volume.texture.GetPixels();
        Assert.Equal(8 * 2 * 8, px.Length);
        for (int i = 0; i < px.Length; i++)
        {
            // Padding puts 1 before and 2 after in x and z. Example: i = 17 gives x 0, y 0, z 0,
            // the first stored pixel.
            int x = i % 8 - 1, y = i / 8 % 2, z = i / 16 - 1; // centred: slices at z 1..5, columns at x 1..5
            // Stored values run from 1000 to 1414 once the stray high bits are masked, so v maps
            // to (v - 1000) / 414, and padding reads 0 like the minimum. Example: slice 4, y 1, x
            // 4 gives 414 / 414 = 1.
            float expected = x >= 0 && x < 5 && z >= 0 && z < 5 ? (100 * z + 10 * y + x) / 414f : 0;
            Assert.Equal(expected, px[i].r, 3);
        }
    }

    // One file of 2 x 1 pixels, 2 frames: 8-bit grey (6 bits stored), RGB interlaced and separated.
    [Theory]
    [InlineData(1, 0, 6, new byte[] { 0xC1, 2, 0x43, 0xFF }, new byte[] { 1, 2, 3, 63 })]
    [InlineData(3, 0, 8, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 })]
    [InlineData(3, 1, 8, new byte[] { 1, 4, 2, 5, 3, 6, 7, 10, 8, 11, 9, 12 }, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 })]
    public void EightBitAndRgbKeepTheirBytes(int samples, int planar, int stored, byte[] data, byte[] expected)
    {
        // With 6 bits stored, grey bytes lose their high bits: 0xC1 gives 1, 0x43 gives 3 and 0xFF
        // gives 63. In the separated case, each frame holds an R, a G and a B plane of two bytes
        // each.
        var els = Img(2, 1, samples, 8, stored, 0, samples == 3 ? "RGB" : "MONOCHROME2");
        // Sets the third element, the planar configuration, to 0 (interlaced) or 1 (separated
        // planes).
        els[2].Item3 = planar;
        var (d, ret, done, progress) = Load(Dcm("a", Explicit, data, els));

        // No frame count is written; the two frames match the byte count, 4 bytes over 2 x 1 grey
        // pixels or 12 over RGB.
        Assert.Equal((1, true, 1f, 2), (ret, done, progress, d.volume.nz));
        Assert.Equal(samples == 3 ? TextureFormat.RGB24 : TextureFormat.Alpha8, d.volume.texture.format);
        Color32[] px = d.volume.texture.GetPixels32();
        // Grey values are read back from alpha and RGB values from r, g and b, in texture order.
        byte[] actual = px.SelectMany(c => samples == 3 ? new[] { c.r, c.g, c.b } : new[] { c.a }).ToArray();
        Assert.Equal(expected, actual);
    }

    // One file of 2 x 1 pixels, 2 frames, 16 bits: MONOCHROME1 inverted, signed, implicit VR.
    [Theory]
    [InlineData("MONOCHROME1", 0, Explicit, new short[] { 10, 20, 30, 50 }, new float[] { 1, 0.75f, 0.5f, 0 })]
    [InlineData("MONOCHROME2", 1, Explicit, new short[] { -10, 30, -50, 50 }, new float[] { 0.4f, 0.8f, 0, 1 })]
    [InlineData("MONOCHROME2", 0, Implicit, new short[] { 10, 20, 30, 50 }, new float[] { 0, 0.25f, 0.5f, 1 })]
    [InlineData("MONOCHROME2", 0, Explicit, new short[] { 7, 7, 7, 7 }, new float[] { 0, 0, 0, 0 })] // one value throughout
    public void SixteenBitScalesToRange(string photo, int signed, string ts, short[] values, float[] expected)
    {
        // Examples: MONOCHROME1 maps 10..50 onto 0..1 and then inverts it to 1, 0.75, 0.5, 0;
        // signed data maps -50..50, so -10 gives 0.4; a constant value gives 0 everywhere.
        var (d, ret, done, progress) = Load(Dcm("a", ts, Px16(values.Select(v => (int)v)), Img(2, 1, 1, 16, 16, signed, photo)));

        Assert.Equal((1, true, 1f, 2), (ret, done, progress, d.volume.nz));
        // A half-float texture, hence the 3-digit tolerance below.
        Assert.Equal(TextureFormat.RHalf, d.volume.texture.format);
        Color[] px = d.volume.texture.GetPixels();
        for (int i = 0; i < 4; i++)
            Assert.Equal(expected[i], px[i].r, 3);
    }

    [Theory]
    [InlineData("missing")]
    [InlineData("1.2.840.10008.1.2.4.50")]
    [InlineData("no pixels")]
    public void BadFilesReturnZero(string kind)
    {
        string path = Path.Combine(dir, "a");
        // The "missing" case writes no file; the other two use an unlisted transfer syntax or lack
        // the real PixelData.
        if (kind != "missing")
            Dcm("a", kind == "no pixels" ? Explicit : kind, kind == "no pixels" ? null : new byte[4], Img(2, 1, 1, 16, 16, 0, "MONOCHROME2"));

        var (d, ret, done, progress) = Load(path);

        // Failures return 0 but still mark the load done.
        Assert.Equal((0, true), (ret, done));
    }
}
