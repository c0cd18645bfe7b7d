/*
 * A UnityEvent that passes one float, marked Serializable so Unity can store it in a field.
 */
using UnityEngine.Events;

namespace VolumeViewer
{
    [System.Serializable]
    public class FloatEvent : UnityEvent<float>
    {
    }
}
