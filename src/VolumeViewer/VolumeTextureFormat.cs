namespace VolumeViewer
{
    /// <summary>
    /// FromFile comes first, so it is the default value of the enum.
    /// </summary>
    public enum VolumeTextureFormat
    {
        FromFile, //keep the format that fits the file
        Alpha8,
        RFloat,
        RHalf,
        RGB24,
        RGBA32,
        ARGB32,
        RGBAFloat,
        RGBAHalf
    }
}
