/*
 * Networked player entity that combines joystick movement, animation, name and coin labels, class
 * assignment and structure placement. Start caches the label images and the map grid and applies
 * the network setup in UpdatePlayerController. After 0.1 seconds it moves the owned player to its
 * spawn point. Update runs the placement states "ReadyToPlace", "Placing", "Resetting" and back to
 * "Idle"; Card.BoughtTurret starts this cycle. FixedUpdate reads the joystick and sets potion
 * markers only for the locally owned player. Revive and HealPlayer send RPCs to all clients, and
 * each client finds the player by view ID.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.UI;

public class PlayerController : Entity
{
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Animation\n")]
    [Header("___________________________________________________________________________________________________\n")]
    public Animator PlayerAnimator;
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Crosshair\n")]
    [Header("___________________________________________________________________________________________________\n")]
    [SerializeField]
    private Color Crosshair_Local = Color.red;
    [SerializeField]
    private Color Crosshair_Network = Color.blue;
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Potion Indicators\n")]
    [Header("___________________________________________________________________________________________________\n")]
    [SerializeField]
    private int indicatePotionsHealth;
    [SerializeField]
    private GameObject[] allPotions;
    /// <summary>
    /// Compared as exact text in Update: "Idle", "ReadyToPlace", "Placing" and "Resetting". Any
    /// other value shows nothing, and nothing changes it back.
    /// </summary>
    [SerializeField]
    public string gridState = "Idle";
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Grid\n")]
    [Header("___________________________________________________________________________________________________\n")]
    [SerializeField]
    public CustomGrid mapGrid;
    [SerializeField]
    public string prefabName = "";
    [SerializeField]
    public Vector3 placeMargin;
    [SerializeField]
    public Vector3 spawnMargin;

    // Encapsulation
    bool gridFlag = false;

    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Network\n")]
    [Header("___________________________________________________________________________________________________\n")]
    [SerializeField]
    [ShowOnly]
    private Entity EntityLink;
    [Space(10)]
    [SerializeField]
    public bool ShowNickname = true;
    [SerializeField]
    public bool ShowCoins = true;
    [Space(10)]
    [SerializeField]
    public int networkClass = -1;
    [SerializeField]
    public string playerClass = "";
    protected Image nicknameParent;
    protected Image coinsParent;
    [Space(10)]
    [SerializeField]
    public int playerCoins;

    // ================================ //
    // DEFAULT METHODS
    // ================================ //
    private void Start()
    {
        // Entity
        StartEntity();

        // Specific
        PlayerAnimator = GetComponentInChildren<Animator>();
        EntityLink = GetComponent<Entity>();
        
        // HealthBarCanvas needs direct children named "Nickname" and "Coins", each with an Image
        // in or below it.
        nicknameParent = HealthBarCanvas.transform.Find("Nickname").GetComponentInChildren<Image>();
        coinsParent = HealthBarCanvas.transform.Find("Coins").GetComponentInChildren<Image>();

        // Find Grid
        mapGrid = GameObject.FindWithTag("Grid").GetComponent<CustomGrid>();

        UpdatePlayerController();

        StartCoroutine(Singleton<Coroutines>.Instance.Countdown(0.1f, () =>
        {
            NetworkSpawn();
        }));
    }

    private void Update()
    {
        // Entity
        UpdateEntity();

        // Specific (Only after Nickname is created)
        if (nicknameParent.GetComponentInChildren<Text>().text == "")
        {
            // Sync Name
            if(GetComponent<SerializeView>().playerName != "")
            {
                ShowNickname = true;
            }
            else
            {
                ShowNickname = false;
            }

            UpdatePlayerController();
        }
        else
        {
            ShowNickname = true;
        }

        // Animation
        PlayerAnimator.SetBool("Moving", Moving);
        // RunningSpeed is the length of Movement times 10. For example, (0.3, 0.4) has length 0.5,
        // which gives 5.
        PlayerAnimator.SetFloat("RunningSpeed", Mathf.Sqrt(Mathf.Pow(Movement.x, 2) + Mathf.Pow(Movement.y, 2)) * 10);
        PlayerAnimator.SetFloat("FireRate", GetComponent<Attack>().FireRate);
        PlayerAnimator.SetBool("Selected", SelectedExists());
        PlayerAnimator.SetBool("Alive", Alive);

        // Structure Placement Grid
        if(gridState != "Idle")
        {
            // Normal Mode
            if(gridState == "ReadyToPlace")
            {
                if (mapGrid.structure.GetComponent<Structure>().isValid)
                {
                    mapGrid.currentColor = mapGrid.validPlacement;

                    // Behaviour Controller
                    if (Moving && !gridFlag)
                    {
                        gridFlag = true;
                    }
                    if (!Moving && gridFlag)
                    {
                        gridState = "Placing";
                        gridFlag = false;
                    }
                }
                else
                {
                    mapGrid.currentColor = mapGrid.invalidPlacement;
                }

                mapGrid.activate = true;
                mapGrid.target.transform.position = this.transform.position + placeMargin;
            }
            else if (gridState == "Placing")
            {
                // Placing lasts a single frame. It creates the prefab at the grid structure's
                // position plus spawnMargin, then switches to Resetting, which hides the grid for
                // one second before returning to Idle.
                PhotonNetwork.Instantiate(Path.Combine("PhotonPrefabs", prefabName), mapGrid.structure.transform.position
                    + spawnMargin, Quaternion.identity, 0);
                
                gridState = "Resetting";
                StartCoroutine(Singleton<Coroutines>.Instance.Countdown(1f, () =>
                {
                    gridState = "Idle";
                }));
            }
            else if (gridState == "Resetting")
            {
                mapGrid.activate = false;
            }
        }

        // Coins
        NetworkCoins();
    }

    private void FixedUpdate()
    {
        FixedUpdateEntity();

        // Holder
        if(PV.IsMine)
        {
            // Item Indicator
            allPotions = GameObject.FindGameObjectsWithTag("Potion");

            foreach (GameObject potion in allPotions)
            {
                // This runs only for the owned player, so every potion marker in the scene follows
                // the local player's health, checked again on each physics step.
                if (Health <= indicatePotionsHealth)
                {
                    potion.GetComponent<OffscreenMarker>().EnableMarker = true;
                }
                else
                {
                    potion.GetComponent<OffscreenMarker>().EnableMarker = false;
                }
            }


            // Movement
            if(EntityLink.JoystickCanvas.activeSelf == true)
            {
                // Movement is the joystick axes scaled by Equalizer. It drops to zero while the
                // joystick canvas is hidden, for example after ToggleJoystick(false).
                Movement = new Vector2(GetComponentInChildren<FloatingJoystick>().Horizontal * Equalizer, 
                    GetComponentInChildren<FloatingJoystick>().Vertical * Equalizer);
            }
            else
            {
                Movement = Vector3.zero;
            }
        }
    }

    // ================================ //
    // CUSTOM METHODS
    // ================================ //
    public void ToggleJoystick(bool enable = false)
    {
        EntityLink.JoystickCanvas.SetActive(enable);

        if (enable)
        {
            // When Joystick_AlwaysOn is false, the joystick background is hidden when it is turned
            // on again.
            if (!Singleton<Settings>.Instance.Joystick_AlwaysOn)
            {
                GetComponentInChildren<FloatingJoystick>().background.gameObject.SetActive(false);
            }

            // Input, the background position and the handle position are reset, so an earlier drag
            // does not carry over into the new session.
            GetComponentInChildren<FloatingJoystick>().input = Vector2.zero;
            GetComponentInChildren<FloatingJoystick>().background.anchoredPosition = GetComponentInChildren<FloatingJoystick>().StartTransform;
            GetComponentInChildren<FloatingJoystick>().handle.anchoredPosition = Vector2.zero; 

            GetComponent<NetworkPlayerAttacks>().LockReady = true;
        }
        else
        {
            // Turning the joystick off clears the attack target, so SelectedExists returns false
            // and the Selected animation parameter turns off.
            GetComponent<Attack>().Selection = null;
        }
    }

    // ================================ //
    // ENCAPSULATION
    // ================================ //
    bool SelectedExists()
    {
        if(GetComponent<Attack>().Selection == null)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    // ================================ //
    // NETWORK METHODS
    // ================================ //
    public void UpdatePlayerController()
    {
        NetworkJoystick();
        NetworkCrosshair();
        NetworkNickname();
        NetworkCoins();
        NetworkClass();
    }

    void NetworkJoystick()
    {
        if(PV.IsMine)
        {
            EntityLink.JoystickCanvas.SetActive(true);
        }
        else
        {
            EntityLink.JoystickCanvas.SetActive(false);
        }
    }

    void NetworkCrosshair()
    {
        // Every pass of this loop makes the same choice, based only on whether this view is
        // locally owned: by default red on the "Local" sorting layer, or blue on the "Network"
        // layer.
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            if(PV.IsMine)
            {
                Crosshair.GetComponent<SpriteRenderer>().color = Crosshair_Local;
                Crosshair.GetComponent<SpriteRenderer>().sortingLayerName = "Local";
            }
            else
            {
                Crosshair.GetComponent<SpriteRenderer>().color = Crosshair_Network;
                Crosshair.GetComponent<SpriteRenderer>().sortingLayerName = "Network";
            }
        }
    }

    void NetworkNickname()
    {
        nicknameParent.gameObject.SetActive(ShowNickname);
        nicknameParent.GetComponentInChildren<Text>().text = GetComponent<SerializeView>().playerName;
    }

    public void NetworkCoins()
    {
        coinsParent.gameObject.SetActive(ShowCoins);
        // Shows the synced coins in brackets, for example "[120]".
        coinsParent.GetComponentInChildren<Text>().text = "[" + GetComponent<SerializeView>().playerCoins + "]";
    }

    void NetworkSpawn()
    {
        if (PV.IsMine)
        {
            // playerID is used as an index into playerSpawnPoints.path_objs, so it must be below
            // the number of spawn points. Negative IDs leave the position as it is.
            if (GetComponent<SerializeView>().playerID >= 0)
            {
                transform.position = GameObject.FindGameObjectWithTag("GameSetup")
                    .GetComponent<GameSetupController>().playerSpawnPoints.path_objs[GetComponent<SerializeView>().playerID].position;
            }
        }
    }

    void NetworkClass()
    {
        if (networkClass == 0)
        {
            playerClass = "Defender";
        }
        else if (networkClass == 1)
        {
            playerClass = "Mechanic";
        }
        else if (networkClass == -1)
        {
            // The error text never matches "Mechanic", so a player with no class cannot trigger
            // any Mechanic-only interaction.
            playerClass = "ERROR! Player Class Unassigned";
        }
    }

    // ================================ //
    // RPC METHODS
    // ================================ //
    // 1. From Shop Event List
    public void Revive()
    {
        int viewID = GetComponent<PhotonView>().ViewID;
        // Revives at half of StartingHealth, using integer division, on all clients including the
        // sender. The view ID lets each client find the same player.
        PV.RPC("RPC_RevivePlayer", RpcTarget.All, viewID, StartingHealth / 2);       
    }

    [PunRPC]
    void RPC_RevivePlayer(int desiredViewID, int newHealth)
    {
        PhotonView RPC_PV = PhotonView.Find(desiredViewID);
        if (RPC_PV != null)
        {
            // The RPC sets Health directly and ends spectating for the player found by its view
            // ID. If that view is not found, the call does nothing.
            RPC_PV.gameObject.GetComponent<PlayerController>().Health = newHealth;
            RPC_PV.gameObject.GetComponent<PlayerController>().Spectating = false;
        }
    }

    // 2. From FirstAidKit
    public void HealPlayer(int healthBonus)
    {
        int viewID = GetComponent<PhotonView>().ViewID;
        PV.RPC("RPC_HealPlayer", RpcTarget.All, viewID, healthBonus);
        Debug.Log("[LOCAL] Healing Player");
    }

    [PunRPC]
    void RPC_HealPlayer(int desiredViewID, int healthBonus)
    {
        PhotonView RPC_PV = PhotonView.Find(desiredViewID);
        if (RPC_PV != null)
        {
            // ReceiveHealing runs on every client's copy of this player, not only on the owner's.
            RPC_PV.gameObject.GetComponent<PlayerController>().ReceiveHealing(healthBonus);
            Debug.Log("[RPC] Healing Player");
        }
    }
}
