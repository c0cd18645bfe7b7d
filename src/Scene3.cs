/*
 * Builds two stacks of sprite slices. Start synchronously loads a fixed run of numbered textures
 * from Resources under the object named brain_bone, then starts a coroutine. The coroutine
 * downloads an XML index, copies each imageSet entry into the parallel arrays at the end of the
 * class, and fetches the first two sets one image at a time. The first set goes under brain_soft
 * and the second under brain_bone, so both objects must exist in the scene. Every slice gets the
 * same shader, a OnePlaneCuttingController and the tag slide.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
public class Scene3 : MonoBehaviour
{
    public Shader CrossSectionShader;
    string imgURL;
    void Start()
    {
        GameObject bone_parent = GameObject.Find("brain_bone");
        GameObject soft_parent = GameObject.Find("brain_soft");
        // Loads knee1 through knee2255 in order, and each must exist as a Texture2D resource
        // because its width is read straight away. The z offset stacks them along depth: i = 1
        // sits at 0.10075 and i = 2255 at 1.79125.
        for (int i = 1; i < 2256; i++)
        {
            Texture2D sp = Resources.Load<Texture2D>("knee" + i);
            // The pivot is the bottom-left corner at 100 pixels per unit, so a 512-pixel-wide
            // image is 5.12 units wide, and the 0.05 scale below makes it 0.256 units across.
            Sprite spp = Sprite.Create(sp, new Rect(0.0f, 0.0f, sp.width, sp.height), new Vector2(0.0f, 0.0f), 100.0f);
            GameObject NewObject = new GameObject("quad")
            {
                name = "quad_brain_bone_" + i,
                transform =
                {
                    position = new Vector3(-0.3f, 1.1f, i * 0.00075f + 0.1f),
                    eulerAngles = new Vector3(0, 0, 0),
                    localScale = new Vector3(0.05f, 0.05f, 0.05f)
                }
            };
            (NewObject.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = spp;
            // Reading material gives this renderer its own material instance, so the shader change
            // does not reach the shared sprite material.
            NewObject.GetComponent<Renderer>().material.shader = CrossSectionShader;
            NewObject.AddComponent<OnePlaneCuttingController>();
            // Position is set before parenting, and the parent setter keeps world coordinates, so
            // the slice stays where it was placed.
            NewObject.transform.parent = bone_parent.transform;
            NewObject.tag = "slide";
        }
        Debug.Log("finished loading local resource");
        Debug.Log("start addImage2Stage function");
        // The coroutine runs over later frames, so Start returns and logs its last line before any
        // download finishes.
        StartCoroutine(addImage2Stage(0));
        Debug.Log("finished start function");
    }

    //picked a url 
    private IEnumerator addImage2Stage(int id)
    {
        Debug.Log("user picked " + id);
        Debug.Log("load xml from url");
        string dataUrl = URLString;
        
        WWW wwwxml = new WWW(dataUrl);
        // Suspends the coroutine until the index download completes, then resumes on a later
        // frame.
        yield return wwwxml;
        Debug.Log("got the xml : " + wwwxml.text);

        XDocument doc = XDocument.Parse(wwwxml.text);
        // Any imageSet element at any depth counts, in document order, and entry k fills index k
        // of every array. Each entry needs all eight child elements, because a missing one makes
        // Element return null. The four numeric elements must parse as integers. Only 15 entries
        // fit, and a sixteenth throws IndexOutOfRangeException.
        List<XElement> list = doc.Descendants().Where(n => n.Name == "imageSet").ToList();
        int xmliter = 0;
        foreach (XElement bookElement in list)
        {
            title[xmliter] = bookElement.Element("title").Value;
            numberOfFile[xmliter] = int.Parse(bookElement.Element("numberOfFile").Value);
            fileName[xmliter] = bookElement.Element("fileName").Value;
            imageSizeHeight[xmliter] = int.Parse(bookElement.Element("imageSizeHeight").Value);
            imageSizeWidth[xmliter] = int.Parse(bookElement.Element("imageSizeWidth").Value);
            path[xmliter] = bookElement.Element("path").Value;
            fileType[xmliter] = bookElement.Element("fileType").Value;
            startIndex[xmliter] = int.Parse(bookElement.Element("startIndex").Value);
            xmliter++;
        }
        Debug.Log("got all the data.");
        GameObject soft_parent = GameObject.Find("brain_soft");
        // Uses the first entry only. The arrays start at zero, so with no imageSet this loop and
        // the next do nothing. The URL joins path, fileName, the running number and the extension:
        // with path p/, fileName s, startIndex 5 and fileType png, i = 0 requests p/s5.png.
        for (int i = 0; i < numberOfFile[0]; i++)
        {
            imgURL = path[0] + fileName[0] + (i + startIndex[0]) + "." + fileType[0];
            WWW www = new WWW(imgURL);
            // Each image is awaited before the next request starts, so slices appear in index
            // order, one per finished download.
            yield return www;
            Texture2D temp = www.texture;
            www.Dispose();
            Sprite s = Sprite.Create(temp, new Rect(0.0f, 0.0f, temp.width, temp.height), new Vector2(0.0f, 0.0f), 100.0f);
            GameObject NewObject = new GameObject("quad")
            {
                name = "quad_brain_bone_" + i,
                transform =
                {
                    position = new Vector3(1.5f, 1f, i * 0.0015f + 1),
                    eulerAngles = new Vector3(0, 0, 0),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            };
            (NewObject.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = s;
            NewObject.GetComponent<Renderer>().material.shader = CrossSectionShader;
            NewObject.AddComponent<OnePlaneCuttingController>();
            NewObject.transform.parent = soft_parent.transform;
            NewObject.tag = "slide";
            Debug.Log("i am loading from url " + i);
        }
        GameObject bone_parent = GameObject.Find("brain_bone");
        // Repeats the steps for the second entry at the same positions, under brain_bone. With
        // only one imageSet, numberOfFile[1] is still zero and nothing loads.
        for (int i = 0; i < numberOfFile[1]; i++)
        {
            imgURL = path[1] + fileName[1] + (i + startIndex[1]) + "." + fileType[1];
            WWW www = new WWW(imgURL);
            yield return www;
            Texture2D temp = www.texture;
            www.Dispose();
            Sprite s = Sprite.Create(temp, new Rect(0.0f, 0.0f, temp.width, temp.height), new Vector2(0.0f, 0.0f), 100.0f);
            GameObject NewObject = new GameObject("quad")
            {
                name = "quad_brain_soft_" + i,
                transform =
                {
                    position = new Vector3(1.5f, 1f, i * 0.0015f + 1),
                    eulerAngles = new Vector3(0, 0, 0),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            };
            (NewObject.AddComponent(typeof(SpriteRenderer)) as SpriteRenderer).sprite = s;
            NewObject.GetComponent<Renderer>().material.shader = CrossSectionShader;
            NewObject.AddComponent<OnePlaneCuttingController>();
            NewObject.transform.parent = bone_parent.transform;
            NewObject.tag = "slide";
            Debug.Log("i am loading from url " + i);
        }
        Debug.Log("finished build model from url");
    }
    public string URLString = "http://www.slices.example/DICOM/index.xml";
    /// <summary>
    /// One slot per imageSet entry in the order found, and only slots 0 and 1 drive loading.
    /// </summary>
    string[] title = new string[15];
    int[] numberOfFile = new int[15]; //  숫자로 사용하므로 이건 인트형/
    string[] fileName = new string[15];
    int[] imageSizeHeight = new int[15]; //  숫자로 사용하므로 이건 인트형
    int[] imageSizeWidth = new int[15]; //  숫자로 사용하므로 이건 인트형
    string[] path = new string[15];
    string[] fileType = new string[15];
    int[] startIndex = new int[15]; //  숫자로 사용하므로 이건 인트형
}
