/*
 * Runs a turret-type interactible through a "Friendly"/"Broken" state machine on every frame. Each
 * state colors the health bars, drives the smoke and gears effects and controls a circle halo.
 * Health changes in timed ticks that countdownRunning controls. While the turret is friendly,
 * health drains by healthLossOverTime each period. While it is broken, health rises by
 * repairIncrement if a Mechanic-class player is inside the trigger, and falls by repairDecay if
 * not. Only the master client changes Health or runs FixedUpdateEntity, and
 * InteractibleControllerView copies health and state to the other clients.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.UI;

public class InteractibleController : Entity
{
    [Space(5)]
    public Animator interactibleAnimator;
    [Space(10)]
    public Image healthBarFill;
    public Image healthBarBackground;
    [Space(10)]
    public Color enemyHealthBarFill;
    public Color enemyHealthBarBackground;
    [Space(5)]
    public Color brokenHealthBarFill;
    public Color brokenHealthBarBackground;
    [Space(5)]
    public Color friendlyHealthBarFill;
    public Color friendlyHealthBarBackground;
    [Space(5)]
    public Color invisibleColor;
    [Space(5)]
    public Color countDownHealthBarFill;
    public Color countDownHealthBarBackground;
    [Space(10)]
    public bool mechanicInRadius = false;
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Circle Halo Effect\n")]
    [Header("___________________________________________________________________________________________________\n")]
    public GameObject circleEffect;
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Broken Smoke Effect\n")]
    [Header("___________________________________________________________________________________________________\n")]
    public GameObject brokenSmokeEffect;
    public GameObject brokenGearsEffect;
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Interactible Settings\n")]
    [Header("___________________________________________________________________________________________________\n")]
    public string interactibleType = "";
    public string interactibleState = "";
    [Space(10)]
    public int repairIncrement = 5;
    public int repairDecay = 1;
    [Space(10)]
    public int healthLossOverTime = 10;
    public int healthLossOverTimePeriod = 5;
    [Space(10)]
    [Header("¯¯¯¯¯\n")]
    [Header("Turret\n")]
    [Header("___________________________________________________________________________________________________\n")]
    public bool doorsActive = false;
    [Space(10)]
    public bool turretActive = false;
    [Space(10)]
    public bool showGlowWhenFriendly = false;

    // Encapsulation
    bool countdownRunning = false;
    bool flag2 = false;

    // ================================ //
    // DEFAULT METHODS
    // ================================ //
    private void Start()
    {
        // Entity
        StartEntity();

        // Specific
        interactibleAnimator = GetComponentInChildren<Animator>();

        // Smoke Effect
        brokenSmokeEffect.GetComponent<ParticleSystem>().Stop();

        // Get Bar Fill & Backgrounds
        foreach (Image bars in GetComponentsInChildren<Image>())
        {
            // Health bar images are found among the children by tag and replace any images set in
            // the inspector. If several children carry the same tag, the last one found wins.
            if (bars.gameObject.CompareTag("HealthBarFill"))
            {
                healthBarFill = bars.gameObject.GetComponent<Image>();
            }
            if (bars.gameObject.CompareTag("HealthBarBackground"))
            {
                healthBarBackground = bars.gameObject.GetComponent<Image>();
            }
        }

        // Network
        PV = GetComponent<PhotonView>();
    }

    private void Update()
    {
        // Entity
        UpdateEntity();

        // Specific
        UpdateAnimation();
        UpdateStateControl();
    }

    // ================================ //
    // CUSTOM METHODS
    // ================================ //
    void UpdateAnimation()
    {
        // Animation -> Turret
        if(interactibleType == "Turret")
        {
            // The names of these animator parameters must match the turret's Animator controller
            // exactly.
            interactibleAnimator.SetBool("Door_Active", doorsActive);
            interactibleAnimator.SetBool("Turret_Active", turretActive);
        }
    }

    void UpdateStateControl()
    {
        if(interactibleType == "Turret")
        {
            // STATE #1.1 - BROKEN
            if(interactibleState == "Broken")
            {
                // Bars
                healthBarFill.color = brokenHealthBarFill;
                healthBarBackground.color = brokenHealthBarBackground;

                // Smoke Effect
                if (!brokenSmokeEffect.GetComponent<ParticleSystem>().isPlaying)
                {
                    var main = brokenSmokeEffect.GetComponent<ParticleSystem>().main;
                    main.loop = true;
                    brokenSmokeEffect.GetComponent<ParticleSystem>().Play();
                }
                
                // Behaviour Controller
                if (Health >= StartingHealth)
                {
                    interactibleState = "Friendly";
                    
                    circleEffect.SetActive(false);
                }
                else if (Health <= 0)
                {
                    // STATE #1.1.2 - BROKEN COMPLETE
                    DespawnOnDeath = true;
                    Die();
                }

                // Count Down Effect
                if (!countdownRunning)
                {
                    StartCoroutine(Singleton<Coroutines>.Instance.Countdown(healthLossOverTimePeriod, () =>
                    {
                        countdownRunning = false;
                    }));
                    countdownRunning = true;

                    // Repair Controller
                    if (mechanicInRadius)
                    {
                        // Only the master client changes Health, and other clients receive it
                        // through InteractibleControllerView. The halo color and the gears still
                        // update on every client.
                        if (PhotonNetwork.IsMasterClient)
                        {
                            Health += repairIncrement;
                        }
                                                
                        // Mechanic Color & Gears
                        ChangeColor(circleEffect, friendlyHealthBarFill);
                        brokenGearsEffect.SetActive(true);
                    }
                    else
                    {
                        if (PhotonNetwork.IsMasterClient)
                        {
                            Health -= repairDecay;
                        }
                        
                        // Enemy Color & No Gears
                        ChangeColor(circleEffect, enemyHealthBarFill);
                        brokenGearsEffect.SetActive(false);
                    }
                }
            }
            // STATE #1.2 - FRIENDLY
            else if(interactibleState == "Friendly")
            {
                // Bars
                healthBarFill.color = friendlyHealthBarFill;
                healthBarBackground.color = friendlyHealthBarBackground;

                // Smoke Effect
                if (brokenSmokeEffect.GetComponent<ParticleSystem>().isPlaying)
                {
                    var main = brokenSmokeEffect.GetComponent<ParticleSystem>().main;
                    main.loop = false;
                }
                
                // Gears Effect
                brokenGearsEffect.SetActive(false);

                // Behaviour Controller
                if (Health <= 0)
                {
                    // STATE #1.2.1 - FRIENDLY TO BROKEN
                    interactibleState = "Broken";
                    Health = StartingHealth / 2;
                    Alive = true;

                    circleEffect.SetActive(true);
                }
                else
                {
                    // Count Down Effect
                    if (!countdownRunning)
                    {
                        StartCoroutine(Singleton<Coroutines>.Instance.Countdown(healthLossOverTimePeriod, () =>
                        {
                            countdownRunning = false;
                        }));
                        countdownRunning = true;

                        // Gradual Health Decrease
                        if (PhotonNetwork.IsMasterClient)
                        {
                            Health -= healthLossOverTime;
                        }

                        // On each tick the halo flashes for one second, with singleUse on. It uses
                        // brokenHealthBarFill when showGlowWhenFriendly is set, and invisibleColor
                        // when it is not.
                        if (showGlowWhenFriendly)
                        {
                            // Broken Color
                            ChangeColor(circleEffect, brokenHealthBarFill, true);
                        }
                        else
                        {
                            // Invisible
                            ChangeColor(circleEffect, invisibleColor, true);
                        }
                    }
                }

                // Healing Controller 
                if (Health >= StartingHealth)
                {
                    Health = StartingHealth;
                }
            }
        }
    }

    /// <summary>
    /// Any collider tagged Player must carry a PlayerController, because its playerClass is read
    /// without a check.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other.GetComponent<PlayerController>().playerClass == "Mechanic")
            {
                mechanicInRadius = true;
            }
            else 
            {
                Debug.Log("PLAYER NOT MECHANIC");
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
        {
            if (other.GetComponent<PlayerController>().playerClass == "Mechanic")
            {
                mechanicInRadius = false;
            }
        }
    }

    void FixedUpdate()
    {
        // Entity
        if (PhotonNetwork.IsMasterClient)
        {
            FixedUpdateEntity();
        }
    }

    // Encapsulation
    void ChangeColor(GameObject g, Color c, bool singleUse = false)
    {
        if(singleUse)
        {
            g.SetActive(true);

            StartCoroutine(Singleton<Coroutines>.Instance.Countdown(1f, () =>
            {
                g.SetActive(false);
            }));
        }

        if (!flag2)
        {
            var main = g.GetComponent<ParticleSystem>().main;
            main.startColor = c;

            g.gameObject.SetActive(false);
            g.gameObject.SetActive(true);
        }
    }
}
