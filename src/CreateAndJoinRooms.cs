using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

/// <summary>
/// Creates or joins the one fixed shared room and, once inside, loads the viewer and spawns the
/// networked model.
/// </summary>
public class CreateAndJoinRooms : MonoBehaviourPunCallbacks {
    Text thisText;
    void start() {
    }

    public void CreateRoom() {
        PhotonNetwork.CreateRoom( "brain_room");
        Debug.Log( "we are created room brain_room");
    }

    public void JoinRoom() {
        PhotonNetwork.JoinRoom( "brain_room");
        Debug.Log( "we are join room brain_room");
    }
    public override void OnJoinedRoom() {
        PhotonNetwork.LoadLevel( "viewer_screen_chinese_min_max");
        // The model prefab is instantiated over the network so every player in the room sees it; it
        // is kept through the level load, which would otherwise destroy it with this scene.
        DontDestroyOnLoad(PhotonNetwork.Instantiate( "brain_bone", transform.position, Quaternion.identity, 0));
        Debug.Log( "we are join room : " + PhotonNetwork.CurrentRoom + ".");
        GameObject tempObj;
        tempObj = GameObject.Find ("displayInfo");
        thisText = tempObj.GetComponent <Text>();
        thisText.text = "connected to " + PhotonNetwork.CloudRegion + " server! room " + PhotonNetwork.CurrentRoom + ".";
    }

}
