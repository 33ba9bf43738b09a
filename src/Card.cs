/*
 * Runs one shop card in the user interface. The card adds itself to the shop's card list, shows
 * its name, price and description, and decides each frame whether the local player can buy it. It
 * marks the price with one of two colors based on the player's coins. Both buy handlers find the
 * locally owned player through PhotonView ownership, take cardPrice from
 * PlayerController.playerCoins and close the shop. A turret purchase passes a prefab name to the
 * player's placement grid and can move the price along priceList. A weapon purchase empties the
 * stock. When coins run short, both handlers show NotEnoughMoneyLink for one second.
 */
using System;
using System.Linq;
using System.Runtime;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class Card : MonoBehaviour
{
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Linking\n")]
    [Header("___________________________________________________________________________________________________\n")]
    [SerializeField]
    public GameObject cardNameObject;
    [SerializeField]
    public GameObject cardPriceObject;
    [SerializeField]
    public GameObject cardDescriptionObject;
    [Space(10)]
    [SerializeField]
    public GameObject outOfStockObject;
    [SerializeField]
    public GameObject disabledCardObject;
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Parameters\n")]
    [Header("___________________________________________________________________________________________________\n")]
    [SerializeField]
    public GameObject ShopLink;
    [SerializeField]
    public GameObject NotEnoughMoneyLink;
    [Space(10)]
    [SerializeField]
    public string cardName;
    [SerializeField]
    public int cardPrice;
    [SerializeField]
    public string cardDescription;
    [Space(10)]
    [SerializeField]
    public bool cardActive;
    [SerializeField]
    public bool cardInStock = true;
    [SerializeField]
    public bool cardBuyable;
    [Space(10)]
    [SerializeField]
    public bool constantPrice = true;
    [SerializeField]
    public int[] priceList;
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Linking\n")]
    [Header("___________________________________________________________________________________________________\n")]
    [SerializeField]
    public Color enoughMoney;
    [SerializeField]
    public Color notEnoughMoney;
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("BoughtStage\n")]
    [Header("___________________________________________________________________________________________________\n")]
    [SerializeField]
    public GameObject turretPrefab;
    [SerializeField]
    public Vector3 turretSpawnMargin;
    [Space(10)]
    [SerializeField]
    public GameObject UpgradedShootingPrefab;


    // Start is called before the first frame update
    void Start()
    {
        UpdateCard();
    }

    // Update is called once per frame
    void Update()
    {
        // This runs every frame, and the Contains check stops duplicates, so the card lands in
        // localCards once even if the shop fills its list later.
        if (!ShopLink.GetComponent<IngameShop>().localCards.Contains(this.gameObject))
        {
            ShopLink.GetComponent<IngameShop>().localCards.Add(this.gameObject);
        }

        disabledCardObject.SetActive(!cardActive);

        // Encapsulation
        if (cardInStock)
        {
            // MoneyChecker changes cardBuyable only when a local player is found, so with no
            // player it keeps its last value.
            MoneyChecker();
        }
        else
        {
            cardBuyable = false;
        }

        // This is checked after the stock test, so an inactive card is never buyable, even when
        // MoneyChecker has just set cardBuyable to true.
        if(!cardActive)
        {
            cardBuyable = false;
        }

        // Visuals
        outOfStockObject.SetActive(!cardInStock);
    }

    void UpdateCard()
    {
        cardNameObject.GetComponent<Text>().text = cardName;
        // The price label is built from cardPrice, so it goes stale after the price changes unless
        // UpdateCard runs again, as UpdatePrice does.
        cardPriceObject.GetComponent<Text>().text = cardPrice + " $";
        cardDescriptionObject.GetComponent<Text>().text = cardDescription;
    }
    void MoneyChecker()
    {
        GameObject localPlayer = FindLocalPlayer();

        if (localPlayer != null)
        {
            // Example: with 40 coins and a price of 50, the text gets notEnoughMoney and
            // cardBuyable becomes false; with exactly 50 coins it counts as enough.
            if (localPlayer.GetComponent<PlayerController>().playerCoins >= cardPrice)
            {
                cardPriceObject.GetComponent<Text>().color = enoughMoney;
                cardBuyable = true;
            }
            else
            {
                cardPriceObject.GetComponent<Text>().color = notEnoughMoney;
                cardBuyable = false;
            }
        }
    }

    // 1. Structures
    public void BoughtTurret()
    {
        GameObject localPlayer = FindLocalPlayer();

        if (localPlayer != null)
        {
            // Coins are checked again at purchase time. This handler does not look at cardInStock
            // or cardActive.
            if (localPlayer.GetComponent<PlayerController>().playerCoins >= cardPrice)
            {
                // "ReadyToPlace" makes PlayerController.Update show the placement grid. The player
                // later builds the structure from PhotonPrefabs using this prefab name and
                // spawnMargin.
                localPlayer.GetComponent<PlayerController>().gridState = "ReadyToPlace";
                localPlayer.GetComponent<PlayerController>().prefabName = turretPrefab.name;
                localPlayer.GetComponent<PlayerController>().spawnMargin = turretSpawnMargin;

                localPlayer.GetComponent<PlayerController>().playerCoins -= cardPrice;
                // The price changes only after a successful purchase, so the next turret from this
                // card costs the next priceList entry.
                UpdatePrice();
                
                ShopLink.GetComponent<IngameShop>().CloseShop();
            }
            else
            {
                NotEnoughMoneyLink.SetActive(true);
                // Each failed click starts its own one-second Countdown, which hides the warning
                // again.
                StartCoroutine(Singleton<Coroutines>.Instance.Countdown(1f, () =>
                {
                    NotEnoughMoneyLink.SetActive(false);
                }));
            }
        }
    }

    // 2. Weapons
    public void BoughtWeapon()
    {
        if (cardInStock)
        {
            GameObject localPlayer = FindLocalPlayer();

            if (localPlayer != null)
            {
                if (localPlayer.GetComponent<PlayerController>().playerCoins >= cardPrice)
                {
                    // A weapon card can be bought once. With the stock cleared, Update shows
                    // outOfStockObject and keeps cardBuyable false, and the outer check blocks any
                    // repeat purchase.
                    cardInStock = false;

                    // The upgrade writes fixed values onto the local player's
                    // NetworkPlayerAttacks. The price is never moved along, because the card is
                    // out of stock from now on.
                    localPlayer.GetComponent<NetworkPlayerAttacks>().AttackDamage = 25f;
                    localPlayer.GetComponent<NetworkPlayerAttacks>().ProjectilePrefab = UpgradedShootingPrefab;

                    localPlayer.GetComponent<PlayerController>().playerCoins -= cardPrice;

                    ShopLink.GetComponent<IngameShop>().CloseShop();
                }
                else
                {
                    NotEnoughMoneyLink.SetActive(true);
                    StartCoroutine(Singleton<Coroutines>.Instance.Countdown(1f, () =>
                    {
                        NotEnoughMoneyLink.SetActive(false);
                    }));
                }
            }
        }
    }

    /// <summary>
    /// Scans every object tagged Player and returns the last one whose PhotonView IsMine, or null
    /// when there is none. Each Player-tagged object needs a PhotonView, because the GetComponent
    /// result is used without a check.
    /// </summary>
    GameObject FindLocalPlayer()
    {
        GameObject[] allPlayers = GameObject.FindGameObjectsWithTag("Player");
        GameObject localPlayer = null;

        foreach (GameObject player in allPlayers)
        {
            if (player.GetComponent<PhotonView>().IsMine)
            {
                localPlayer = player;
            }
        }

        return localPlayer;
    }
    
    /// <summary>
    /// Moves along priceList when constantPrice is false. Example: with the list {50, 75, 100} and
    /// a price of 75, the match is at index 1, so the price becomes 100. With a price of 100, index
    /// 2 is the last entry, so constantPrice becomes true and the price stays. A price missing from
    /// the list leaves index at 0, which gives priceList[1]. An empty list sets constantPrice to
    /// true.
    /// </summary>
    void UpdatePrice()
    {
        int index = 0;

        if(!constantPrice)
        {
            for (int i = 0; i < priceList.Length; i++)
            {
                if (priceList[i] == cardPrice)
                {
                    index = i;
                }
            }

            if (index < priceList.Length - 1)
            {
                cardPrice = priceList[index + 1];
            }
            else
            {
                constantPrice = true;
            }
        }

        UpdateCard();
    }
}
