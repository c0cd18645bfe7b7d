/*
 * Runs a round in which objects tagged Interactable of manipulation type are scrambled away from
 * their original poses, and it ends once every one reports isSnapped. StartGame and EndGame each
 * launch a coroutine through the shared init_cor handle, first stopping any still running, so the
 * scramble and reset animations never move the transforms at the same time. _isStart gates the
 * completion check in Update, and _inTransition is raised while either animation runs. SetLevel
 * publishes the chosen level's thresholds through static fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorldManager : MonoBehaviour
{
    /********************************* Singleton *********************************/
    private static WorldManager _instance;
    /// <summary>
    /// Set in Start, so it is null until this component's Start has run.
    /// </summary>
    public static WorldManager instance
    {
        get
        {
            return _instance;
        }
    }
    /********************************* Variables *********************************/
    public static float Pos_Threshold = 0.5f;
    /// <summary>
    /// Both thresholds are static defaults that SetLevel overwrites from the chosen LevelInfo.
    /// </summary>
    public static float Rot_Threshold = 360f;
    private bool _isStart;
    public bool isStart
    {
        get
        {
            return _isStart;
        }
    }
    private bool _inTransition;
    public bool inTransition
    {
        get
        {
            return _inTransition;
        }
    }
    [SerializeField]
    private GameObject endEffects;
    [SerializeField]
    private AudioSource ding;
    [SerializeField]
    private List<LevelInfo> level_list = new List<LevelInfo>();
    private List<InteractiveObject> list = new List<InteractiveObject>();
    private GameObject gameButton;
    public int currentLevel;

    private Coroutine init_cor;
    /********************************* Functions *********************************/
    #region Unity funcs
    void Start()
    {
        _instance = this;
        // Each tagged object must carry an InteractiveObject, or GetComponent returns null and
        // this throws.
        GameObject[] findAll = GameObject.FindGameObjectsWithTag("Interactable");
        foreach (GameObject o in findAll)
        {
            if(o.GetComponent<InteractiveObject>().type == InteractiveObject.Type.manipulation)
            {
                list.Add(o.GetComponent<InteractiveObject>());
            }
        }
        gameButton = GameObject.Find("GameButton");

        SetLevel(0);
    }

    void Update()
    {
        //if finished
        if (_isStart)
        {
            // An empty list counts as finished, so a started round with no manipulation objects
            // ends on the next frame.
            bool finished = true;
            foreach(InteractiveObject io in list)
            {
                if (!io.isSnapped)
                {
                    finished = false;
                    break;
                }
            }

            if (finished)
            {
                Celebration();
                // EndGame's coroutine runs to its first yield at once and clears _isStart before
                // this returns, so the celebration fires only once.
                EndGame();
            }
        }

        if (Input.GetKeyDown(KeyCode.Space))
        {
            PlayDing();
        }
    }
    #endregion
    #region MyFuncs
    //starts a new game
    public void StartGame()
    {
        if (init_cor != null)
        {
            StopCoroutine(init_cor);
        }
        init_cor = StartCoroutine(Initialization());
        gameButton.GetComponent<Renderer>().material.color = Color.red;
        gameButton.GetComponentInChildren<Text>().text = "Stop Game";
    }
    //initialize randome poses
    IEnumerator Initialization()
    {
        _inTransition = true;

        Vector3[] poses = new Vector3[list.Count];
        Vector3[] rots = new Vector3[list.Count];
        Vector3[] rots1 = new Vector3[list.Count];
        Vector3[] rots2 = new Vector3[list.Count];

        // Seeds with the current millisecond, 0 to 999, so scrambles differ between runs.
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        
        for (int i = 0; i < list.Count; i++)
        {
            // x and z shift by −0.5 to 0.5, while y only rises, by 0 to 0.5.
            poses[i] = list[i].originalPos + new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(0f, 0.5f), UnityEngine.Random.Range(-0.5f, 0.5f));
            rots[i] = new Vector3(UnityEngine.Random.Range(0,360), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360));
            // The integer Range excludes its upper bound, so each axis gets 0, 90 or 180 degrees.
            rots1[i] = new Vector3(UnityEngine.Random.Range(0, 3) * 90, UnityEngine.Random.Range(0, 3) * 90, UnityEngine.Random.Range(0, 3) * 90);
            rots2[i] = new Vector3(UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360), UnityEngine.Random.Range(0, 360));
        }

        int counter = 0;
        // The body sees counter 1 to 101, so t runs from 0.01 to 1.01; Lerp clamps t at 1, so the
        // last step lands exactly on the target after at least about two seconds.
        while (counter++ <= 100)
        {
            yield return new WaitForSeconds(0.02f);
            for (int i = 0; i < list.Count; i++)
            {
                list[i].transform.position = Vector3.Lerp(list[i].originalPos, poses[i], counter / 100f);
                // Levels other than 1 and 2 move positions only; level 1 turns to right angles and
                // level 2 to any whole degree.
                if (currentLevel == 1)
                {
                    list[i].transform.eulerAngles = Vector3.Lerp(list[i].originalRot, rots1[i], counter / 100f);
                }
                else if (currentLevel == 2)
                {
                    list[i].transform.eulerAngles = Vector3.Lerp(list[i].originalRot, rots2[i], counter / 100f);
                }
            }
        }
        _isStart = true;
        _inTransition = false;
    }
    //end game
    public void EndGame()
    {
        if (init_cor != null)
        {
            StopCoroutine(init_cor);
        }
        init_cor = StartCoroutine(ResetObjectPoses());
        gameButton.GetComponent<Renderer>().material.color = Color.green;
        gameButton.GetComponentInChildren<Text>().text = "Start Game";
    }
    //reset orientation
    IEnumerator ResetObjectPoses()
    {
        _isStart = false;
        _inTransition = true;

        Vector3[] poses = new Vector3[list.Count];
        Vector3[] rots = new Vector3[list.Count];

        for (int i = 0; i < list.Count; i++)
        {
            // Starts from the current poses, so a reset that interrupts the scramble continues
            // from wherever it stopped.
            poses[i] = list[i].transform.position;
            rots[i] = list[i].transform.eulerAngles;
            list[i].ResetColor();
        }

        int counter = 0;
        while (counter++ <= 100)
        {
            yield return new WaitForSeconds(0.02f);
            for (int i = 0; i < list.Count; i++)
            {
                list[i].transform.position = Vector3.Lerp(poses[i], list[i].originalPos, counter / 100f);
                // Angles interpolate per component, so going from 350 to 10 sweeps through 180
                // rather than crossing 0.
                list[i].transform.eulerAngles = Vector3.Lerp(rots[i], list[i].originalRot, counter / 100f);
            }
        }
        _inTransition = false;
    }

    //fireworks when finished
    void Celebration()
    {
        GameObject effects = Instantiate(endEffects, new Vector3(0f, 1f, -1f), Quaternion.identity);
        // The effect appears at (0, 1, −1) and is destroyed 5 seconds later.
        Destroy(effects, 5f);
    }

    public void PlayDing()
    {
        // Stopping first makes each call start the clip from its beginning.
        if (ding.isPlaying)
        {
            ding.Stop();
        }
        ding.Play();
    }

    public void SetLevel(int index)
    {
        this.currentLevel = index;
        for (int i = 0; i < level_list.Count; i++)
        {
            if(i == index)
            {
                // An index outside level_list changes neither threshold and turns every button
                // red.
                Pos_Threshold = level_list[i].Position_Threshold;
                Rot_Threshold = level_list[i].Rotation_Threshold;
                level_list[i].Associate_Button.GetComponent<Renderer>().material.color = Color.green;
            }
            else
            {
                level_list[i].Associate_Button.GetComponent<Renderer>().material.color = Color.red;
            }
        }
    }
    #endregion
}
/// <summary>
/// Per-level settings edited in the Inspector: the thresholds SetLevel copies into the statics, and
/// the button it colours green when that level is chosen.
/// </summary>
[System.Serializable]
public class LevelInfo
{
    public float Position_Threshold;
    public float Rotation_Threshold;
    public GameObject Associate_Button;
}
