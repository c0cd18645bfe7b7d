/*
 * Sets an object's local position from three sliders. An unassigned slider gives 0 on its axis.
 */
using UnityEngine;
using UnityEngine.UI;
public class PositionController : MonoBehaviour
{
    public Slider XPos;
    public Slider YPos;
    public Slider ZPos;
    public void UpdateObjectPosition(Transform ControlledObject)
    {
        Vector3 ControlledPosition = new Vector3(
            XPos ? XPos.value : 0,
            YPos ? YPos.value : 0,
            ZPos ? ZPos.value : 0);
        ControlledObject.localPosition = ControlledPosition;
    }
}
