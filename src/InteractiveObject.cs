/*
 * Remembers where a grabbable object started and pulls it back into place when it is let go near
 * that spot. Start captures the object's position, rotation, scale and colour. Handed and Release
 * are called around each grab. On release, the object's scale eases back to the original, and
 * Evaluate snaps it home if both position and rotation fall within WorldManager's thresholds. A
 * snap whitens the material and plays a sound, while grabbing again or ResetColor restores the
 * captured colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InteractiveObject : MonoBehaviour
{
    public enum Type { button, manipulation, movable, tube }
    public Type type = Type.manipulation;

    private Vector3 _originalScale;
    private Vector3 _originalPos;
    private Vector3 _originalRot;
    private bool _inHand;
    private bool _isSnapped;

    public Vector3 originalScale { get { return _originalScale; } }
    public Vector3 originalPos { get { return _originalPos; } }
    public Vector3 originalRot { get { return _originalRot; } }
    public bool InHand { get { return _inHand; } }
    public bool isSnapped { get { return _isSnapped; } }

    private Color originalColor;
    
    // Start is called before the first frame update
    void Start()
    {
        // Captured only once, so these values always describe the spawn pose; position and
        // rotation are world-space but scale is local.
        _originalScale = transform.localScale;
        _originalPos = transform.position;
        _originalRot = transform.eulerAngles;
        originalColor = transform.GetComponent<Renderer>().material.color;
    }

    // Update is called once per frame
    void Update()
    {
    
    }

    private Coroutine scaling;

    public void Release()
    {
        // Stopping any running ease first keeps two coroutines from writing the scale at once.
        if (scaling != null) StopCoroutine(scaling);
        scaling = StartCoroutine(BackToOriginalScale());
        _inHand = false;

        // Runs straight away, so a snap can happen while the scale is still easing.
        Evaluate();

        hideshowlable(false);
    }

    public void Handed()
    {
        // Interrupting the ease leaves the scale wherever it had reached.
        if (scaling != null) {
            StopCoroutine(scaling);
        }
        _inHand = true;
        transform.GetComponent<Renderer>().material.color = originalColor;
        _isSnapped = false;
        
        hideshowlable(true);
    }
    
    
    void Evaluate()
    {
        
        bool p = false;
        bool r = false;
        
        Vector3 currentRot = transform.eulerAngles;

        print("distance: " + Vector3.Distance(originalPos, transform.position));
        
        if (Vector3.Distance(originalPos, transform.position) < WorldManager.Pos_Threshold)
        {
            p = true;
        }
        
        print(string.Format("x: {0} y: {1} z: {2}", Mathf.DeltaAngle(currentRot.x, originalRot.x), Mathf.DeltaAngle(currentRot.y, originalRot.y), Mathf.DeltaAngle(currentRot.z, originalRot.z)));

        
        // DeltaAngle wraps around, so a current 350 against an original 10 counts as 20 degrees,
        // not 340; each axis must pass separately.
        if (Mathf.Abs(Mathf.DeltaAngle(currentRot.x, originalRot.x)) < WorldManager.Rot_Threshold &&
            Mathf.Abs(Mathf.DeltaAngle(currentRot.y, originalRot.y)) < WorldManager.Rot_Threshold &&
            Mathf.Abs(Mathf.DeltaAngle(currentRot.z, originalRot.z)) < WorldManager.Rot_Threshold)
        {
            r = true;
        }
        
        if (r && p) {
            // Snap
            
            Snap();
        }

    }

    public void Snap() {
        _isSnapped = true;
        transform.position = originalPos;
        transform.eulerAngles = originalRot;
        transform.GetComponent<Renderer>().material.color = Color.white;
        
        WorldManager.instance.PlayDing();
    }

    IEnumerator BackToOriginalScale()
    {

        Transform thisTransform = transform;
        Vector3 startingScale = thisTransform.localScale;
        Vector3 oriScale = originalScale;
        
        // Runs 101 steps: i = 99 already gives t = 1, and the final t = 1.01 is clamped by Lerp.
        // Each step waits at least 0.01 s, so the ease takes about a second or longer.
        for (int i = 0; i <= 100; i++)
        {

            yield return new WaitForSeconds(0.01f);
            thisTransform.localScale = Vector3.Lerp(startingScale, oriScale, (i + 1) / 100f);
        }
    }
    
    
    public void ResetColor()
    {
        _isSnapped = false;
        transform.GetComponent<Renderer>().material.color = originalColor;
    }
    
    
    
    


    public void hideshowlable(bool onoff)
    {
        // Labels toggle only for objects tagged Interactable, and every child is expected to have
        // a Renderer.
        if (transform.childCount > 0 && transform.tag == "Interactable") {
            if (onoff) {
                foreach(Transform child in transform) {
                    child.transform.GetComponent<Renderer>().enabled = true;
                }
            }
            else {
                foreach (Transform child in transform)
                {
                    child.gameObject.GetComponent<Renderer>().enabled = false;
                }
            }
        }
    }


}
