namespace VolumeViewer
{
    /// <summary>
    /// Unknown comes first, so each member is its file value plus one.
    /// </summary>
    public enum PlanarConfiguration
    {
        Unknown,
        Interlaced, //0 in the file: RGBRGB...
        Separated //1 in the file: RR...GG...BB...
    }
}
