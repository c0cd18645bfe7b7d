using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

/// <summary>
/// Connects with the project's Photon settings, then lobby, then the shared room, then loads the
/// viewer scene.
/// </summary>
public class NetworkController : MonoBehaviourPunCallbacks
{

    // Start is called before the first frame update
    void Start()
    {
        //Connect to a server
        PhotonNetwork.ConnectUsingSettings();
    }


    //Called when the player is connected to the master server
    public override void OnConnectedToMaster()
    {
        Debug.Log("we are now connected to the " + PhotonNetwork.CloudRegion + " server!");
        PhotonNetwork.JoinLobby();

    }


    //Called when the player connects to the lobby
    public override void OnJoinedLobby()
    {
        // Every client uses the same room name, so they all end up in one room of at most four
        // players.
        PhotonNetwork.JoinOrCreateRoom("brain_room", new RoomOptions
        {
            MaxPlayers = 4
        }, TypedLobby.Default);

        // The level load is requested in the same callback as the join request, without waiting
        // for OnJoinedRoom.
        PhotonNetwork.LoadLevel("viewer_screen_chinese_min_max");
        Debug.Log("move to viewer_screen_chinese_min_max");

    }


}
