/*
 * Rebuilds a stack of image slices under the brain_bone object when another collider leaves this
 * one's trigger. The model name selects a resource path prefix, an index range and a z spacing.
 * The old slices are destroyed, and each image becomes a sprite quad that uses the cross-section
 * shader and is tagged slide. Entering the trigger tints this object, resets brain_bone's box
 * collider, shows its centre on the label-tagged text and moves CubeP there.
 */
using UnityEngine;

public class ChangeModel : MonoBehaviour
{
    public Shader CrossSectionShader;
    Material originalMat;
    public Color color1;
    public Color color2;
    GameObject bone_parent;
    GameObject cube;
    public string model = "brain1";

    void Start()
    {

        originalMat = GetComponent<Renderer>().material;

        // Start replaces both colours with this object's material colour, overwriting any
        // Inspector values. color2 is that colour with its red channel set to zero.
        color1 = originalMat.color;
        color2 = originalMat.color;
        color2.r = 0;
        
        bone_parent = GameObject.Find("brain_bone");
        cube = GameObject.Find("CubeP");

    }

    void OnTriggerExit()
    {
        // These defaults match the brain1 case, so a model name that no case matches loads the
        // brain1 set.
        string pathname = "CT_IS_bone_1MM/image00";
        int st = 375;
        int end = 591;
        float z_interv = 0.00075f;
        switch (model)
        {
            case "brain1":
                pathname = "CT_IS_bone_1MM/image00";
                st = 375;
                end = 591;
                z_interv = 0.00075f;
                break;
            case "brain2":
                pathname = "CT_IS_soft_1MM/image00";
                st = 134;
                end = 350;
                z_interv = 0.00075f;
                break;
            case "knee":
                pathname = "knee";
                st = 0;
                end = 256;
                z_interv = 0.00075f;
                break;
            case "human1":
                pathname = "rgb";
                st = 1001;
                end = 1255;
                z_interv = 0.00055f;
                break;
            case "human2":
                pathname = "rgb";
                st = 1255;
                end = 1656;
                z_interv = 0.00055f;
                break;
            case "human3":
                pathname = "rgb";
                st = 1656;
                end = 2030;
                z_interv = 0.00055f;
                break;
            case "blood":
                pathname = "blood/blood";
                st = 1;
                end = 218;
                z_interv = 0.00055f;
                break;

        }
        // Every slice from the previous load is removed before the new set is built. Destroy takes
        // effect at the end of the frame.
        foreach (Transform child in bone_parent.transform)
        {
            Destroy(child.gameObject);
        }
        System.GC.Collect();
        // The sprites and material instances of the slices destroyed above are freed with them.
        Resources.UnloadUnusedAssets();
        bone_parent.transform.position = new Vector3(0.087f, 2.046f, -0.943f);
        BoxCollider cubecollider = bone_parent.GetComponent<BoxCollider>();
        cubecollider.center = new Vector3(-2.26651f, -1.647582f, -0.5358511f);
        cubecollider.size = new Vector3(0.3143028f, 0.5150648f, 0.4233878f);

        int z = 0;
        // end is exclusive, so brain1 loads indices 375 to 590, which is 216 slices. Each resource
        // name is the prefix followed by the index, for example CT_IS_bone_1MM/image00375.
        for (int i = st; i < end; i++)
        {

            Texture2D t1now = Resources.Load<Texture2D>(pathname + i);
            Rect newrect = new Rect(0, 0, t1now.width, t1now.height);
            // The pivot is at the lower-left corner, at 100 pixels per unit, before the 0.05 scale
            // below.
            Sprite newsprite = Sprite.Create(t1now, newrect, new Vector2(0, 0), 100);

            GameObject gameObject = new GameObject("quad");
            gameObject.name = "quad_brain_bone_" + i;
            // Slices stack along z, each z_interv further than the last. The tenth slice of brain1
            // (z = 9) sits at 9 × 0.00075 + 0.1 = 0.10675.
            gameObject.transform.position = new Vector3(-0.3f, 1.1f, z * z_interv + 0.1f);
            gameObject.transform.eulerAngles = new Vector3(0f, 0f, 0f);
            gameObject.transform.localScale = new Vector3(0.05f, 0.05f, 0.05f);

            (gameObject.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = newsprite;
            // Reading material gives each slice its own material instance, so shader values can be
            // set per slice. The slide tag lets the threshold script find all slices.
            gameObject.GetComponent<Renderer>().material.shader = CrossSectionShader;
            gameObject.AddComponent<OnePlaneCuttingController>();
            gameObject.transform.parent = bone_parent.transform;
            gameObject.tag = "slide";
            z++;
        }

        // The colour returns to color1 only after the reload loop has finished, ending the tint
        // set on entry.
        gameObject.GetComponent<Renderer>().material.color = color1;
        
    }

    void OnTriggerEnter()
    {
        gameObject.GetComponent<Renderer>().material.color = color2;

        BoxCollider cubecollider = bone_parent.GetComponent<BoxCollider>();

        // The collider gets the same fixed bounds as after a reload. Its centre is then written to
        // the label text and used as CubeP's position.
        cubecollider.center = new Vector3(-2.26651f, -1.647582f, -0.5358511f);
        cubecollider.size = new Vector3(0.3143028f, 0.5150648f, 0.4233878f);
        TextMesh labeltx = (TextMesh)GameObject.FindWithTag("label").GetComponent(typeof(TextMesh));
        labeltx.text = cubecollider.center.x + " " + cubecollider.center.y + " " + cubecollider.center.z;

        GameObject.Find("CubeP").transform.position = (Vector3)cubecollider.center;

    }
}
