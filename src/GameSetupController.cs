/*
 * Spawns the local player's networked prefab when the scene starts. The prefab is Defender or
 * Mechanic, chosen from the class index in the Settings singleton. Any index other than 0 or 1
 * reschedules creation through Invoke with zero delay, so spawning keeps retrying until the
 * setting holds a valid class. Disconnect leaves the network and loads the menu scene only once
 * the connection has actually closed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using System.IO;

public class GameSetupController : MonoBehaviour {
    [Space (10)][SerializeField] 
    private string playerPrefab_Defender = "";

    [SerializeField] 
    private string playerPrefab_Mechanic = "";

    [Space (10)][SerializeField]
    private string playerClass = "";

    [Space (10)][SerializeField] 
    private Vector3 PlayerSpawnPosition = Vector3.zero;

    [SerializeField] 
    private int menuSceneIndex;

    [Space (10)][SerializeField]
    public Path_Manager playerSpawnPoints;

    private PhotonView PV;
    void Start()
    {
        // CreatePlayer does not use PV, so assigning PV afterwards is harmless.
        CreatePlayer();
        PV = GetComponent<PhotonView>();
    }

    void CreatePlayer() {
        Debug.Log("Creating Player");
        if(NetworkClass() == "Defender") {
            // Both branches load the prefab by name from the PhotonPrefabs resource folder and
            // place it at the fixed spawn position, with no rotation.
            PhotonNetwork.Instantiate(Path.Combine("PhotonPrefabs", playerPrefab_Defender), PlayerSpawnPosition, Quaternion.identity, 0);
        } else if(NetworkClass() == "Mechanic") {
            PhotonNetwork.Instantiate(Path.Combine("PhotonPrefabs", playerPrefab_Mechanic), PlayerSpawnPosition, Quaternion.identity, 0);
        } else {
            RetryPlayerCreation();
        }
    }

    private void RetryPlayerCreation() {
        Debug.Log("Retrying to create a player");
        Invoke("CreatePlayer", 0f);
    }

    /// <summary>
    /// Maps index 0 to "Defender" and 1 to "Mechanic". Index -1 and every other value yield an
    /// error string, which CreatePlayer treats as a reason to retry.
    /// </summary>
    string NetworkClass() {
        string STR = "ERROR! Invalid PlayerClassInt";
        switch(Singleton<Settings>.Instance.PlayerClassInt) {
            case -1:
                STR = "ERROR! Player Class Unassigned";
            break;
            case 0:
                STR = "Defender";
            break;
            case  1:
                STR = "Mechanic";
            break;
        }
        return STR;
    }

   public void Disconnect() {
        StartCoroutine( DoDisconnect() );
    }

    IEnumerator DoDisconnect() {
        PhotonNetwork.Disconnect();
        // Polls once per frame until the client reports it is disconnected, so the scene switch
        // never happens while the connection is still open.
        while ( PhotonNetwork.IsConnected ) { yield return null; }
        SceneManager.LoadScene(menuSceneIndex);
    }
}
