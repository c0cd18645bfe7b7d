/*
 * Builds three stacks of image slices at startup and hangs them under three parent objects found
 * by name. Start first removes children tagged "slide" from brain_bone and picks resource path
 * prefixes from the model string. It then loads numbered textures in three loops, wrapping each in
 * a sprite on its own object with the cross-section shader, a shared ramp texture and a cutting
 * component. One counter, height_counter, runs through all three loops, so each stack begins along
 * z where the previous one ended.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoadX3 : MonoBehaviour {
    /// <summary>
    /// Selects the resource prefixes in Start; only "brain3" sets them, and every other value keeps
    /// their initial values.
    /// </summary>
    public string model;
    public Shader CrossSectionShader;
    GameObject bone_parent, bone_BSA, bone_BSC, bone_BSS;

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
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
        // All four lookups must find their object, or the transform accesses below throw.
        bone_parent = GameObject.Find("brain_bone");
        bone_BSA = GameObject.Find("brain_bone_BSA");
        bone_BSC = GameObject.Find("brain_bone_BSC");
        bone_BSS = GameObject.Find("brain_bone_BSS");

        var name_begin1 = "";
        var name_begin2 = "";
        var name_begin3 = "";
        Texture2D tex_lut = new Texture2D(256, 24);
        Destroy(tex_lut);
        // Every slice material shares this loaded "lut41" asset as _RampTex.
        tex_lut = Resources.Load<Texture2D>("lut41");

        switch (model)
        {
            case "brain1":
                break;
            case "brain2":
                break;
            case "knee":
                break;
            case "human1":
                break;
            case "human2":
                break;
            case "human3":
                break;
            case "blood":
                break;
            case "blood2":
                break;
            case "brain3":
                name_begin1 = "BSA/bsa";
                name_begin2 = "BSC/bsc";
                name_begin3 = "BSS/bss";
                break;
            case "abd":
                break;
        }

        // Destroy takes effect at the end of the frame, so the old slices still exist while the
        // new ones are built.
        foreach (Transform child in bone_parent.transform)
        {
            if (child.tag == "slide")
            {
                Destroy(child.gameObject);
            }
        }

        System.GC.Collect();

        //BSA
        var height_counter = 0;
        int i = 1;
        // Odd indices 1 to 397 give 199 slices; each texture must load, since its width is read
        // right away.
        for (i = 1; i < 399; i += 2)
        {
            Texture2D tex1 = Resources.Load<Texture2D>(name_begin1 + i);
            // Pivot (0,0) is the bottom-left corner; at 100 pixels per unit a 200-pixel-wide image
            // spans 2 units, or 1 after the 0.5 scale.
            Sprite mySprite1 = Sprite.Create(tex1, new Rect(0, 0, tex1.width, tex1.height), new Vector2(0, 0), 100.0f);

            GameObject quad1 = new GameObject("quad");
            SpriteRenderer quad1_renderer = quad1.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer;
            quad1.name = "BSA_" + i;
            // Slice k sits at z = 2k × 0.0065 − 0.32, so the first is at −0.32 and the second at
            // −0.307.
            quad1.transform.position = new Vector3(-1.5F, -1, height_counter * 0.0065F - 0.32f);
            quad1.transform.eulerAngles = new Vector3(0, 0, 0);
            quad1.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            quad1_renderer.sprite = mySprite1;

            // Renderer.material returns this object's own material instance, so each slice keeps
            // separate shader and threshold settings.
            quad1.GetComponent<Renderer>().material.shader = CrossSectionShader;
            quad1.GetComponent<Renderer>().material.SetTexture("_RampTex", tex_lut);
            quad1.GetComponent<Renderer>().material.SetFloat("_CutOffThreshold", 0.8f);
            quad1.AddComponent<OnePlaneCuttingController>();
            quad1.tag = "slide";

            //add parent
            quad1.transform.parent = bone_BSA.transform;

            height_counter = height_counter + 1;
            height_counter = height_counter + 1;
        }

        //BSC
        for (i = 1; i < 512; i += 2)
        {
            // These 256 slices use odd indices 1 to 511 and a spacing of 0.0045; height_counter
            // arrives at 398, so the first sits at 398 × 0.0045 − 0.32 = 1.471.
            Texture2D tex2 = Resources.Load<Texture2D>(name_begin2 + i);
            Sprite mySprite2 = Sprite.Create(tex2, new Rect(0, 0, tex2.width, tex2.height), new Vector2(0, 0), 100.0f);

            GameObject quad2 = new GameObject("quad");
            SpriteRenderer quad2_renderer = quad2.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer;
            quad2.name = "BSC_" + i;
            quad2.transform.position = new Vector3(-1.5F, -1, height_counter * 0.0045F - 0.32f);
            quad2.transform.eulerAngles = new Vector3(0, 0, 0);
            quad2.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            quad2_renderer.sprite = mySprite2;

            quad2.GetComponent<Renderer>().material.shader = CrossSectionShader;
            quad2.GetComponent<Renderer>().material.SetTexture("_RampTex", tex_lut);
            quad2.GetComponent<Renderer>().material.SetFloat("_CutOffThreshold", 0.8f);
            quad2.AddComponent<OnePlaneCuttingController>();
            quad2.tag = "slide";

            quad2.transform.parent = bone_BSC.transform;
            height_counter = height_counter + 1;
            height_counter = height_counter + 1;
        }

        //BSS
        for (i = 1; i < 512; i += 2)
        {
            // The counter starts this stack at 910, placing its first slice at 3.775 before the
            // parent rotation below.
            Texture2D tex3 = Resources.Load<Texture2D>(name_begin3 + i);
            Sprite mySprite3 = Sprite.Create(tex3, new Rect(0, 0, tex3.width, tex3.height), new Vector2(0, 0), 100.0f);

            GameObject quad3 = new GameObject("quad");
            SpriteRenderer quad3_renderer = quad3.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer;
            quad3.name = "BSS_" + i;
            quad3.transform.position = new Vector3(-1.5F, -1, height_counter * 0.0045F - 0.32f);
            quad3.transform.eulerAngles = new Vector3(0, 0, 0);
            quad3.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            quad3_renderer.sprite = mySprite3;

            quad3.GetComponent<Renderer>().material.shader = CrossSectionShader;
            quad3.GetComponent<Renderer>().material.SetTexture("_RampTex", tex_lut);
            quad3.GetComponent<Renderer>().material.SetFloat("_CutOffThreshold", 0.8f);
            quad3.AddComponent<OnePlaneCuttingController>();
            quad3.tag = "slide";

            quad3.transform.parent = bone_BSS.transform;
            height_counter = height_counter + 1;
            height_counter = height_counter + 1;
        }
        // Done after every slice is attached, so the whole third stack turns about its parent's
        // pivot.
        bone_BSS.transform.eulerAngles = new Vector3(180, -90, 90);
    }
}
