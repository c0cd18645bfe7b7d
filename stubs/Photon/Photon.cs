// Stand-in for the game's network service (Photon PUN and its cloud), which is not rebuilt: an
// in-process server with a lobby and rooms by name. Callbacks reach every enabled
// MonoBehaviourPunCallbacks in a later frame, as from a server. Only what src/ calls, plus the host
// side in PhotonServer.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Photon.Realtime
{
    public class RoomOptions
    {
        public int MaxPlayers;
    }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby();
    }

    public class Room
    {
        public string Name { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public int PlayerCount { get; internal set; }

        /// <summary>A room prints as its name.</summary>
        public override string ToString()
        {
            // Gives only the name, while PUN's Room.ToString also reports visibility, openness and
            // player counts.
            return Name;
        }
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    /// <summary>Host side: the server's setting and its rooms.</summary>
    public static class PhotonServer
    {
        /// <summary>The region this client connects to (the project's settings name it).</summary>
        public static string Region = "eu";
        internal static readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        internal static readonly List<Action> pending = new List<Action>();

        /// <summary>A room opened by another player.</summary>
        public static void OpenRoom(string name, int maxPlayers)
        {
            rooms[name] = new Room { Name = name, MaxPlayers = maxPlayers, PlayerCount = 1 };
        }

        static PhotonServer()
        {
            Engine.FrameStarted += Deliver;
            Engine.Resetting += () =>
            {
                rooms.Clear();
                pending.Clear();
                PhotonNetwork.Disconnect();
            };
        }

        internal static void Later(Action action)
        {
            pending.Add(action);
        }

        static void Deliver()
        {
            var due = pending.ToList();
            pending.Clear();
            foreach (var action in due)
            {
                action();
            }
        }

        internal static void Callback(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (var cb in UnityEngine.Object.FindObjectsOfType<MonoBehaviourPunCallbacks>())
            {
                if (cb.isActiveAndEnabled)
                {
                    try
                    {
                        call(cb);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
    }

    public static class PhotonNetwork
    {
        static bool connected;

        public static bool IsConnected { get { return connected; } }
        public static bool InLobby { get; private set; }
        public static Room CurrentRoom { get; private set; }
        public static string CloudRegion { get { return connected ? PhotonServer.Region : null; } }

        public static bool ConnectUsingSettings()
        {
            PhotonServer.Later(() =>
            {
                connected = true;
                PhotonServer.Callback(cb => cb.OnConnectedToMaster());
            });
            return true;
        }

        internal static void Disconnect()
        {
            connected = false;
            InLobby = false;
            CurrentRoom = null;
        }

        public static bool JoinLobby()
        {
            if (!Ready("JoinLobby"))
            {
                return false;
            }
            PhotonServer.Later(() =>
            {
                InLobby = true;
                PhotonServer.Callback(cb => cb.OnJoinedLobby());
            });
            return true;
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null)
        {
            if (!Ready("CreateRoom"))
            {
                return false;
            }
            PhotonServer.Later(() => Create(roomName, roomOptions));
            return true;
        }

        public static bool JoinRoom(string roomName)
        {
            if (!Ready("JoinRoom"))
            {
                return false;
            }
            PhotonServer.Later(() => Join(roomName));
            return true;
        }

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            if (!Ready("JoinOrCreateRoom"))
            {
                return false;
            }
            PhotonServer.Later(() =>
            {
                if (PhotonServer.rooms.ContainsKey(roomName))
                {
                    Join(roomName);
                }
                else
                {
                    Create(roomName, roomOptions);
                }
            });
            return true;
        }

        public static void LoadLevel(string levelName)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(levelName);
        }

        /// <summary>Clones the prefab of that name (Engine.Prefabs) at the given pose.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Failed to Load \"" + prefabName + "\". Verify the Prefab is in a Resources folder.");
                return null;
            }
            // Makes a plain local clone with no room check and no network view. PUN's Instantiate
            // requires the client to be in a room and creates a networked object.
            return UnityEngine.Object.Instantiate(prefab, position, rotation);
        }

        static bool Ready(string operation)
        {
            if (!connected || CurrentRoom != null)
            {
                Debug.LogError(operation + " failed. Client is not on the master server or not ready for calls.");
                return false;
            }
            return true;
        }

        static void Create(string roomName, RoomOptions roomOptions)
        {
            if (PhotonServer.rooms.ContainsKey(roomName))
            {
                PhotonServer.Callback(cb => cb.OnCreateRoomFailed(32766, "A game with the specified id already exist."));
                return;
            }
            PhotonServer.OpenRoom(roomName, roomOptions?.MaxPlayers ?? 0);
            CurrentRoom = PhotonServer.rooms[roomName];
            InLobby = false;
            PhotonServer.Callback(cb => cb.OnCreatedRoom());
            PhotonServer.Callback(cb => cb.OnJoinedRoom());
        }

        static void Join(string roomName)
        {
            Room room;
            if (!PhotonServer.rooms.TryGetValue(roomName, out room) || (room.MaxPlayers > 0 && room.PlayerCount >= room.MaxPlayers))
            {
                PhotonServer.Callback(cb => cb.OnJoinRoomFailed(room == null ? (short)32758 : (short)32765, room == null ? "Game does not exist" : "Game full"));
                return;
            }
            room.PlayerCount++;
            CurrentRoom = room;
            InLobby = false;
            PhotonServer.Callback(cb => cb.OnJoinedRoom());
        }
    }
}
