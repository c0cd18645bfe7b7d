using UnityEngine;

public class tracking : MonoBehaviour
{
    GameObject cube;

    // Start is called before the first frame update
    void Start()
    {
        cube = GameObject.Find("CubeP");
    }

    Vector3 m_Center;
    Vector3 m_size;
    Collider m_Collider;

    // Update is called once per frame
    void Update()
    {
        m_Collider = gameObject.GetComponent<BoxCollider>();
        // Renderer bounds form a world-space box, so the centre follows rotation and scale. CubeP
        // is moved onto it every frame.
        m_Center = gameObject.GetComponent<Renderer>().bounds.center;
        cube.transform.position = m_Center;

        ((TextMesh)GameObject.FindWithTag("label").GetComponent(typeof(TextMesh))).text = m_Center.x.ToString() + " " + m_Center.y.ToString() + " " + m_Center.z.ToString();
    }
}
