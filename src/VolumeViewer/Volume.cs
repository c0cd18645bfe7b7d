/*
 * Holds one volume's sizes nx, ny and nz, its dx, dy and dz, voxel count, texture format and 3D
 * texture; these stay zero or null until set.
 */
using UnityEngine;

namespace VolumeViewer
{
    public class Volume
    {
        public int nx = 0;
        public int ny = 0;
        public int nz = 0;
        public float dx = 0;
        public float dy = 0;
        public float dz = 0;
        public int numVoxels = 0;
        public TextureFormat format;
        public Texture3D texture = null;
    }
}
