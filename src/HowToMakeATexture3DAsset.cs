using UnityEngine;
using System.Collections;

public class HowToMakeATexture3DAsset : MonoBehaviour {

	void Start () {
		StartCoroutine(makeTexture3D());

	}
	
	IEnumerator makeTexture3D() {
		// this example gives each slice of the 3D texture a
		// some pseudorandom colors.

		// arbitrary dimensions for this example
		int xDim = 16;
		int yDim = 16;
		int zDim = 16;

		// 16 * 16 * 16 = 4096 voxels.
		int numTexShort = (xDim*yDim*zDim);

		Color[] volumeColors = new Color[numTexShort];

		//go through all planes
		int index = 0;
		// x varies fastest, then y, then z, matching the SetPixels layout index = x + y*16 +
		// z*256.
		for (int k = 0; k < zDim; k++){
            // Yielding once per z-slice spreads the fill over 16 frames.
            yield return null;
			for (int j = 0; j < yDim; j++){
				for (int i = 0; i < xDim; i++){
                    volumeColors [index] = new Color (UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value, UnityEngine.Random.value);
                    index++;
                }
            }
        }

        yield return null;

		Texture3D generatedVolumeTexture3D = new Texture3D(
            xDim, 
            yDim, 
            zDim, 
            TextureFormat.ARGB32, 
            false);

		// Point filtering and clamping show each voxel as one block with no wrap at the edges.
		generatedVolumeTexture3D.filterMode = FilterMode.Point;
		generatedVolumeTexture3D.wrapMode = TextureWrapMode.Clamp;

		generatedVolumeTexture3D.SetPixels(volumeColors);
		
		//main thread code, immediate effect on texture.
		generatedVolumeTexture3D.Apply();

        yield return null;

	}
}
