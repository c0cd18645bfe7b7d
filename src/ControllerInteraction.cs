using UnityEngine;
using UnityEngine.UI;

/// Object that controls the interaction between the controllers and the scene.
public class ControllerInteraction : MonoBehaviour
{
    /// The object that the controller has in hand.
    private GameObject current;
    /// The grabber. Leaf area.
    private GameObject handle;
    /// An empty object attached to the grabber. Used to rotate objects.
    private GameObject grabber;
    /// Controller. if true then the controller is the left one. otherwise, its the right one.
    private bool left;
    /// Used to identify if the grip button is pressed or not and avoid using the if GetKeyDown in the update method constantly.
    private bool pressed;

    /// The sensitivity of the grabber when extending.
	private float sensitivity = 0.02f;

    private Animator anim;
    private BoxCollider boxCollider;

    private UnityEngine.UI.Text text;

    private void Awake()
    {
        // Only an object named exactly "LeftController" counts as left. Any other name is treated
        // as the right controller.
        left = gameObject.name.Equals("LeftController");

        anim = gameObject.GetComponentInChildren<Animator>();
        text = gameObject.GetComponentInChildren<UnityEngine.UI.Text>();


        // Needs a first child holding "Handle" and "Grabber", or Awake throws.
        handle = gameObject.transform.GetChild(0).Find("Handle").gameObject;
        grabber = gameObject.transform.GetChild(0).Find("Grabber").gameObject;
        boxCollider = this.gameObject.GetComponent<BoxCollider>();
        if (left)
        {
			text.GetComponent<RectTransform> ().localEulerAngles = new Vector3 (180, 0, -90);
        }
    }

    private void Update()
    {
        if (left) {
        // The left grip buttons set pressed on key-down. It is cleared in Keyup on key-up.
        if( Input.GetKeyDown("joystick button 8") ||
			Input.GetKeyDown("joystick button 6") ||
			Input.GetKeyDown("joystick button 4") ||
			Input.GetKeyDown("joystick button 14")||
			Input.GetKeyDown("joystick button 16"))
			{
            pressed = true;
            AnimationPlay();
        }
        }
        if (left){
        if (Input.GetKeyUp ("joystick button 8") || 
			Input.GetKeyUp ("joystick button 6") || 
			Input.GetKeyUp ("joystick button 4") || 
			Input.GetKeyUp ("joystick button 14") ||
			Input.GetKeyUp ("joystick button 16")){
            Keyup();
            AnimationStop();
        }
        }
        if (!left){
            // Space also acts as the right grip.
            if (Input.GetKeyDown(KeyCode.Space) ||
                Input.GetKeyDown("joystick button 9") ||
                Input.GetKeyDown("joystick button 7") ||
                Input.GetKeyDown("joystick button 5") ||
                Input.GetKeyDown("joystick button 15")||
                Input.GetKeyDown("joystick button 17"))
			{
            pressed = true;
            AnimationPlay();
        }
        }
        if (!left){
        if (Input.GetKeyUp(KeyCode.Space) || 
			Input.GetKeyUp ("joystick button 9") || 
                Input.GetKeyUp ("joystick button 7") || 
                Input.GetKeyUp ("joystick button 5") ||
                Input.GetKeyUp("joystick button 15")|| 
                Input.GetKeyUp("joystick button 17")){
				Keyup ();
				AnimationStop ();
			}
        }
			// The new length builds on the current handle length each frame. A full axis adds 0.02
			// per frame, while the scroll wheel is added unscaled.
			float leafExtendInput = left ?
            Input.GetAxis ("Vertical_Left") * sensitivity + handle.transform.localScale.y + Input.GetAxis ("Mouse ScrollWheel") :
            Input.GetAxis ("Vertical_Right") * sensitivity + handle.transform.localScale.y + Input.GetAxis ("Mouse ScrollWheel");
			// Keeps the length within [0.03, 2.0].
			if (leafExtendInput <= ExtendLowerThreshold) 
			{
				leafExtendInput = ExtendLowerThreshold;
			}
			if (leafExtendInput >= ExtendUpperThreshold)
			{
				leafExtendInput = ExtendUpperThreshold;
			}
			// The collider and grabber move with the handle length so the pickup zone stays at the
			// tip. The collider center z is the length + 0.17.
			boxCollider.center = new Vector3 (0.0f, 0.0f, leafExtendInput - 0.03f + 0.2f);
			handle.transform.localScale = new Vector3 (0.03f, leafExtendInput, 0.03f);
        grabber.transform.localPosition = new Vector3(-0.001f ,0.0f,0.12f + leafExtendInput );

    }


    /// Used for the OnTrigger events. Handles the objects in the scene that are triggered by the leaf area and can be pickable or directly change the scene.
    private void OnTriggerStay(Collider other)
    {
        // A grab happens only while the grip is held, the hand is empty and the object is tagged
        // "Interactable". While an object is held, other triggers are ignored.
        if (pressed && current == null && other.tag.Equals("Interactable"))
        {
            // If the type of the object is SWITCH execute switch properties.
            if ((int)other.gameObject.GetComponent<InteractiveObject>().type == 0)
            {
                // Set the culling mask of the main camera depending on the element that the user selects.
                // Perform the switch between the similar elements - switch1 and switch2.
                if (other.gameObject.name.Equals("Switch1"))
                {

                    // ~1024 shows every layer but layer 10, and -513 every layer but 9. The chosen
                    // switch turns green and the other red.
                    Camera.main.cullingMask = -1025;
                    other.gameObject.GetComponent<Renderer>().material.color = Color.green;  //Changing the material properties of the element.
                    GameObject.Find("Switch2").GetComponent<Renderer>().material.color = Color.red;
                }
                if (other.gameObject.name.Equals("Switch2"))
                {

                    Camera.main.cullingMask = -513;
                    other.gameObject.GetComponent<Renderer>().material.color = Color.green;
                    GameObject.Find("Switch1").GetComponent<Renderer>().material.color = Color.red;
                }
                // If the selected element is a Button the user starts or ends the game.
                if (other.gameObject.name.Equals("GameButton"))
                {
                    var instance = WorldManager.instance;
                    // Presses are ignored while a start or end transition runs.
                    if (instance.inTransition) return;

                    if (instance.isStart) 
                        instance.EndGame();
                    else
                        instance.StartGame();
                }
                // When a level is selected this functions are executed in order to set the selected level.
                if (other.gameObject.name.Equals("Level1"))
                {
                    WorldManager.instance.SetLevel(0);
                }
                if (other.gameObject.name.Equals("Level2"))
                {
                    WorldManager.instance.SetLevel(1);
                }
                if (other.gameObject.name.Equals("Level3"))
                {
                    WorldManager.instance.SetLevel(2);
                }

                return;
            }

            // If it is not a SWITCH then it is PICKABLE so the selected element will be tranfered to the corresponding grabber.
            current = other.gameObject;
            // Attaching the object to the grabber is left to ControllerManager.
            ControllerManager.instance.SetObjectInHand(gameObject, current);

            // Show the name of the object in hand.
            if (text != null)
            {
                text.text = current.name;
            }
        }
    }


    private void OnTriggerExit(Collider other)
    {

    }

    /// Used when the release on the controller button to free the object from the controller.
    private void Keyup()
    {
        // pressed is cleared even when nothing is held.
        pressed = false;
        if (current != null)
        {
            ControllerManager.instance.ReleaseHand(gameObject, current);
            current = null;
            // Reset the label text.
            if (text != null)
            {
                text.text = "Grab something";
            }
        }
    }


    /// Animation of the controller when the object is grabbed.
    private void AnimationPlay()
    {
        if (anim != null)
        {
            anim.Play("grabber");
        }
    }


    /// Animation of the controller when the object is released.
    private void AnimationStop()
    {
        if (anim != null)
        {
            anim.Play("grabberReverse");
        }
    }

    /// Used in other scripts to acess the object currently in hand.
    public GameObject ObjectInHand
    {
        get { return current; }
    }

    /// Used in other scripts to acess if the trigger button is pressed.
    public bool isPressed
    {
        get { return pressed; }
    }

	/// <summary>
	/// These are static, so both controllers share the same limits.
	/// </summary>
	public static float 	ExtendUpperThreshold = 2.0f;
	public static float		ExtendLowerThreshold = 0.03f;
}
