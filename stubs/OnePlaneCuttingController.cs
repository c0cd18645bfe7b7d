// Stand-in for the cross-section shader package's OnePlaneCuttingController component. The scripts
// only add it to each slice; nothing is called on it, and nothing is drawn here.
using UnityEngine;

public class OnePlaneCuttingController : MonoBehaviour
{
}
