/*
 * Uniformly scales the object named brain_bone to the given factor.
 */
using UnityEngine;

public class SetScale : MonoBehaviour
{
	public float scale = 1f;
		
	public void NewScale(float scale)
	{
		var model = GameObject.Find("brain_bone");
		model.transform.localScale = new Vector3(scale, scale, scale);
	}
}
