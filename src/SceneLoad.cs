/*
 * Start copies a stored case record from PlayerPrefs into c, then uses the model field to pick a
 * run of numbered slice images from Resources. It removes the slide-tagged children of brain_bone
 * and builds a new stack from every second image as sprite quads under that object. Each quad gets
 * the cross-section shader, a lookup texture, an optional bump texture and a
 * OnePlaneCuttingController. Finally the whole stack is scaled and moved through its parent.
 * Awake, OnEnable and OnSceneLoaded only log. NormalMap derives a normal-map texture from a
 * grayscale source and writes it to disk.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.IO;
using System;
public class SceneLoad : MonoBehaviour
{
    public string model; 
    public Shader CrossSectionShader;
    public caseList c;
    GameObject bone_parent;

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("OnSceneLoaded: " + scene.name);
    }

    void Awake()
    {
        Debug.Log("Awake");
    }

    void OnEnable()
    {
        Debug.Log("OnEnable called");
    }
    void Start()
    {
        // The scene needs an object named brain_bone, because the cleanup and parenting below
        // dereference it without a check.
        bone_parent = GameObject.Find("brain_bone");
        // Keys missing from PlayerPrefs read as zero for the numeric fields, so with no stored
        // case the logged id is 0.
        c.id = PlayerPrefs.GetInt("id");
        c.id = PlayerPrefs.GetInt("id");
        c.patientId = PlayerPrefs.GetString("patientId");
        c.title = PlayerPrefs.GetString("title");
        c.numberOfFile = PlayerPrefs.GetInt("numberOfFile");
        c.path = PlayerPrefs.GetString("path");
        c.fileName = PlayerPrefs.GetString("fileName");
        c.imageHeight = PlayerPrefs.GetInt("imageHeight");
        c.imageWidth = PlayerPrefs.GetInt("imageWidth");
        c.fileType = PlayerPrefs.GetString("fileType");
        c.startIndex = PlayerPrefs.GetInt("startIndex");
        c.spaceBetweenSlices = PlayerPrefs.GetFloat("spaceBetweenSlices");
        c.sliceThickness = PlayerPrefs.GetFloat("sliceThickness");
        c.pixelSpacing = PlayerPrefs.GetFloat("pixelSpacing");
        c.enterDate = PlayerPrefs.GetString("enterDate");
        c.deleteDate = PlayerPrefs.GetString("deleteDate");
        c.status = PlayerPrefs.GetString("status");
        c.ownerId = PlayerPrefs.GetString("ownerId");
        Debug.Log("selected id:"+c.id);

        string file_assets_url;
        int number_of_assets;
        int asset_index;
        float inter_slice_width;

        // These values stay in force when model matches no case: the brain1 prefix and range, but
        // with a spacing of 0.00075 instead of 0.0075.
        file_assets_url = "CT_IS_bone_1MM/image00";
        asset_index = 375;
        number_of_assets = 591;
        inter_slice_width = 0.00075f;
        string file_bump_url = "";
        Texture2D tex_lut = new Texture2D(256, 24); //바뀌지 않으면 바꿀 필요 없음.
        UnityEngine.Object.Destroy(tex_lut);
        tex_lut = Resources.Load<Texture2D>("lut41"); ; //바뀌지 않으면 바꿀 필요 없음.

        // Each case sets the resource prefix, the first index, an exclusive end index, the z
        // spacing and, for brain3 and the lung sets, a bump prefix. The end is an index bound, not
        // a count: human2 visits 1255 up to 1655, which gives 201 slices.
        switch (model)
        {
            case "brain1":
                file_assets_url = "CT_IS_bone_1MM/image00";
                asset_index = 375;
                number_of_assets = 591;
                inter_slice_width = 0.0075f;
                break;
            case "brain2":
                file_assets_url = "CT_IS_soft_1MM/image00";
                asset_index = 134;
                number_of_assets = 350;
                inter_slice_width = 0.0075f;
                break;
            case "knee":
                file_assets_url = "knee/knee";
                asset_index = 0;
                number_of_assets = 256;
                inter_slice_width = 0.0075f;
                break;
            case "human1":
                file_assets_url = "human/rgb";
                asset_index = 1001;
                number_of_assets = 1255;
                inter_slice_width = 0.0055f;
                break;
            case "human2":
                file_assets_url = "human/rgb";
                asset_index = 1255;
                number_of_assets = 1656;
                inter_slice_width = 0.0055f;
                break;
            case "human3":
                file_assets_url = "human/rgb";
                asset_index = 1656;
                number_of_assets = 2030;
                inter_slice_width = 0.0055f;
                break;
            case "blood":
                file_assets_url = "blood/blood";
                asset_index = 1;
                number_of_assets = 218;
                inter_slice_width = 0.0055f;
                break;
            case "blood2":
                file_assets_url = "blood2/";
                asset_index = 0;
                number_of_assets = 100;
                inter_slice_width = 0.0055f;
                break;
            case "brain3":
                file_assets_url = "brain_045_399_image/brain3_image_";
                asset_index = 1;
                number_of_assets = 399;
                inter_slice_width = 0.0065f;
                file_bump_url = "brain_045_399_bump/brain3_bump_";
                break;
            case "abd":
                file_assets_url = "4666_png/abd_";
                asset_index = 1;
                number_of_assets = 697;
                inter_slice_width = 0.0063f;
                break;
            case "lung1":
                file_assets_url = "lung_1/lung_1_";
                asset_index = 0;
                number_of_assets = 398;
                inter_slice_width = 0.0063f;
                file_bump_url = "lung_1_bump/lung_1_";
                break;
            case "lung2":
                file_assets_url = "lung_2/lung_2_";
                asset_index = 0;
                number_of_assets = 398;
                inter_slice_width = 0.0063f;
                file_bump_url = "lung_2_bump/lung_2_";
                break;
            case "lung3":
                file_assets_url = "lung_3/lung_3_";
                asset_index = 0;
                number_of_assets = 351;
                inter_slice_width = 0.0063f;
                file_bump_url = "lung_3_bump/lung_3_";
                break;
            case "lung4":
                file_assets_url = "lung_4/lung_4_";
                asset_index = 0;
                number_of_assets = 351;
                inter_slice_width = 0.0063f;
                file_bump_url = "lung_4_bump/lung_4_";
                break;
            case "lung5":
                file_assets_url = "lung_5/lung_5_";
                asset_index = 0;
                number_of_assets = 726;
                inter_slice_width = 0.0063f;
                file_bump_url = "lung_5_bump/lung_5_";
                break;
            default:
                break;
        }
        //scene init
        foreach (Transform child in bone_parent.transform)
        {
            if (child.tag == "slide")
            {
                UnityEngine.Object.Destroy(child.gameObject);

            }
        }
        // Forces a managed garbage collection before the new batch of textures loads.
        GC.Collect();

        int inter_for_loop = 0; //만들어진 이미지에 대한 갯수 카운팅 및 변수.
        // Steps by two, so every second image is used: knee visits 0, 2, …, 254, which is 128
        // slices. Each visited index must exist as a texture resource, because its width is read
        // at once.
        for (int i = asset_index; i < number_of_assets; i = i + 1 + 1)
        {
            Texture2D sp = Resources.Load<Texture2D>(file_assets_url + i);
            Sprite spp = Sprite.Create(sp, new Rect(0.0f, 0.0f, sp.width, sp.height), new Vector2(0.0f, 0.0f), 100.0f);

            Texture2D bumptex = new Texture2D(512,512); //바뀌지 않으면 바꿀 필요 없음.
            UnityEngine.Object.Destroy(bumptex);
            // Replaces the 512 by 512 texture just made and destroyed; a missing bump resource
            // leaves null here.
            bumptex = Resources.Load<Texture2D>(file_bump_url + i); 

            GameObject NewObject = new GameObject("quad")
            {
                name = "quad_brain_bone_" + i,
                transform =
                {
                    position = new Vector3(-1.5f, -1f, inter_for_loop * inter_slice_width-0.32f), //inter_for_loop helps transform along z axis.
                    eulerAngles = new Vector3(0, 0, 0),
                    localScale = new Vector3(0.5f, 0.5f, 0.5f)
                }
            };
            (NewObject.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = spp;
            NewObject.GetComponent<Renderer>().material.shader = CrossSectionShader;
            // These names must match properties of CrossSectionShader to have an effect. All
            // slices share one lookup texture, while the bump texture is per index.
            NewObject.GetComponent<Renderer>().material.SetTexture("_RampTex", tex_lut);
            NewObject.GetComponent<Renderer>().material.SetTexture("_BumpMap", bumptex);
            NewObject.GetComponent<Renderer>().material.SetFloat("_CutOffThreshold", 0.8f);
            NewObject.GetComponent<Renderer>().material.SetFloat("_CutOffThresholdMin", 0.9f);
            NewObject.AddComponent<OnePlaneCuttingController>();
            NewObject.transform.parent = bone_parent.transform;
            NewObject.tag = "slide";

            inter_for_loop = inter_for_loop+1 + 1;
        }
        // Runs after every slice is parented, so scaling by three and moving to (1, 1, 5) carries
        // the whole stack, spacing included, as one unit.
        bone_parent.transform.localScale = new Vector3(3f, 3f, 3f);
        bone_parent.transform.position = new Vector3(1f, 1f, 5f);

    }
    private Texture2D NormalMap(Texture2D source, float strength, string fileName)
    {
        // Keeps each scaled gray value within 0 to 1, so each neighbor difference stays within −1
        // to 1.
        strength = Mathf.Clamp(strength, 0.0F, 1.0F);
        Texture2D normalTexture = new Texture2D(source.width, source.height, TextureFormat.ARGB32, true);
        for (int i = 0; i < normalTexture.height; i++)
        {
            for (int j = 0; j < normalTexture.width; j++)
            {
                // Edge pixels read neighbors outside the image, which return values according to
                // the source's wrap mode. The source must be readable from script for GetPixel to
                // work.
                float xLeft = source.GetPixel(j - 1, i).grayscale * strength;
                float xRight = source.GetPixel(j + 1, i).grayscale * strength;
                float yUp = source.GetPixel(j, i - 1).grayscale * strength;
                float yDown = source.GetPixel(j, i + 1).grayscale * strength;
                // Maps a difference from −1..1 onto 0..1, and a flat area gives 0.5. With strength
                // 0.5, left gray 1 and right gray 0, xDelta = (0.5 + 1) × 0.5 = 0.75.
                float xDelta = ((xLeft - xRight) + 1) * 0.5f;
                float yDelta = ((yUp - yDown) + 1) * 0.5f;
                // Red and green carry the two slopes, blue is fixed at 1, and alpha repeats the
                // vertical slope.
                normalTexture.SetPixel(j, i, new Color(xDelta, yDelta, 1.0f, yDelta));
            }
        }

        // Uploads the pixels and rebuilds the mipmaps requested in the constructor before
        // encoding.
        normalTexture.Apply();
        // The path is relative to the working directory, and an existing file there is
        // overwritten.
        File.WriteAllBytes("Assets/NormalMap.png", normalTexture.EncodeToPNG());
        return normalTexture;
    }
}
