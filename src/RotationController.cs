/*
 * Sets an object's world rotation from three sliders read as Euler angles in degrees. All three
 * sliders must be assigned.
 */
using UnityEngine;
using UnityEngine.UI;

public class RotationController : MonoBehaviour
{
    public Slider XRot;
    public Slider YRot;
    public Slider ZRot;
    public void UpdateObjectPosition(Transform ControlledObject)
    {
        Vector3 ControlledPosition = new Vector3(XRot.value,YRot.value, ZRot.value);
        ControlledObject.rotation = Quaternion.Euler(ControlledPosition);
    }
}
