/*
 * Checks Photon room handling against the Engine harness and its PhotonServer: NetworkController
 * joining on its own, and CreateAndJoinRooms buttons creating or joining "brain_room" from a
 * connected lobby. Each test resets the harness and registers the viewer scene and the brain_bone
 * prefab. Spy records state at the OnJoinedRoom callback, before the viewer scene load can change
 * it.
 */
using System;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class NetworkTests
{
    /// <summary>
    /// The scene expected after any successful join.
    /// </summary>
    const string Viewer = "viewer_screen_chinese_min_max";

    class Spy : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Called from OnJoinedRoom, so it has to be set before the room is joined.
        /// </summary>
        public Action joined;
        public override void OnJoinedRoom() { joined(); }
    }

    public NetworkTests()
    {
        Engine.Reset();
        Engine.Scenes[Viewer] = () => new GameObject("viewer");
        Engine.Prefabs["brain_bone"] = new GameObject("brain_bone");
    }

    [Fact]
    public void ControllerConnectsJoinsTheRoomAndLoadsTheViewer()
    {
        new GameObject("network").AddComponent<NetworkController>();
        // Waits up to 10 steps for the room.
        Assert.True(Engine.StepUntil(() => PhotonNetwork.CurrentRoom != null, 10));
        Assert.Equal("brain_room", PhotonNetwork.CurrentRoom.Name);
        Assert.Equal(4, PhotonNetwork.CurrentRoom.MaxPlayers);
        Assert.Equal(Viewer, SceneManager.GetActiveScene().name);
    }

    // The scene with the buttons and the info text, on a client connected to the master server.
    static (CreateAndJoinRooms rooms, Text info) Lobby()
    {
        var info = new GameObject("displayInfo").AddComponent<Text>();
        // A sentinel, so the failure test can show that the text was never changed.
        info.text = "offline";
        var rooms = new GameObject("rooms").AddComponent<CreateAndJoinRooms>();
        // The spawned model is expected at this position.
        rooms.transform.position = new Vector3(1, 2, 3);
        PhotonNetwork.ConnectUsingSettings();
        // The connection completes over several steps, not at once.
        Assert.True(Engine.StepUntil(() => PhotonNetwork.IsConnected, 5));
        return (rooms, info);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ButtonsCreateOrJoinSpawnTheModelAndTellTheRegion(bool create)
    {
        // The region name appears in the info text.
        PhotonServer.Region = "asia";
        if (!create)
        {
            // Joining needs the room to exist; creating needs the name free.
            PhotonServer.OpenRoom("brain_room", 4);
        }
        var (rooms, info) = Lobby();
        GameObject spawn = null;
        string text = null;
        // The model and the text are captured at join time, before the viewer scene loads.
        new GameObject("spy").AddComponent<Spy>().joined = () =>
        {
            spawn = GameObject.Find("brain_bone(Clone)");
            text = info.text;
        };
        if (create)
        {
            rooms.CreateRoom();
        }
        else
        {
            rooms.JoinRoom();
        }
        Assert.True(Engine.StepUntil(() => text != null, 5));
        Assert.Equal(new Vector3(1, 2, 3), spawn.transform.position);
        Assert.Equal("connected to asia server! room brain_room.", text);
        Assert.Equal(Viewer, SceneManager.GetActiveScene().name);
        // The same object is still found after the load, so it survives the scene change.
        Assert.Same(spawn, GameObject.Find("brain_bone(Clone)")); // the model outlives the scene load
    }

    [Theory]
    [InlineData(false, 0)] // no such room
    [InlineData(false, 1)] // the room is full
    [InlineData(true, 4)]  // another player holds the name
    public void FailedJoinOrCreateLoadsAndSpawnsNothing(bool create, int openMax)
    {
        if (openMax > 0)
        {
            // A capacity of 1 leaves the room full, 4 just takes the name, and 0 opens nothing.
            PhotonServer.OpenRoom("brain_room", openMax);
        }
        var (rooms, info) = Lobby();
        if (create)
        {
            rooms.CreateRoom();
        }
        else
        {
            rooms.JoinRoom();
        }
        // Five steps give any reply time to arrive before the checks that nothing changed.
        for (int i = 0; i < 5; i++)
        {
            Engine.Step();
        }
        Assert.Null(PhotonNetwork.CurrentRoom);
        Assert.Equal("", SceneManager.GetActiveScene().name);
        Assert.Null(GameObject.Find("brain_bone(Clone)"));
        Assert.Equal("offline", info.text);
        // Failures are handled without logging errors.
        Assert.Empty(Engine.Errors);
    }
}
