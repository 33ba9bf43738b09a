/*
 * Drives the room screens once a room is joined. Joining swaps the searching panel for the waiting
 * panel and rebuilds the list of player names. When the room is full, every client shows the
 * full-room panel and counts down; then the master sets the room's open state and loads the game
 * scene. A failed random join is handed to AutoMatchmaking.CreateRoom on the same GameObject. Back
 * leaves the room and lobby and rejoins the lobby one second later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;

public class MatchmakingRoom : MonoBehaviourPunCallbacks
{

    [SerializeField]
    private int multiPlayerSceneIndex = default;
    [SerializeField]
    private GameObject searchingPanel = default;
    [SerializeField]
    private GameObject waitingPanel = default;
    [SerializeField]
    private GameObject fullRoomPanel = default;
    [SerializeField]
    private GameObject onlyShowIfMaster = default;
    [SerializeField]
    private GameObject onlyShowIfClient = default;
    [SerializeField]
    private Transform playersContainer = default;
    [SerializeField]
    private GameObject playerListingPrefab = default;

    [SerializeField]
    public bool roomIsOpenInput;

    [SerializeField]
    public float startAnimationTime;

    
    private void ClearPlayerListings()
    {
        // Destroy is deferred to the end of the frame, so the old rows and the new ones from
        // ListPlayers coexist until then.
        for (int i = playersContainer.childCount - 1; i >= 0; i--)
        {
            Destroy(playersContainer.GetChild(i).gameObject);
        }
    }

    private void ListPlayers()
    {
        foreach(Player player in PhotonNetwork.PlayerList)
        {
            GameObject tempListing = Instantiate(playerListingPrefab, playersContainer);
            // The listing prefab's first child must carry a Text.
            Text tempText = tempListing.transform.GetChild(0).GetComponent<Text>();

            tempText.text = player.NickName;
        }

        UpdatePlayers();
    }

    public override void OnJoinedRoom()
    {
        Debug.Log("Joined Room");

        searchingPanel.SetActive(false);
        waitingPanel.SetActive(true);

        StartingGame();

        ClearPlayerListings();
        ListPlayers();
    }

    public void StartingGame() {
        // Both the joiner that fills the room and each member already inside reach this once. A
        // MaxPlayers of 0 counts as full at once.
        if (PhotonNetwork.CurrentRoom.PlayerCount >= PhotonNetwork.CurrentRoom.MaxPlayers)
        {

            Debug.Log("ROOM IS FULL, READY TO START GAME!");

            waitingPanel.SetActive(false);
            fullRoomPanel.SetActive(true);

            // The callback runs once startAnimationTime has passed; only the master's StartGame
            // acts.
            StartCoroutine(Singleton<Coroutines>.Instance.Countdown(startAnimationTime, () => { StartGame(); }));
            
        }
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        // Needs an AutoMatchmaking on this same GameObject.
        this.GetComponent<AutoMatchmaking>().CreateRoom(returnCode, message);
        Debug.Log(returnCode + "  " + message);
    }


    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        Debug.Log("A Player entered the room!");
        ClearPlayerListings();
        ListPlayers();

        StartingGame();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        Debug.Log("A Player left the room!");
        ClearPlayerListings();
        ListPlayers();
    }



    public void StartGame()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // False stops further players from joining the running game.
            PhotonNetwork.CurrentRoom.IsOpen = roomIsOpenInput;
            // Other clients follow because AutoMatchmaking turned on AutomaticallySyncScene.
            PhotonNetwork.LoadLevel(multiPlayerSceneIndex);
        } 
    }

    /// <summary>
    /// JoinLobby runs one second after BackOnClick's leave calls.
    /// </summary>
    IEnumerator rejoinLobby()
    {
        yield return new WaitForSeconds(1);
        PhotonNetwork.JoinLobby();
        UpdatePlayers();
    }

    public void BackOnClick()
    {
        waitingPanel.SetActive(false);
        this.GetComponent<AutoMatchmaking>().LeaveRoom();
        PhotonNetwork.LeaveRoom();
        PhotonNetwork.LeaveLobby();
        StartCoroutine(rejoinLobby());

    }

    public void UpdatePlayers()
    {
        var players = GameObject.FindGameObjectsWithTag("Player");
        foreach (var g in players)
        {
            // Every object tagged "Player" needs a PlayerController.
            g.GetComponent<PlayerController>().UpdatePlayerController();
        }
    }

    public void RoomIsOpenInput(bool status) {
        roomIsOpenInput = status;
    }
}
