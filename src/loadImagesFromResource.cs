/*
 * Builds stacks of image slices as sprite objects. Start synchronously loads 216 textures from
 * Resources into "brain_bone", then starts addImage2Stage. That coroutine downloads an XML index,
 * reads its imageSet entries into parallel arrays, and downloads the slices of the first two sets
 * one at a time. Set 0 is parented under "brain_soft" and set 1 under "brain_bone". Every slice
 * gets CrossSectionShader, a OnePlaneCuttingController and the tag "slide".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Diagnostics;

public class loadImagesFromResource : MonoBehaviour
{
    public Shader CrossSectionShader;
    string imgURL;
    public string URLString = "http://images.example/DICOM/index.xml";
    /// <summary>
    /// These parallel arrays are indexed in imageSet order and hold 15 entries, so a sixteenth
    /// imageSet throws IndexOutOfRangeException.
    /// </summary>
    string[] title = new string[15];
    int[] numberOfFile = new int[15];
    string[] fileName = new string[15];
    int[] imageSizeHeight = new int[15];
    int[] imageSizeWidth = new int[15];
    string[] path = new string[15];
    string[] fileType = new string[15];
    int[] startIndex = new int[15];
    //----------------------------------
    // Use this for initialization
    #region loading method


    void Start()
    {
        GameObject bone_parent = GameObject.Find("brain_bone");
        GameObject soft_parent = GameObject.Find("brain_soft");

        // Slices are stacked along z: slice 0 sits at z 0.1 and slice 215 at 0.26125, a step of
        // 0.00075.
        for (int i = 0; i < 216; i++) // 0 ~ 216
        {
            // Index i maps to a file name 375 higher: i = 0 loads "image00375" and i = 215 loads
            // "image00590".
            Texture2D texture = Resources.Load<Texture2D>("CT_IS_bone_1MM/image00" + (i + 375).ToString());
            // The pivot is the bottom-left corner and 100 texture pixels make one world unit.
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
            GameObject Go = new GameObject
            {
                name = "quad_brain_bone_" + i,
                transform =
            {
                position = new Vector3 (-0.3f, 1.1f,  i * 0.00075f + 0.1f),
                eulerAngles = new Vector3(0, 0, 0),
                localScale = new Vector3(0.05f, 0.05f, 0.05f)
            }
            };

            (Go.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = sprite;
            // Reading .material gives each slice its own material instance, so the shader change
            // affects only this slice.
            Go.GetComponent<Renderer>().material.shader = CrossSectionShader;
            Go.AddComponent<OnePlaneCuttingController>();
            Go.transform.parent = bone_parent.transform;
            Go.tag = "slide";
        }
        UnityEngine.Debug.Log("finished loading local resource");

        UnityEngine.Debug.Log("start addImage2Stage function");
        StartCoroutine(addImage2Stage(0));
        UnityEngine.Debug.Log("finished start function");
    }

    IEnumerator addImage2Stage(int id)
    {
        UnityEngine.Debug.Log("user picked " + id);

        UnityEngine.Debug.Log("load xml from url");
        string loadUrl = URLString;
        WWW wwwxml = new WWW(loadUrl);
        // The coroutine resumes only after the index download completes.
        yield return wwwxml;

        UnityEngine.Debug.Log("got the xml : " + wwwxml.text);
        // Matches imageSet elements at any depth of the XML document.
        List<XElement> imageSets = (from n in System.Xml.Linq.XDocument.Parse(wwwxml.text).Descendants()
                                    where n.Name == "imageSet"
                                    select n).ToList();
        int index = 0;
        foreach (var imageslist in imageSets)
        {
            title[index] = imageslist.Element("title").Value;
            // int.Parse throws on non-numeric text, and a missing child element makes Element
            // return null, so a malformed entry stops the coroutine.
            numberOfFile[index] = int.Parse(imageslist.Element("numberOfFile").Value);
            fileName[index] = imageslist.Element("fileName").Value;
            imageSizeHeight[index] = int.Parse(imageslist.Element("imageSizeHeight").Value);
            imageSizeWidth[index] = int.Parse(imageslist.Element("imageSizeWidth").Value);
            path[index] = imageslist.Element("path").Value;
            fileType[index] = imageslist.Element("fileType").Value;
            startIndex[index] = int.Parse(imageslist.Element("startIndex").Value);
            index++;
        }


        UnityEngine.Debug.Log("got all the data.");

        GameObject soft_parent = GameObject.Find("brain_soft");
        // If the index has no imageSet entries, numberOfFile[0] is 0 and no slices are loaded.
        for (int i = 0; i < numberOfFile[0]; i++)
        {
            imgURL = string.Concat(path[0], fileName[0], (i + startIndex[0]), ".", fileType[0]);

            WWW www = new WWW(imgURL);
            yield return www;

            Texture2D texture = www.texture;
            // Only the WWW request is released; the texture taken from it stays in use by the
            // sprite.
            www.Dispose();
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
            GameObject Go = new GameObject
            {
                name = "quad_brain_bone_" + i,
                transform =
            {
                position = new Vector3(1.5f, 1f, i * 0.0015f + 1.0f),
                eulerAngles = new Vector3(0, 0, 0),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            }
            };

            (Go.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = sprite;
            Go.GetComponent<Renderer>().material.shader = CrossSectionShader;
            Go.AddComponent<OnePlaneCuttingController>();
            Go.transform.parent = soft_parent.transform;
            Go.tag = "slide";

            UnityEngine.Debug.Log(string.Concat("i am loading from url ", i));
        }

        //------------------------------------------------------------------
        GameObject bone_parent = GameObject.Find("brain_bone");
        // With fewer than two imageSets, numberOfFile[1] keeps its default of 0, so this loop does
        // not run.
        for (int i = 0; i < numberOfFile[1]; i++)
        {
            imgURL = string.Concat(path[1], fileName[1], (i + startIndex[1]), ".", fileType[1]);

            WWW www = new WWW(imgURL);
            yield return www;

            Texture2D texture = www.texture;
            www.Dispose();
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0), 100);
            GameObject Go = new GameObject
            {
                name = "quad_brain_soft_" + i,
                transform =
            {
                position = new Vector3(1.5f, 1f, i * 0.0015f + 1.0f),
                eulerAngles = new Vector3(0, 0, 0),
                localScale = new Vector3(0.1f, 0.1f, 0.1f)
            }
            };

            (Go.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = sprite;
            Go.GetComponent<Renderer>().material.shader = CrossSectionShader;
            Go.AddComponent<OnePlaneCuttingController>();
            Go.transform.parent = bone_parent.transform;
            Go.tag = "slide";

            UnityEngine.Debug.Log(string.Concat("i am loading from url ", i));
        }
        UnityEngine.Debug.Log("finished build model from url");
    }
    #endregion
}
