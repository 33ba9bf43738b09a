/*
 * Drives matchmaking from connecting to the Photon master server through picking a class to
 * joining or creating a room. On connect it shows the two connect buttons and restores the
 * nickname from PlayerPrefs, or makes one up. Picking a class stores it in the Settings singleton,
 * toggles that class's objects and starts a random join filtered by the "HC" room property. When
 * that join fails, MatchmakingRoom forwards the failure to CreateRoom. CreateRoom flips
 * playerClass to the other class and creates a room advertising it. So a Defender's room is found
 * by a Mechanic's search, and the reverse.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;

public class AutoMatchmaking : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Hidden again only by MatchmakingCancel; OnConnectedToMaster is what shows them.
    /// </summary>
    [SerializeField]
    private GameObject lobbyConnnectButton = default;
    [SerializeField]
    private GameObject pveConnnectButton = default;
    [SerializeField]
    private GameObject lobbyPanel = default;
    [SerializeField]
    private GameObject mainPanel = default;
    [SerializeField]
    private InputField playerNameInput = default;

    /// <summary>
    /// Each array needs at least two elements, since indices 0 and 1 are toggled as a pair.
    /// </summary>
    [SerializeField]
    GameObject[] Defender;
    [SerializeField]
    GameObject[] Mechanic;

    /// <summary>
    /// Either "Defender", "Mechanic" or empty before a class is chosen; it is the value sent as the
    /// "HC" property.
    /// </summary>
    public string playerClass = "";

    private string roomName = "";
    private int roomSize = 2;

    /// <summary>
    /// One instance is reused by every search: MatchmakingSearch replaces its properties and
    /// CreateRoom edits them.
    /// </summary>
    RoomOptions roomOptions = new RoomOptions { IsVisible = true, IsOpen = true };

    void Start()
    {
        // Nothing else connects; coming back from a game after Disconnect connects again.
        if (!PhotonNetwork.IsConnected)
        {
            PhotonNetwork.ConnectUsingSettings();
        }
    }

    public override void OnConnectedToMaster()
    {
        // Lets the master's LoadLevel in MatchmakingRoom.StartGame move every client in the room
        // to the game scene.
        PhotonNetwork.AutomaticallySyncScene = true;

        lobbyConnnectButton.SetActive(true);
        pveConnnectButton.SetActive(true);
        // GetString returns an empty string when the key was never saved, which the check below
        // catches.
        PhotonNetwork.NickName = PlayerPrefs.GetString("Nickname");

        /* If PlayerPref is not set, Generate a nickname for the client */
        if (PhotonNetwork.NickName == "") {
            // Range with int bounds excludes the upper one, giving names such as "Player 417" from
            // 0 to 999.
            PhotonNetwork.NickName = "Player " + UnityEngine.Random.Range(0, 1000);
        }

        playerNameInput.text = PhotonNetwork.NickName;
        Debug.Log("Connected to Master");

    }

    public void PlayerNameUpdate(string nameInput)
    {
        PhotonNetwork.NickName = nameInput;
        // Saved so the next OnConnectedToMaster restores this name instead of generating one.
        PlayerPrefs.SetString("Nickname", nameInput);
        PlayerPrefs.Save();
        Debug.Log("Saved player name as [" + nameInput + "]");
    }

    public void JoinLobbyOnClick() {
        mainPanel.SetActive(false);
        lobbyPanel.SetActive(true);
        PhotonNetwork.JoinLobby();
    }

    /// <summary>
    /// The returned predicate compares names with ==, so matching is exact and case-sensitive.
    /// </summary>
    static System.Predicate<RoomInfo> ByName(string name)
    {
        return delegate (RoomInfo room)
        {
            return room.Name == name;
        };
    }

   

    public void OnRoomNameChanged (string nameIn) {
        roomName = nameIn;
    }

    public void OnRoomSizeChanged(string sizeIn) {
        // Empty or non-numeric text keeps the last size. The value is later cast to byte, so sizes
        // above 255 wrap.
        if (int.TryParse(sizeIn, out int size)) { roomSize = size; }
    }

    public void SetRoomClassDefender() {
        playerClass = "Defender";

        // Settings keeps the chosen class even if CreateRoom later flips playerClass.
        Singleton<Settings>.Instance.PlayerClass = "Defender";
        Singleton<Settings>.Instance.PlayerClassInt = 0;

        Defender[0].SetActive(true);
        Defender[1].SetActive(true);

        Mechanic[0].SetActive(false);
        Mechanic[1].SetActive(false);

        MatchmakingSearch();
    }

    public void SetRoomClassMechanic() {
        playerClass = "Mechanic";

        Singleton<Settings>.Instance.PlayerClass = "Mechanic";
        Singleton<Settings>.Instance.PlayerClassInt = 1;

        Defender[0].SetActive(false);
        Defender[1].SetActive(false);

        Mechanic[0].SetActive(true);
        Mechanic[1].SetActive(true);

        MatchmakingSearch();
    }

    public void MatchmakingSearch() {
        Debug.Log("Searching for a room matching the user settings");

        // For example, a size of 300 becomes 44.
        roomOptions.MaxPlayers = (byte)roomSize;
        // A new table each search, so a value flipped by a previous CreateRoom does not carry
        // over.
        roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { { "HC", playerClass } };
        // The filter in JoinRandomRoom can only match properties that are listed for the lobby.
        roomOptions.CustomRoomPropertiesForLobby = new string[] { "HC" };

        // Matches only rooms whose "HC" equals this class and whose max player count equals
        // roomSize; on failure Photon calls OnJoinRandomFailed.
        PhotonNetwork.JoinRandomRoom(roomOptions.CustomRoomProperties, (byte)roomSize);
        Debug.Log(roomOptions.CustomRoomProperties);
    }

    /// <summary>
    /// Needs MatchmakingSearch to have run first, as it dereferences the properties table built
    /// there; an empty class is left as it is.
    /// </summary>
    public void CreateRoom(short returnCode, string message)
    {
        Debug.Log("Failed finding a room matching the user settings, creating a new room!");
        Debug.Log("[" + returnCode + "] " + message);
        if (playerClass == "Mechanic") { playerClass = "Defender"; }
        else if (playerClass == "Defender") { playerClass = "Mechanic"; }
        // Removed before adding, because Hashtable.Add throws when the key already exists.
        roomOptions.CustomRoomProperties.Remove("HC");
        roomOptions.CustomRoomProperties.Add("HC", playerClass);

        // If this fails, OnCreateRoomFailed only logs and no other room is tried.
        PhotonNetwork.CreateRoom(roomName, roomOptions);
    }

    public override void OnCreateRoomFailed(short returnCode, string message)
    {
        Debug.Log("Tried to create a new room but failed, there must already be a room with the same name!");
        Debug.Log(returnCode);
        Debug.Log(message);
    }


    public void LeaveRoom() {
        
    }


    public void MatchmakingCancel() { 
        
        mainPanel.SetActive(true);
        lobbyPanel.SetActive(false);
        PhotonNetwork.LeaveLobby();

        lobbyConnnectButton.SetActive(false);
        pveConnnectButton.SetActive (false);
    }
}
