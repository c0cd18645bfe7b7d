/*
 * Serializable property attribute carrying one width setting, defaulting to 600.
 */
using UnityEngine;

[System.Serializable]
public class MinMaxCustomSlider : PropertyAttribute
{
    public float PropertyWidth = 600f;
}
