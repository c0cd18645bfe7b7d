/*
 * Attaches as a component but has empty Start and Update.
 */
using UnityEngine;

public class Image2NormalMap : MonoBehaviour
{
    void Start()
    {
    }


    void Update()
    {
    }
}
