/*
 * A shop card that revives the other player. Each frame it registers itself in the shop's
 * localCards list, then sets buyable and the price colour from the local player's coins.
 * ReviveRemotePlayer spends revivePrice to revive a dead remote player and closes the shop. If the
 * local player cannot afford it, it shows a not-enough-money notice for one second.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using System;

public class Revive : MonoBehaviour {
    [SerializeField] public GameObject shopObject;
    [SerializeField] public GameObject NotEnoughMoneyObject;
    [SerializeField] public GameObject cardPriceObject;

    [SerializeField] public int revivePrice;

    [Space(10)]
    [SerializeField] public bool buyable;

    [Space(10)]
    [SerializeField] public Color enoughMoney;
    [SerializeField] public Color notEnoughMoney;

    void Start()
    {
        cardPriceObject.GetComponent<Text>().text = revivePrice + " $";
    }

    void Update()
    {
        // The Contains check prevents duplicate entries and re-adds the card if the list is
        // emptied.
        if(shopObject.GetComponent<IngameShop>().localCards.Contains(gameObject) == false) {
            shopObject.GetComponent<IngameShop>().localCards.Add(gameObject);
        }

        MoneyChecker();
    }

    public void ReviveRemotePlayer() {
        GameObject localPlayer = FindLocalPlayer();
        GameObject remotePlayer = FindLocalPlayer(true);
        if(localPlayer != null) {
            // Coins are checked before the remote player. When no dead remote player exists,
            // nothing happens and no coins are spent.
            if(localPlayer.GetComponent<PlayerController>().playerCoins >= revivePrice) {
                if(remotePlayer != null) {
                    remotePlayer.GetComponent<PlayerController>().Revive();
                    // Coins are deducted only after Revive has been called on the remote player.
                    localPlayer.GetComponent<PlayerController>().playerCoins -= revivePrice;
                    shopObject.GetComponent<IngameShop>().CloseShop();
                }
            } else {
                NotEnoughMoneyObject.SetActive(true);
                // Hides the notice again once the one-second countdown from the shared Coroutines
                // singleton completes.
                StartCoroutine(Singleton<Coroutines>.Instance.Countdown(1.0f, () => {
                    NotEnoughMoneyObject.SetActive(false);
                }));

            }
        }
    }

    /// <summary>
    /// With no local player found, buyable and the colour keep their previous values.
    /// </summary>
    private void MoneyChecker() {
        GameObject localPlayer = FindLocalPlayer();
        if(localPlayer != null) {
            if(localPlayer.GetComponent<PlayerController>().playerCoins >= revivePrice) {
                cardPriceObject.GetComponent<Text>().color = enoughMoney;
                buyable = true;
            } else {
                cardPriceObject.GetComponent<Text>().color = notEnoughMoney;
                buyable = false;
            }
        }
    }
    
    /// <summary>
    /// Unlike the shop's version, remote mode returns only a non-owned player that is not Alive:
    /// the last such one found. It returns null while every remote player lives.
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
                if(findRemotePlayerInstead && !player.GetComponent<PlayerController>().Alive) {
                    localPlayer = player;
                }
            }
        }

        return localPlayer;
    }
}
