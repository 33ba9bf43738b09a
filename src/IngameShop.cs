/*
 * Runs the shop around a trigger volume. The trigger callbacks record which locally owned class is
 * in range and which player object is current. Update opens the shop once that player stops
 * moving, keeps the matching class canvas enabled while open, and shows revive prompts when the
 * remote player is dead. It also recounts purchasable cards each frame to toggle highlight
 * objects. Cards add themselves to localCards. isAnyPlayerNearGumball blocks reopening until the
 * player has left the trigger and entered again.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class IngameShop : MonoBehaviour {
    [SerializeField] public GameObject shopCanvasMenu_Defender;
    [SerializeField] public GameObject shopCanvasMenu_Mechanic;

    [Space(10)]
    [SerializeField] public GameObject reviveNotification;
    [SerializeField] public GameObject reviveButton_Defender;
    [SerializeField] public GameObject reviveButton_Mechanic;
    [SerializeField] public int revivePrice;

    [Space(10)]
    [SerializeField] public bool localCanBuy;
    [SerializeField] public GameObject[] enableWhenCanBuy;
    [SerializeField] public List<GameObject> localCards;
    [SerializeField] public int validCards = 0;

    [Space(10)]
    [SerializeField] public bool shopActive;

    [Space(10)]
    [SerializeField] public bool defenderInRadius;
    [SerializeField] public bool mechanicInRadius;

    [SerializeField] public GameObject currentPlayer;

    private bool isAnyPlayerNearGumball;

    void Start() {
        shopCanvasMenu_Defender.SetActive(false);
        shopCanvasMenu_Mechanic.SetActive(false);
    }

    void Update() {
        // The second call returns a non-owned player, preferring a dead one, which drives the
        // revive prompts below.
        GameObject localPlayer = FindLocalPlayer();
        GameObject remotePlayer = FindLocalPlayer(true);

        if (localPlayer != null) {
            // The class canvas object stays active, and only its Canvas component follows
            // shopActive. The other class's canvas stays inactive from Start.
            switch(localPlayer.GetComponent<PlayerController>().playerClass) {
                case "Defender":
                    shopCanvasMenu_Defender.SetActive(true);
                    shopCanvasMenu_Defender.GetComponent<Canvas>().enabled = shopActive;
                break;

                case "Mechanic":
                    shopCanvasMenu_Mechanic.SetActive(true);
                    shopCanvasMenu_Mechanic.GetComponent<Canvas>().enabled = shopActive;
                break;
            }
        }

        // Opens only when the shop is closed, no open has happened since the last exit, and the
        // player in range is standing still.
        if(isAnyPlayerNearGumball == false && shopActive == false) {
            if(defenderInRadius == true || mechanicInRadius == true) {
                if(currentPlayer.GetComponent<PlayerController>().Moving == false) {
                    OpenShop();
                }
            }
        }

        // The joystick is disabled on every frame the shop is open; CloseShop turns it back on and
        // clears currentPlayer to stop this.
        if(shopActive == true && currentPlayer != null) {
            currentPlayer.GetComponent<PlayerController>().ToggleJoystick(false);
        }

        // Without a remote player, the revive objects keep whatever state they last had.
        if(remotePlayer != null) {
            bool Activate = !remotePlayer.GetComponent<PlayerController>().Alive;

            reviveNotification.SetActive(Activate);
            reviveButton_Defender.SetActive(Activate);
            reviveButton_Mechanic.SetActive(Activate);
        }

        // Recounted from zero each frame. A Card counts when cardBuyable is set. A Revive card
        // counts only when a dead remote player exists and the card is affordable. Example: two
        // buyable cards plus an affordable revive for a dead partner give 3, which turns the
        // effects on.
        validCards = 0;
        foreach(GameObject card in localCards) {
            if(card.GetComponent<Card>() != null) {
                if(card.GetComponent<Card>().cardBuyable == true) {
                    validCards++;
                }
            }
            if (card.GetComponent<Revive>()) {
                if(remotePlayer != null) {
                    if(remotePlayer.GetComponent<PlayerController>().Alive == false) {
                        if(card.GetComponent<Revive>().buyable == true) {
                            validCards++;
                        }
                    }
                }
            }
        }

        if(validCards > 0) {
            EnableEffects(true);
        } else {
            EnableEffects(false);
        }
    }

    public void EnableEffects(bool enable = true) {
        foreach(GameObject obj in enableWhenCanBuy) {
            obj.SetActive(enable);
        }
    }

    public void OpenShop() {
        shopActive = true;
        isAnyPlayerNearGumball = true;
    }

    /// <summary>
    /// Expects currentPlayer to be set, which OnTriggerEnter does when a local player enters.
    /// </summary>
    public void CloseShop() {
        shopActive = false;
        currentPlayer.GetComponent<PlayerController>().ToggleJoystick(true);
        currentPlayer = null;
    }

    /// <summary>
    /// Only the locally owned player counts. A Mechanic counts only when its gridState is "Idle",
    /// so entering while in another state does not register it.
    /// </summary>
    private void OnTriggerEnter(Collider other) {
        if(other.tag == "Player") {
            if(other.GetComponent<PhotonView>().IsMine) {
                if(other.GetComponent<PlayerController>().playerClass == "Defender") {
                    defenderInRadius = true;
                    currentPlayer = other.gameObject;
                } else if(other.GetComponent<PlayerController>().playerClass == "Mechanic") {
                    if(other.GetComponent<PlayerController>().gridState == "Idle") {
                        mechanicInRadius = true;
                        currentPlayer = other.gameObject;
                    }
                }
            }
        }
    }

     /// <summary>
     /// Exit clears the radius flag without checking gridState, and it resets
     /// isAnyPlayerNearGumball so the shop can open again on the next entry.
     /// </summary>
     private void OnTriggerExit(Collider other) {
        if(other.tag == "Player") {
            if(other.GetComponent<PhotonView>().IsMine) {
                if(other.GetComponent<PlayerController>().playerClass == "Defender") {
                    defenderInRadius = false;
                    isAnyPlayerNearGumball = false;
                } else if(other.GetComponent<PlayerController>().playerClass == "Mechanic") {
                        mechanicInRadius = false;
                        isAnyPlayerNearGumball = false;
                }
            }
        }
    }
    
    /// <summary>
    /// With false, returns the last owned player found. With true, takes the first non-owned player
    /// and replaces it with any later one that is not Alive, so a dead remote player wins over
    /// living ones. Returns null when nothing matches.
    /// </summary>
    private GameObject FindLocalPlayer(bool findRemotePlayerInstead = false) {
        var players = GameObject.FindGameObjectsWithTag("Player");
        GameObject localPlayer = null;
        foreach(var player in players) {
            if(player.GetComponent<PhotonView>().IsMine) {
                if(!findRemotePlayerInstead) {
                    localPlayer = player;
                }
            } else {
                if(findRemotePlayerInstead && (localPlayer == null || !player.GetComponent<PlayerController>().Alive)) {
                    localPlayer = player;
                }
            }
        }

        return localPlayer;
    }
}
