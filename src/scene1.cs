/*
 * Builds stacks of image slices as sprite quads. Start loads 216 local textures into quads under
 * "brain_bone" and then starts a coroutine. The coroutine downloads an XML index, copies each
 * imageSet's fields into parallel arrays in document order, and downloads the images of set 0 into
 * quads under "brain_soft" and those of set 1 under "brain_bone". Every quad gets
 * CrossSectionShader, a OnePlaneCuttingController and the "slide" tag, which MoveViewer searches
 * for when it changes thresholds, ramps and shaders.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using UnityEngine;




public class Scene1 : MonoBehaviour
{

    public Shader CrossSectionShader;

    private string imgURL;

    /// <summary>
    /// Index fetched by addImage2Stage. Because this is a public serialized field, a value saved in
    /// the scene or prefab replaces this initializer.
    /// </summary>
    public string URLString = "http://dicom-host.example/DICOM/index.xml";
    /// <summary>
    /// Parallel arrays filled by position from the imageSet elements, so slot 0 is the first set in
    /// the index. They hold 15 sets; a 16th stops the coroutine with an IndexOutOfRangeException.
    /// </summary>
    string[] title = new string[15];
    int[] numberOfFile = new int[15];
    string[] fileName = new string[15];

    int[] imageSizeHeight = new int[15];
    int[] imageSizeWidth = new int[15];

    string[] path = new string[15];
    string[] fileType = new string[15];

    int[] startIndex = new int[15];

    private void Start()
    {
        GameObject parent = GameObject.Find("brain_bone");
        GameObject soft_parent = GameObject.Find("brain_soft");



        // Resource names run from "image00375" for i = 0 to "image00590" for i = 215. A missing
        // resource makes Load return null, and the next line then throws.
        for (int i = 0; i < 216; i++)
        {
            Texture2D textureFile = Resources.Load<Texture2D>("CT_IS_bone_1MM/image00" + (i + 375));

            // Pivot at the bottom-left corner, 100 pixels per world unit.
            Sprite sprite = Sprite.Create(textureFile,
                new Rect(0, 0, textureFile.width, textureFile.height),
                new Vector2(0, 0), 100);

            // Slices stack along z 0.00075 apart starting at 0.1, so slice 215 sits at 0.26125.
            // Assigning transform.parent afterwards keeps world position, rotation and scale, so
            // these are world values.
            GameObject quad = new GameObject("quad")
            {
                name = "quad_brain_bone_" + i,
                transform =
                {
                    position = new Vector3(-0.3f, 1.1f, (i * 0.00075f + 0.1f)),
                    eulerAngles = new Vector3(0, 0, 0),
                    localScale = new Vector3(0.05f, 0.05f, 0.05f)
                }
            };

            (quad.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = sprite;
            quad.GetComponent<Renderer>().material.shader = CrossSectionShader;
            quad.AddComponent<OnePlaneCuttingController>();
            quad.transform.parent = parent.transform;
            quad.tag = "slide";

        }
        Debug.Log("finished loading local resource");

        Debug.Log("start addImage2Stage function");
        StartCoroutine(addImage2Stage(0));

        Debug.Log("finished start function");
    }


    /// <summary>
    /// id is only logged. Each download is awaited in turn, so slices are added one per finished
    /// request.
    /// </summary>
    IEnumerator addImage2Stage(int id)
    {
        // this is to test if the brainSwitchButton is working.
        Debug.Log("user picked " + id);

        Debug.Log("load xml from url");
        string url = URLString;

        WWW wwwxml = new WWW(url);
        yield return wwwxml;

        Debug.Log("got the xml : " + wwwxml.text);

        // A failed or non-XML download makes Parse throw, which ends the coroutine before any
        // remote quads are added.
        XDocument xdoc = XDocument.Parse(wwwxml.text);
        // Matches imageSet elements at any depth, in document order.
        List<XElement> items = xdoc.Descendants().Where(n => (n.Name == "imageSet")).ToList();

        int counter = 0;
        foreach (XElement model in items)
        {
            title[counter] = model.Element("title").Value;

            // A missing child element throws at .Value, and a non-numeric count throws in
            // int.Parse; either one stops the coroutine.
            numberOfFile[counter] = int.Parse(model.Element("numberOfFile").Value);

            fileName[counter] = model.Element("fileName").Value;

            imageSizeHeight[counter] = int.Parse(model.Element("imageSizeHeight").Value);

            imageSizeWidth[counter] = int.Parse(model.Element("imageSizeWidth").Value);

            path[counter] = model.Element("path").Value;

            fileType[counter] = model.Element("fileType").Value;

            startIndex[counter] = int.Parse(model.Element("startIndex").Value);

            counter++;
        }


        Debug.Log("got all the data.");


        GameObject soft_parent = GameObject.Find("brain_soft");

        // Counts default to 0, so if the index lists fewer than two sets, the loop for a missing
        // set does nothing.
        for (int i = 0; i < numberOfFile[0]; i++)
        {
            // File numbers start at startIndex. With path "a/", fileName "s", startIndex 5 and
            // fileType "png", i = 0 requests "a/s5.png".
            imgURL = path[0] + fileName[0] + (i + startIndex[0]) + "." + fileType[0];

            WWW www = new WWW(imgURL);
            yield return www;

            Texture2D texture = www.texture;
            // The texture is taken from the request before Dispose releases it.
            www.Dispose();
            Sprite sprite = Sprite.Create(texture,
                new Rect(0, 0, texture.width, texture.height),
                new Vector2(0, 0), 100);

            // Downloaded slices are 0.0015 apart starting at z = 1, so slice 10 sits at 1.015.
            // Their scale is twice that of the local slices.
            GameObject quad = new GameObject("quad")
            {
                name = "quad_brain_bone_" + i,
                transform =
                {
                    position = new Vector3(1.5f, 1, i * 0.0015f + 1),
                    eulerAngles = new Vector3(0, 0, 0),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            };

            (quad.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = sprite;
            quad.GetComponent<Renderer>().material.shader = CrossSectionShader;
            quad.AddComponent<OnePlaneCuttingController>();
            quad.transform.parent = soft_parent.transform;
            quad.tag = "slide";

            Debug.Log("i am loading from url " + i);
        }


        GameObject bone_parent = GameObject.Find("brain_bone");
        // Set 1 goes under brain_bone beside the 216 local slices, so it moves and scales together
        // with them.
        for (int i = 0; i < numberOfFile[1]; i++)
        {
            imgURL = path[1] + fileName[1] + (i + startIndex[1]) + "." + fileType[1];

            WWW www = new WWW(imgURL);
            yield return www;

            Texture2D texture = www.texture;
            www.Dispose();
            Sprite sprite = Sprite.Create(texture,
                new Rect(0, 0, texture.width, texture.height),
                new Vector2(0, 0), 100);

            GameObject quad = new GameObject("quad")
            {
                name = "quad_brain_soft_" + i,
                transform =
                {
                    position = new Vector3(1.5f, 1, i * 0.0015f + 1),
                    eulerAngles = new Vector3(0, 0, 0),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            };

            (quad.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = sprite;
            quad.GetComponent<Renderer>().material.shader = CrossSectionShader;
            quad.AddComponent<OnePlaneCuttingController>();
            quad.transform.parent = bone_parent.transform;
            quad.tag = "slide";

            Debug.Log("i am loading from url " + i);

        }
        Debug.Log("finished build model from url");
    }



}
