/*
 * Each frame, draws a thin line between this object's first two children and writes their
 * distance, rounded to two decimals with "mm" appended, into the TextMesh on the second child's
 * first child.
 */
using UnityEngine;
using UnityEngine.UI;

public class Line : MonoBehaviour
{
    public GameObject gameObject1;
    public GameObject gameObject2;
    LineRenderer line;
    void Start()
    {
        line = this.gameObject.AddComponent<LineRenderer>();
        line.SetWidth(0.005f, 0.005f);
        line.SetVertexCount(2);
        // Children 0 and 1 replace anything assigned to these fields in the Inspector, so the
        // object needs at least two children.
        gameObject1 = this.gameObject.transform.GetChild(0).gameObject;
        gameObject2 = this.gameObject.transform.GetChild(1).gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        if(gameObject1 != null && gameObject2!=null)
        {
            line.SetPosition(0, gameObject1.transform.position);
            line.SetPosition(1, gameObject2.transform.position);
        }
        double distance = System.Math.Round((gameObject1.transform.position - gameObject2.transform.position).magnitude, 2);
        gameObject2.transform.GetChild(0).gameObject.GetComponent<TextMesh>().text = string.Concat(distance.ToString(), "mm");
    }
}
