// Stand-in for the phone gallery plug-in (NativeGallery), a device: SaveImageToGallery writes the
// texture as a PNG to <NativeGallery.Folder>/<album>/<file> and answers Granted.
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission
    {
        Denied = 0,
        Granted = 1,
        ShouldAsk = 2
    }

    public delegate void MediaSaveCallback(bool success, string path);

    /// <summary>The gallery's folder on this machine (a setting).</summary>
    public static string Folder = Path.Combine(Path.GetTempPath(), "gallery");

    public static Permission SaveImageToGallery(Texture2D image, string album, string filenameFormatted, MediaSaveCallback callback)
    {
        string path = Path.Combine(Folder, album, filenameFormatted);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, image.EncodeToPNG());
        callback?.Invoke(true, path);
        return Permission.Granted;
    }
}
