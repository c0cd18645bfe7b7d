/*
 * Loads a local run of rgb-numbered slice textures under brain_bone, then starts a coroutine that
 * reads an XML index over HTTP and downloads two image sets into brain_soft and brain_bone. The
 * index entries land in the parallel arrays at the end of the class, and the two download loops
 * read slots 0 and 1 of those arrays. Both parent objects must exist in the scene. Each slice gets
 * CrossSectionShader, a OnePlaneCuttingController and the tag slide.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
public class Scene4 : MonoBehaviour
{
    public Shader CrossSectionShader;
    string imgURL;
    void Start()
    {
        GameObject bone_parent = GameObject.Find("brain_bone");
        GameObject soft_parent = GameObject.Find("brain_soft");
        // i runs from 254 to 754, which is 501 slices, and loads rgb1255 through rgb1755. The z
        // offset uses i itself, so the stack spans 0.2905 to 0.6655 rather than starting near 0.1.
        // Every named texture must exist, because its width is read at once.
        for (int i = 254; i < 255 + 500; i++)
        {
            Texture2D sp = Resources.Load<Texture2D>("rgb" + (1001 + i));
            // At 100 pixels per unit with a bottom-left pivot, a 512-pixel image is 5.12 units
            // wide, and the 0.05 scale brings it to 0.256.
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
            // Accessing material creates a per-renderer instance, so only this slice's shader
            // changes.
            NewObject.GetComponent<Renderer>().material.shader = CrossSectionShader;
            NewObject.AddComponent<OnePlaneCuttingController>();
            // The world position set above is kept on parenting, because the parent setter
            // preserves world coordinates.
            NewObject.transform.parent = bone_parent.transform;
            NewObject.tag = "slide";
        }
        Debug.Log("finished loading local resource");
        Debug.Log("start addImage2Stage function");
        // Runs over later frames, so the log line after it prints before any download completes.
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
        // Execution resumes here on a later frame, once the index has finished downloading.
        yield return wwwxml;
        Debug.Log("got the xml : " + wwwxml.text);

        XDocument doc = XDocument.Parse(wwwxml.text);
        // Matches imageSet elements at any depth, in document order, and the k-th fills slot k of
        // each array. A missing child element makes Element return null and the read throws.
        // Non-integer text in a numeric field makes int.Parse throw. A sixteenth entry overflows
        // the 15-slot arrays.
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
        for (int i = 0; i < numberOfFile[0]; i++)
        {
            // The URL is path + fileName + (i + startIndex) + "." + fileType, so with startIndex 5
            // and fileType png the first request ends in 5.png. If no imageSet was found, the
            // count is still zero and no request is made.
            imgURL = path[0] + fileName[0] + (i + startIndex[0]) + "." + fileType[0];
            WWW www = new WWW(imgURL);
            // Downloads are strictly sequential, one awaited request per slice.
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
        // Second entry, same positions and spacing as the first set, under brain_bone. It loads
        // nothing when the index holds only one imageSet.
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
    /// <summary>
    /// Read once when the coroutine starts, and as a public field it can be changed in the
    /// Inspector.
    /// </summary>
    public string URLString = "http://www.slices.example/DICOM/index.xml";
    string[] title = new string[15];
    int[] numberOfFile = new int[15]; //  숫자로 사용하므로 이건 인트형/
    string[] fileName = new string[15];
    int[] imageSizeHeight = new int[15]; //  숫자로 사용하므로 이건 인트형
    int[] imageSizeWidth = new int[15]; //  숫자로 사용하므로 이건 인트형
    string[] path = new string[15];
    string[] fileType = new string[15];
    int[] startIndex = new int[15]; //  숫자로 사용하므로 이건 인트형
}
