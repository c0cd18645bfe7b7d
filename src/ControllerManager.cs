/*
 * Sets up the tracked controllers once they appear in the scene, lets them grab objects and bends
 * a tube line from thumbstick input. Start scatters and recolours every manipulation object, and
 * SetupControllers is polled each second until the controllers exist. It gives each one a box
 * collider, a kinematic rigidbody and a ControllerInteraction. The hand-held objects are read back
 * through leftCI and rightCI. A single-hand grab reparents the object to that hand's Grabber. When
 * both hands hold the same manipulation object, Update scales it by the current hand distance over
 * the distance at the grab. Each frame TubeAction lets a held tube object bend and lengthen the
 * last segment of the Tube line, and moves the viewer cameras to its tip.
 */
using UnityEngine;

public class ControllerManager : MonoBehaviour {
    /* Determine if the Object will produce Rand_PosProblem */
    [SerializeField]
    private bool Rand_Pos_Init = true;
    private static ControllerManager _instance; // Singleton
    /// <summary>
    /// Absolute roll angle in degrees for the tube's last segment, starting at 180 and wrapped back
    /// into 0–360 by TubeControl.
    /// </summary>
    private float tube_rotate = 180;
    /// <summary>
    /// Hand distance recorded at a two-hand grab; Update divides the live distance by it, and it
    /// starts at 1.
    /// </summary>
    private float scaleBase = 1f;
    private GameObject leftHand = null, rightHand = null;
    private ControllerInteraction leftCI = null, rightCI = null;
    private Vector3 originalScale;

    public static ControllerManager instance { get { return _instance; } }
    private GameObject leftObj {
        get {
            if (leftCI != null) return leftCI.ObjectInHand;
            return null;
        }
    }
    private GameObject rightObj {
        get {
            if (rightCI != null) return rightCI.ObjectInHand;
            return null;
        }
    }
    private GameObject mutualObject {
        get {
            // Equal references mean both hands hold one object; when both are empty the result is
            // null anyway, so callers see no mutual object.
            if (rightObj == leftObj) return rightObj;
            return null;
        }
    }
    void Start() {
        _instance = this;
        // Controllers may not exist yet at Start, so setup is retried every second; once both are
        // found each call only passes the null checks.
        InvokeRepeating("SetupControllers", 1f, 1f);
        // Seeding from the millisecond part of the clock gives one of 1000 seeds, so layouts
        // differ between runs.
        Random.InitState(System.DateTime.Now.Millisecond);
        foreach (var obj in GameObject.FindGameObjectsWithTag("Interactable")) {
            var objIns = obj.GetComponent<InteractiveObject>();
            // Each Interactable-tagged object needs an InteractiveObject here; the offset always
            // lifts it by 0.3 to 0.5 and shifts it up to 0.3 sideways and 0.5 in depth, and alpha
            // stays at 0.5 or below.
            if (objIns.type == InteractiveObject.Type.manipulation && Rand_Pos_Init) {
                obj.transform.position += new Vector3(
                    Random.Range(-0.3f, 0.3f),
                    Random.Range(0.3f, 0.5f),
                    Random.Range(-0.5f, 0.5f)
                );
                var objRender = obj.GetComponent<Renderer>();
                objRender.material.color = new Color(
                    Random.Range(0f, 1f),
                    Random.Range(0f, 1f),
                    Random.Range(0f, 1f),
                    Random.Range(0f, 0.5f)
                );
            }
        }
    }

    void Update() {
        if (mutualObject != null) {
            if (mutualObject.GetComponent<InteractiveObject>().type == InteractiveObject.Type.manipulation) {
                // Example: hands 0.4 apart at the grab and 0.6 now give a ratio of 1.5, so the
                // object is 1.5 times the scale it had when grabbed.
                var scaleRatio = Vector3.Distance(leftHand.transform.position, rightHand.transform.position) / scaleBase;
                mutualObject.transform.localScale = originalScale * scaleRatio;
            }
        }
        TubeAction();
    }

    void SetupControllers () {
        // The right controller is found first; if it is missing the method returns, so the left
        // one is set up only once the right one exists.
        if (rightHand == null) {
            if ((rightHand = GameObject.Find("RightController")) != null) {
                SetupController(rightHand);
                rightCI = rightHand.GetComponent<ControllerInteraction>();
            } else return;
        }
        if (leftHand == null) {
            if ((leftHand = GameObject.Find("LeftController")) != null) {
                SetupController(leftHand);
                leftCI = leftHand.GetComponent<ControllerInteraction>();
            }
        }
    }

    void SetupController (GameObject input) {
        // The box is 0.1 by 0.2 by 0.1, centred 0.2 forward of the controller, and sits on the
        // Controller layer.
        input.AddComponent<BoxCollider>();
        var inputController = input.GetComponent<BoxCollider>();
        inputController.size = new Vector3(0.1f, 0.2f, 0.1f);
        inputController.center = new Vector3(0, 0, 0.2f);
        input.layer = LayerMask.NameToLayer("Controller");
        input.AddComponent<ControllerInteraction>();
        // A kinematic rigidbody without gravity gives the collider physics events while physics
        // leaves the tracked controller's motion alone.
        input.AddComponent<Rigidbody>();
        var inputRigidBody = input.GetComponent<Rigidbody>();
        inputRigidBody.useGravity = false;
        inputRigidBody.isKinematic = true;
    }

    public void SetObjectInHand (GameObject hand, GameObject objInHand) {
        if (mutualObject != null) {
            // A shared object is parented to the right hand; scaleBase and originalScale are taken
            // here, so the ratio in Update starts at exactly 1.
            mutualObject.transform.parent = rightHand.transform.GetChild(0).Find("Grabber");
            scaleBase = Vector3.Distance(rightHand.transform.position, leftHand.transform.position);
            originalScale = mutualObject.transform.localScale;
        } else {
            // A one-hand grab parents the object to that hand's first child's Grabber and tells it
            // it is held.
            objInHand.transform.parent = hand.transform.GetChild(0).Find("Grabber");
            objInHand.GetComponent<InteractiveObject>().Handed();
        }
    }

    public void ReleaseHand (GameObject hand, GameObject objInHand) {
        if (mutualObject != null) {
            // While the object is still shared, releasing one hand moves it to the other hand's
            // Grabber and keeps its current scale; otherwise it is unparented and released.
            if (hand == rightHand) {
                mutualObject.transform.parent = leftHand.transform.GetChild(0).Find("Grabber");
            } else {
                mutualObject.transform.parent = rightHand.transform.GetChild(0).Find("Grabber");
            }
        } else {
            objInHand.transform.parent = null;
            objInHand.GetComponent<InteractiveObject>().Release();
        }
    }


    System.Collections.IEnumerator BackToOriginalScale () {
        const int MAX_COUNTER = 100;
        var obj = mutualObject.transform;
        var startingScale = obj.localScale;
        var oriScale = originalScale;
        for (var counter = 0; counter <= MAX_COUNTER; counter++) {
            yield return new WaitForSeconds(0.01f);
            obj.localScale = Vector3.Lerp(startingScale, oriScale, (counter + 1) / 100.0f);
        }
    }

    void TubeAction () {
        // The right hand wins: its return stops the left hand from also driving the tube in the
        // same frame.
        if (rightObj != null && rightObj.GetComponent<InteractiveObject>().type == InteractiveObject.Type.tube) {
            //rotate tube
            float inputAxisHorizontal = Input.GetAxis("Horizontal_Right");
            float inputAxisVertical = Input.GetAxis("Vertical_Right");
            // The dominant stick axis chooses the mode. Example: h 0.8 and v −0.3 choose rotation
            // with value 0.8; the vertical axis instead lengthens or shortens the segment.
            bool isX = Mathf.Abs(inputAxisHorizontal) > Mathf.Abs(inputAxisVertical);
            LineRenderer line = GameObject.Find("Tube").GetComponentInChildren<LineRenderer>();
            if (line != null) {
                // Line point 0 follows the held object every frame before the bend points are
                // changed.
                line.SetPosition(0, rightObj.transform.position);
                TubeControl(line, isX, isX ? inputAxisHorizontal : inputAxisVertical);
            }
            return;
        }
        if (leftObj != null && leftObj.GetComponent<InteractiveObject>().type == InteractiveObject.Type.tube) {
            //rotate tube
            float inputAxisHorizontal = Input.GetAxis("Horizontal_Left");
            float inputAxisVertical = Input.GetAxis("Vertical_Left");
            bool isX = Mathf.Abs(inputAxisHorizontal) > Mathf.Abs(inputAxisVertical);
            LineRenderer line = GameObject.Find("Tube").GetComponentInChildren<LineRenderer>();
            if (line != null) {
                line.SetPosition(0, leftObj.transform.position);
                TubeControl(line, isX, isX ? inputAxisHorizontal : inputAxisVertical);
            }
        }
    }

    void TubeControl (LineRenderer line, bool isX, float value) {
        var target = GameObject.Find("connecter").transform;
        var vectorFromHandToFirstBendPoint =
            line.GetPosition(3) - line.GetPosition(2);
        var vectorFromBendPointToHand =
            line.GetPosition(2) - line.GetPosition(1);
        // Angle in radians between the last segment (2→3) and the previous one (1→2); cos and sin
        // split the last segment's length into parts along and across the 1→2 direction.
        var angle = Vector3.Angle(vectorFromHandToFirstBendPoint.normalized,
            vectorFromBendPointToHand.normalized) * Mathf.Deg2Rad;
        var handDistanced = vectorFromHandToFirstBendPoint.magnitude;
        var fixedDistanceDisplacementStraightOut = Mathf.Cos(angle) *
            handDistanced;
        var fixedDistanceDisplacementOrthogonal = Mathf.Sin(angle) *
            handDistanced;
        // pointB is point 2 pushed along the 1→2 direction by the along-part, so it is the foot of
        // point 3 on that line.
        var pointB =
            line.GetPosition(2) +
            vectorFromBendPointToHand.normalized *
                fixedDistanceDisplacementStraightOut;
        var vectorFromPointBToTruePoint3 =
            line.GetPosition(3) - pointB;
        // Pointing connecter from point 2 toward pointB resets its orientation every frame, so the
        // later roll is always absolute, never added up.
        target.position = line.GetPosition( 2);
        target.LookAt( pointB);

        if (isX) {
            tube_rotate += value * 5f;
            // Wrap example: 358 plus 0.8×5 gives 362, which becomes 0.
            if (tube_rotate > 360) tube_rotate = 0;
            if (tube_rotate < 0) tube_rotate = 360;
            target.Rotate(0f, 0f, tube_rotate);
            var offsetOrthogonalDirection = target.right *
                fixedDistanceDisplacementOrthogonal;
            var offsetStraightOutDirection = vectorFromBendPointToHand.normalized *
                fixedDistanceDisplacementStraightOut;
            var offsetVector = offsetOrthogonalDirection +
                offsetStraightOutDirection;
            // Point 3 is rebuilt from the same along and across parts, so the segment length and
            // bend angle stay the same while it turns about the 1→2 axis.
            line.SetPosition(3, line.GetPosition(2) + offsetVector);
        } else {
            // Lengthens or shortens the last segment by value/100 along its own direction, and
            // when it gets shorter than 0.01 it is pushed back out by 0.01.
            line.SetPosition(3, line.GetPosition(3) + vectorFromHandToFirstBendPoint.normalized * value / 100f);
            if (Vector3.Distance(line.GetPosition(3), line.GetPosition(2)) < 0.01f)
                line.SetPosition(3, line.GetPosition(3) + vectorFromHandToFirstBendPoint.normalized * 0.01f);
        }

        GameObject viewerTop = GameObject.Find("ViewerTop");
        GameObject viewerBot = GameObject.Find("ViewerBot");
        // Both viewers face along the last segment from point 2 and are then moved to point 3, so
        // they sit at the tube tip looking outward.
        viewerTop.transform.position = line.GetPosition(2);
        viewerBot.transform.position = line.GetPosition(2);
        viewerTop.transform.LookAt(line.GetPosition(3));
        viewerBot.transform.LookAt(line.GetPosition(3));
        viewerTop.transform.position = line.GetPosition(3);
        viewerBot.transform.position = line.GetPosition(3);
        // ViewerTop renders the same layers as the main camera.
        viewerTop.GetComponent<Camera>().cullingMask = Camera.main.cullingMask;
    }

}
