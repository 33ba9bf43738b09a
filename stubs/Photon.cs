// Stand-in for Photon PUN 2 (Photon.Pun, Photon.Realtime, ExitGames.Client.Photon.Hashtable) and
// the Photon cloud: one in-process cloud shared by all worlds, one client per world, no sockets and
// no address. Server state changes at once; what the server sends a client arrives in a later frame.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    /// <summary>A missing key reads as null, as in Photon.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out var value) ? value : null; }
            set { base[key] = value; }
        }
        public override string ToString() { return "{" + string.Join(", ", this.Select(p => p.Key + "=" + p.Value)) + "}"; }
    }
}

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; internal set; }
        public string NickName { get; set; } = "";
    }

    public class RoomInfo
    {
        public string Name { get; internal set; }
        public byte MaxPlayers { get; internal set; }
        public bool IsOpen { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();
        public int PlayerCount { get { return ((Room)this).members.Count; } }
    }

    public class Room : RoomInfo
    {
        internal readonly List<Pun.PhotonClient> members = new List<Pun.PhotonClient>();
        internal readonly List<Pun.SpawnEvent> cache = new List<Pun.SpawnEvent>();
        internal int level = -1, lastActor;
        public int MasterClientId { get; internal set; }
    }

    public class RoomOptions
    {
        public byte MaxPlayers;
        public bool IsVisible = true;
        public bool IsOpen = true;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }
}

namespace Photon.Pun
{
    public enum RpcTarget { All, MasterClient }

    [AttributeUsage(AttributeTargets.Method)] public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public Player Sender;
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    public class PhotonStream
    {
        readonly List<object> data;
        int next;
        internal PhotonStream(List<object> data, bool writing) { this.data = data; IsWriting = writing; }
        public bool IsWriting { get; }
        public bool IsReading { get { return !IsWriting; } }
        public void SendNext(object value) { data.Add(value); }
        public object ReceiveNext() { return data[next++]; }
    }

    internal class SpawnEvent
    {
        public string path;
        public Vector3 position;
        public Quaternion rotation;
        public int owner, viewId;
    }

    /// <summary>Removes every room and its players: a new run of the cloud.</summary>
    public static class PhotonCloud
    {
        internal static readonly List<Room> Rooms = new List<Room>();
        internal static int roomsMade;
        public static void Reset() { Rooms.Clear(); roomsMade = 0; }
    }

    /// <summary>The client of one world.</summary>
    internal class PhotonClient
    {
        internal readonly World world;
        internal bool connected, inLobby, autoSync;
        internal Room room;
        internal readonly Player local = new Player();
        internal readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        internal int lastViewId;
        readonly List<(int frame, Action message)> inbox = new List<(int, Action)>();

        static PhotonClient()
        {
            World.BeforeFrame += w => (w.Photon as PhotonClient)?.Receive();
            World.AfterFrame += w => (w.Photon as PhotonClient)?.Serialize();
        }

        PhotonClient(World world) { this.world = world; }

        internal static PhotonClient Of(World world) { return (PhotonClient)(world.Photon ?? (world.Photon = new PhotonClient(world))); }

        internal IEnumerable<PhotonClient> Others { get { return room == null ? Enumerable.Empty<PhotonClient>() : room.members.Where(m => m != this).ToList(); } }
        internal bool IsMaster { get { return room != null && room.MasterClientId == local.ActorNumber; } }

        /// <summary>Queues a message from the server; it runs in this world in a later frame.</summary>
        internal void Post(Action message) { inbox.Add((world.frameCount, message)); }

        internal void Callback(Action<MonoBehaviourPunCallbacks> call)
        {
            Post(() =>
            {
                foreach (var target in world.ActiveObjects().SelectMany(g => g.components).OfType<MonoBehaviourPunCallbacks>().Where(c => c.enabled).ToList())
                {
                    world.Call(() => call(target));
                }
            });
        }

        /// <summary>Reads no more messages once a scene load has started, as PUN pauses them.</summary>
        void Receive()
        {
            while (inbox.Count > 0 && inbox[0].frame < world.frameCount && world.pendingScene < 0)
            {
                var message = inbox[0].message;
                inbox.RemoveAt(0);
                world.Call(message);
            }
        }

        internal void Join(Room target)
        {
            room = target;
            inLobby = false;
            lastViewId = 0;
            local.ActorNumber = ++target.lastActor;
            target.members.Add(this);
            if (target.members.Count == 1) target.MasterClientId = local.ActorNumber;
            Callback(c => c.OnJoinedRoom());
            if (autoSync && target.level >= 0 && target.level != world.sceneIndex) Post(() => world.LoadScene(target.level));
            foreach (var e in target.cache) Post(() => Spawn(e));
            var joiner = local;
            foreach (var m in Others) m.Callback(c => c.OnPlayerEnteredRoom(joiner));
        }

        /// <summary>Hands the master on and removes the leaver's networked objects everywhere.</summary>
        internal void Leave(bool backToMaster)
        {
            var left = room;
            if (left == null) return;
            room = null;
            left.members.Remove(this);
            int actor = local.ActorNumber;
            left.cache.RemoveAll(e => e.owner == actor);
            if (left.members.Count == 0) PhotonCloud.Rooms.Remove(left);
            else if (left.MasterClientId == actor) left.MasterClientId = left.members.Min(m => m.local.ActorNumber);
            var leaver = local;
            foreach (var m in left.members)
            {
                m.Post(() => m.RemoveViews(v => v.OwnerActorNr == actor));
                m.Callback(c => c.OnPlayerLeftRoom(leaver));
            }
            RemoveViews(v => v.OwnerActorNr != 0);
            if (backToMaster) Callback(c => c.OnConnectedToMaster());
        }

        void RemoveViews(Func<PhotonView, bool> which)
        {
            foreach (var v in views.Values.Where(v => v != null && which(v)).ToList()) world.destroyQueue.Add(v.gameObject);
        }

        internal GameObject Spawn(SpawnEvent e)
        {
            var prefab = Resources.Load<GameObject>(e.path);
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + e.path + ". Verify the Prefab is in a Resources folder.");
                return null;
            }
            return UnityEngine.Object.Clone(prefab, null, false, go =>
            {
                go.transform.position = e.position;
                go.transform.rotation = e.rotation;
                var view = go.GetComponent<PhotonView>();
                view.OwnerActorNr = e.owner;
                view.ViewID = e.viewId;
            });
        }

        internal PhotonView Find(int viewId) { return views.TryGetValue(viewId, out var v) && v != null ? v : null; }

        /// <summary>Queues an act on this client's copy of a view, skipped when the copy is gone.</summary>
        internal void ToView(int viewId, Action<PhotonView> act) { Post(() => { var v = Find(viewId); if (v != null) act(v); }); }

        /// <summary>Every 5th frame the owner of each view in play writes its observables; the others read them.</summary>
        void Serialize()
        {
            if (room == null || world.frameCount % 5 != 0) return;
            var info = new PhotonMessageInfo { Sender = local };
            foreach (var view in views.Values.Where(v => v != null && v.IsMine && v.Started).ToList())
            {
                var data = new List<object>();
                var writer = new PhotonStream(data, true);
                foreach (var o in view.Observed()) world.Call(() => o.OnPhotonSerializeView(writer, info));
                int id = view.ViewID;
                foreach (var m in Others)
                {
                    m.ToView(id, copy =>
                    {
                        var reader = new PhotonStream(data, false);
                        foreach (var o in copy.Observed()) m.world.Call(() => o.OnPhotonSerializeView(reader, info));
                    });
                }
            }
        }
    }

    public static class PhotonNetwork
    {
        static PhotonClient Client { get { return PhotonClient.Of(World.Current); } }

        public static bool IsConnected { get { return Client.connected; } }
        public static bool InRoom { get { return Client.room != null; } }
        public static bool InLobby { get { return Client.inLobby; } }
        public static bool IsMasterClient { get { return Client.IsMaster; } }
        public static bool AutomaticallySyncScene { get { return Client.autoSync; } set { Client.autoSync = value; } }
        public static string NickName { get { return Client.local.NickName; } set { Client.local.NickName = value; } }
        public static Player LocalPlayer { get { return Client.local; } }
        public static Room CurrentRoom { get { return Client.room; } }

        /// <summary>Ordered by actor number.</summary>
        public static Player[] PlayerList
        {
            get { return Client.room == null ? new Player[0] : Client.room.members.Select(m => m.local).OrderBy(p => p.ActorNumber).ToArray(); }
        }

        public static bool ConnectUsingSettings()
        {
            var c = Client;
            if (c.connected) return false;
            c.connected = true;
            c.Callback(m => m.OnConnectedToMaster());
            return true;
        }

        public static void Disconnect()
        {
            var c = Client;
            c.Leave(false);
            // No OnDisconnected callback follows in this stub, unlike PUN.
            c.connected = false;
            c.inLobby = false;
        }

        static bool OnMasterServer(string operation)
        {
            if (Client.connected && Client.room == null) return true;
            Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnConnectedToMaster.");
            return false;
        }

        public static bool JoinLobby()
        {
            if (!OnMasterServer("JoinLobby")) return false;
            // Joining the lobby calls no OnJoinedLobby here, unlike PUN, which calls it once the
            // lobby is joined.
            Client.inLobby = true;
            return true;
        }

        /// <summary>The client is back on the master server: OnConnectedToMaster follows.</summary>
        public static bool LeaveLobby()
        {
            var c = Client;
            if (!c.inLobby) return false;
            c.inLobby = false;
            c.Callback(m => m.OnConnectedToMaster());
            return true;
        }

        public static bool LeaveRoom()
        {
            if (Client.room == null) return false;
            // Only OnConnectedToMaster follows here, whereas PUN calls OnLeftRoom first.
            Client.Leave(true);
            return true;
        }

        /// <summary>An empty name gets a generated one; a taken name calls OnCreateRoomFailed.</summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null)
        {
            var c = Client;
            if (!OnMasterServer("CreateRoom")) return false;
            roomOptions = roomOptions ?? new RoomOptions();
            // An empty name gets a numbered "Room N" name here, while the Photon server generates
            // a unique id for it.
            if (string.IsNullOrEmpty(roomName)) roomName = "Room " + (++PhotonCloud.roomsMade);
            if (PhotonCloud.Rooms.Any(r => r.Name == roomName))
            {
                c.Callback(m => m.OnCreateRoomFailed(32766, "A game with the specified id already exist."));
                return true;
            }
            var properties = new Hashtable();
            foreach (var p in roomOptions.CustomRoomProperties ?? new Hashtable()) properties[p.Key] = p.Value;
            var room = new Room
            {
                Name = roomName, MaxPlayers = roomOptions.MaxPlayers, IsOpen = roomOptions.IsOpen,
                IsVisible = roomOptions.IsVisible, CustomProperties = properties
            };
            PhotonCloud.Rooms.Add(room);
            // Only OnJoinedRoom follows here, whereas PUN calls OnCreatedRoom before OnJoinedRoom.
            c.Join(room);
            return true;
        }

        /// <summary>The first open, visible, not full room whose properties and size match (size 0: any).</summary>
        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
        {
            var c = Client;
            if (!OnMasterServer("JoinRandomRoom")) return false;
            var room = PhotonCloud.Rooms.FirstOrDefault(r => r.IsOpen && r.IsVisible
                && (r.MaxPlayers == 0 || r.PlayerCount < r.MaxPlayers)
                && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers)
                && (expectedCustomRoomProperties ?? new Hashtable()).All(p => Equals(r.CustomProperties[p.Key], p.Value)));
            if (room == null) c.Callback(m => m.OnJoinRandomFailed(32760, "No match found"));
            else c.Join(room);
            return true;
        }

        /// <summary>Loads here and, when the master syncs scenes, in the room's other clients.</summary>
        public static void LoadLevel(int levelNumber)
        {
            var c = Client;
            c.world.LoadScene(levelNumber);
            if (!c.IsMaster || !c.autoSync) return;
            c.room.level = levelNumber;
            foreach (var m in c.Others) m.Post(() => { if (m.autoSync) m.world.LoadScene(levelNumber); });
        }

        /// <summary>Clones the prefab here with a new view owned by this client, and in every other client.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            var c = Client;
            if (c.room == null)
            {
                Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects when connected to a Game Server. Client should call this only after successfully joining a room.");
                return null;
            }
            var e = new SpawnEvent { path = prefabName, position = position, rotation = rotation, owner = c.local.ActorNumber, viewId = c.local.ActorNumber * 1000 + ++c.lastViewId };
            c.room.cache.Add(e);
            foreach (var m in c.Others) m.Post(() => m.Spawn(e));
            return c.Spawn(e);
        }

        /// <summary>Only the owner or the master may remove a networked object; it goes everywhere.</summary>
        public static void Destroy(PhotonView targetView)
        {
            // A null view returns silently in this stub; PUN logs an error for it instead.
            if (targetView == null) return;
            var c = Client;
            if (!targetView.IsMine && !c.IsMaster)
            {
                Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: " + targetView.ViewID);
                return;
            }
            int id = targetView.ViewID;
            c.room?.cache.RemoveAll(e => e.viewId == id);
            UnityEngine.Object.Destroy(targetView.gameObject);
            foreach (var m in c.Others) m.ToView(id, v => UnityEngine.Object.Destroy(v.gameObject));
        }
    }

    public class PhotonView : MonoBehaviour
    {
        int viewId;
        /// <summary>0 for a scene view, which belongs to the master.</summary>
        public int OwnerActorNr;

        PhotonClient Client { get { return PhotonClient.Of(gameObject.world); } }

        /// <summary>Setting it registers the view with its world's client.</summary>
        public int ViewID
        {
            get { return viewId; }
            set { viewId = value; if (gameObject.world != null) Client.views[value] = this; }
        }

        public bool IsMine
        {
            get
            {
                var c = Client;
                return c.room != null && (OwnerActorNr == 0 ? c.IsMaster : OwnerActorNr == c.local.ActorNumber);
            }
        }

        public static PhotonView Find(int viewID) { return PhotonClient.Of(World.Current).Find(viewID); }

        /// <summary>Its object is in play: active, and its scripts have had Start.</summary>
        internal bool Started { get { return gameObject.activeInHierarchy && gameObject.components.OfType<MonoBehaviour>().All(m => m.started || !m.enabled); } }

        internal IEnumerable<IPunObservable> Observed() { return gameObject.components.OfType<IPunObservable>().ToList(); }

        /// <summary>All runs here at once and elsewhere later; MasterClient runs on the master.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            var c = Client;
            if (c.room == null)
            {
                Debug.LogError("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
                return;
            }
            int id = ViewID;
            if (target == RpcTarget.All || (target == RpcTarget.MasterClient && c.IsMaster)) Execute(methodName, parameters);
            foreach (var m in c.Others.Where(m => target != RpcTarget.MasterClient || m.IsMaster))
            {
                m.ToView(id, v => v.Execute(methodName, parameters));
            }
        }

        void Execute(string methodName, object[] parameters)
        {
            bool found = false;
            foreach (var script in gameObject.components.OfType<MonoBehaviour>().ToList())
            {
                var method = World.FindMethod(script.GetType(), methodName);
                if (method == null || !method.IsDefined(typeof(PunRPC), false)) continue;
                found = true;
                gameObject.world.Call(() => method.Invoke(script, parameters));
            }
            if (!found) Debug.LogError("PhotonView with ID " + ViewID + " has no (non-static) method \"" + methodName + "\" marked with the [PunRPC] property!");
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView { get { return GetComponent<PhotonView>(); } }
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRandomFailed(short returnCode, string message) { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
    }

    /// <summary>Syncs the object's position and rotation from its owner.</summary>
    public class PhotonTransformView : MonoBehaviour, IPunObservable
    {
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(transform.position);
                stream.SendNext(transform.rotation);
            }
            else
            {
                // Received values are applied at once here, whereas PUN's PhotonTransformView
                // moves the object toward them over the following frames.
                transform.position = (Vector3)stream.ReceiveNext();
                transform.rotation = (Quaternion)stream.ReceiveNext();
            }
        }
    }
}
