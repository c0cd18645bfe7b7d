/*
 * On start, downloads a JSON array of cases and creates one UI button per case under canvas. Start
 * launches GetRequest, and getData is an alternative WWW-based loader that Start does not call.
 * Clicking a button plays clip, writes every field of that case to PlayerPrefs and loads the
 * "viewer_screen" scene. If the request fails, the error details go into the label of the object
 * named "bt0". The LoadingCircle object is destroyed once the request finishes, whether it
 * succeeded or failed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class LoadCaseFromURL : MonoBehaviour
{
    public string url = "https://cases.example/data.json";
    [SerializeField]
    public GameObject buttonPrefab;
    public GameObject canvas;
    public static caseList currentCase;
    public GameObject LoadingCircle;
    public AudioClip clip;

    Text txt;
    /// <summary>
    /// Accumulates the text shown in the Canvas/input label, and is reset to empty when a download
    /// fails.
    /// </summary>
    string holder;
    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(GetRequest(url));
    }

    private IEnumerator getData()
    {
        Debug.Log("Loading data, please wait");

        WWW _www = new WWW(url);
        yield return _www;

        //we are sucessfully connected
        if (_www.error == null)
        {
            holder = holder + _www.text;
            txt = GameObject.Find("Canvas/input").GetComponent<Text>();
            txt.text = holder;
            processJsonData(_www.text);
        }
        else
        {
            Debug.Log("Something went wrong " + _www.error);
            holder = "";
            txt = GameObject.Find("Canvas/input").GetComponent<Text>();
            txt.text = holder;
            GameObject bt0 = GameObject.Find("bt0");
            bt0.GetComponentInChildren<Text>().text = _www.error;

        }

    }

    void processJsonData(string text)
    {
        // JsonUtility cannot parse a top-level array, so the response is wrapped as a field:
        // "[{...},{...}]" becomes {"cases":[{...},{...}]}.
        jsonDataClass holderData = JsonUtility.FromJson<jsonDataClass>("{\"cases\":"+text+"}");
        holder = holder + holderData.ToString();
        txt = GameObject.Find("Canvas/input").GetComponent<Text>();
        txt.text = holder;

        foreach (caseList cl in holderData.cases)
        {
            GameObject go = Instantiate(buttonPrefab);
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(1060f, 55f);
            // The label reads, for example, "3. id=P7, title=Head, #=120, path=dir\scan." with a
            // backslash between path and fileName, while SelectCaseBT joins them with "/".
            go.GetComponentInChildren<Text>().text = cl.id.ToString() + ". id" + "=" + cl.patientId + ", title" + "=" + cl.title + ", #" + "=" + cl.numberOfFile + ", path" + "=" + cl.path + @"\" + cl.fileName + ".";

            RectTransform rectTransform = go.GetComponent<RectTransform>();
            rectTransform.SetParent(canvas.transform);

            // Rows are placed by case id rather than by loop position: id 1 gives y = 580 and id 2
            // gives y = 520, so rows are 60 units apart and ids must be distinct to avoid overlap.
            rectTransform.position = new Vector3(560, -(cl.id*60) + 640, 561);

            // In C# 5 and later each foreach iteration has its own cl, so every button's listener
            // passes its own case.
            go.GetComponent<Button>().onClick.AddListener(() => SelectCaseBT(cl)) ;
        }
        Destroy(this.LoadingCircle);
    }
    // play sound on button press

    void PlaySound()
    {
        AudioSource.PlayClipAtPoint(clip, new Vector3(0, 0, 0));

    }

    public void SelectCaseBT(caseList cl)
    {
        AudioSource.PlayClipAtPoint(clip, new Vector3(0, 0, 0));
        Debug.Log("clicked on " + cl.id);
        // Each case field is stored under a fixed key; "path" holds path and fileName joined with
        // "/", and fileName is also stored on its own.
        PlayerPrefs.SetInt("id", cl.id);
        PlayerPrefs.SetString("patientId", cl.patientId);
        PlayerPrefs.SetString("title", cl.title);
        PlayerPrefs.SetInt("numberOfFile", cl.numberOfFile);
        PlayerPrefs.SetString("path", cl.path+"/"+cl.fileName);
        PlayerPrefs.SetString("fileName", cl.fileName);
        PlayerPrefs.SetInt("imageHeight", cl.imageHeight);
        PlayerPrefs.SetInt("imageWidth", cl.imageWidth);
        PlayerPrefs.SetString("fileType", cl.fileType);
        PlayerPrefs.SetInt("startIndex", cl.startIndex);
        PlayerPrefs.SetFloat("spaceBetweenSlices", cl.spaceBetweenSlices);
        PlayerPrefs.SetFloat("sliceThickness", cl.sliceThickness);
        PlayerPrefs.SetFloat("pixelSpacing", cl.pixelSpacing);
        PlayerPrefs.SetString("enterDate", cl.enterDate);
        PlayerPrefs.SetString("deleteDate", cl.deleteDate);
        PlayerPrefs.SetString("status", cl.status);
        PlayerPrefs.SetString("ownerId", cl.ownerId);

        // Save flushes the values to storage before the scene change.
        PlayerPrefs.Save();
        UnityEngine.SceneManagement.SceneManager.LoadScene("viewer_screen");
    }

    public void CreateButton()
    {
        // The object initializer sets transform.parent, so the new object is parented to canvas as
        // it is created.
        GameObject go = new GameObject { transform = { parent = canvas.transform } };
        go.AddComponent<RectTransform>();
        go.AddComponent<Button>();
        go.transform.position = new Vector3(1, 1, 1);
        go.GetComponent<RectTransform>().sizeDelta = new Vector2(160, 30);

        
    }

    IEnumerator GetRequest(string uri)
    {
        using (UnityEngine.Networking.UnityWebRequest webRequest = UnityEngine.Networking.UnityWebRequest.Get(uri))
        {
            // Request and wait for the desired page.
            yield return webRequest.SendWebRequest();

            // Network errors and HTTP error statuses take this branch; only a good answer is parsed.
            if (webRequest.isNetworkError || webRequest.isHttpError)
            {
                Debug.Log("Error: " + webRequest.error);
                holder = "";
                txt = GameObject.Find("Canvas/input").GetComponent<Text>();
                txt.text = holder;
                GameObject bt0 = GameObject.Find("bt0");
                bt0.GetComponentInChildren<Text>().text = webRequest.error;


                // This replaces the error text set just above with four values run together, for
                // example "True", then isModifiable's value, then "False" and "404" for an HTTP
                // 404.
                bt0.GetComponentInChildren<Text>().text = webRequest.isHttpError.ToString() 
                    + webRequest.isModifiable.ToString()
                    + webRequest.isNetworkError.ToString()
                    + webRequest.responseCode.ToString();
            }
            else
            {
                Debug.Log("Received: " + webRequest.downloadHandler.text);
                processJsonData(webRequest.downloadHandler.text);
            }
            // Reached on both branches, so the spinner disappears whether or not cases were
            // loaded.
            Destroy(this.LoadingCircle);
        }
    }

}
