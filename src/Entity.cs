/*
 * Holds the health, movement and death state shared by players and enemies. StartEntity must run
 * first: it finds the tagged children, the Rigidbody and the health Slider, and fills Health from
 * StartingHealth. UpdateEntity then runs each frame to sync the slider and switch Alive, calling
 * Die once when health drops to zero. FixedUpdateEntity moves the Rigidbody by the Movement vector
 * that controllers write. Damage and healing change Health and spawn networked floating numbers.
 */
using System.IO;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class Entity : MonoBehaviour
{
    public PhotonView PV;

    [Space(10), Header("¯¯¯¯\n"), Header("Movement\n"), Header(
    "___________________________________________________________________________________________________\n")]
    [Range(0, 10)]
    public float MovementSpeed = 5f;

    [Space(10), Header("¯¯¯¯¯\n"), Header("Requirements\n"), Header(
    "___________________________________________________________________________________________________\n")]
    [ShowOnly]
    public GameObject Model;
    [Space(5), ShowOnly]
    public GameObject HealthBarCanvas;
    [Space(5), ShowOnly]
    public GameObject Crosshair;
    [Space(10), ShowOnly]
    public GameObject JoystickCanvas;

    [Space(10), Header("¯¯¯¯¯\n"), Header("Health\n"), Header(
    "___________________________________________________________________________________________________\n")]
    [Range(0, 1000)]
    public int StartingHealth;
    [Space(5)]
    public int Health;
    protected Slider Slider;
    [Space(10), ShowOnly]
    public bool Alive;

    [Space(5)]
    public bool DespawnOnDeath;
    [Space(5)]
    public bool SpectateOnDeath;
    public bool Spectating;
    [Space(5)]
    public bool SmokeOnDeath;
    public GameObject SmokePrefab;

    [Space(5)]
    public int DropCoinsOnDeath;
    public GameObject CoinPrefab;

    /// <summary>
    /// Added to the Rigidbody position unscaled on every fixed step, with x applied to world x and
    /// y applied to world z.
    /// </summary>
    [Space(5), ShowOnly]
    public Vector2 Movement;
    [Space(5)]
    public bool Moving;

    [Space(10), Range(5, 20)]
    public int RotationSpeed;
    protected Rigidbody RB;
    protected Vector3 CurrentPosition;
    /// <summary>
    /// A negative step length, -MovementSpeed times the frame time, refreshed on each fixed step.
    /// Multiplying a direction that points away from a target by it yields a step toward that
    /// target.
    /// </summary>
    [HideInInspector]
    public float Equalizer;

    public void StartEntity()
    {
        PV = GetComponent<PhotonView>();

        Assignments();

        Alive = true;

        Slider = gameObject.GetComponentInChildren<Slider>();
        // The slider's maximum is StartingHealth, so a full bar means full health.
        Slider.maxValue = StartingHealth;
        Health = StartingHealth;
    }    

    public void UpdateEntity()
    {
        if (Alive)
        {
            Slider.value = Health;
            // Die runs only on this transition, because Alive becomes false right after and this
            // branch is skipped from then on.
            if (Health <= 0)
            {
                Die(0.3f);
                Alive = false;
            }
            else
            {
                Alive = true;
            }
        }
        else
        {
            // While dead, negative health is clamped to 0. Any positive health, for example after
            // healing, brings the entity back to Alive.
            if (Health <= 0)
            {
                Health = 0;
            }
            else
            {
                Alive = true;
            }
        }
    }

    public void FixedUpdateEntity()
    {
        if (Alive)
        {
            
            // Inside FixedUpdate, Time.deltaTime returns the fixed step; with MovementSpeed 5 and
            // a 0.02 s step, this gives -0.1.
            Equalizer = -MovementSpeed * Time.deltaTime;
            CurrentPosition = RB.position;
            CurrentPosition += new Vector3(Movement.x, 0f, Movement.y);
            RB.MovePosition(CurrentPosition);
            if (Movement != Vector2.zero)
            {
                Moving = true;
            }
            else
            {
                Moving = false;
            }
            if (Moving)
            {
                // The model turns toward the movement direction, easing toward it at a rate set by
                // RotationSpeed instead of snapping.
                Quaternion _lookRotation = Quaternion.LookRotation(new Vector3(Movement.x, 0, Movement.y));
                Model.transform.rotation = Quaternion.Slerp(Model.transform.rotation, _lookRotation, Time.deltaTime * RotationSpeed);
            }
        }
    }

    /// <summary>
    /// Spawns a networked damage or healing number at the entity with a fixed tilt. It hands the
    /// value and the new object's PhotonView to its FloatingText component, and if the text is
    /// still empty after that, writes the value directly.
    /// </summary>
    public void FloatingText(float value, bool isHealing = false)
    {
        GameObject FloatingText;
        if (isHealing)
        {
            FloatingText = Photon.Pun.PhotonNetwork.Instantiate(Path.Combine("PhotonEffectPrefabs", "FloatingHealing"), transform.position, Quaternion.Euler(45, -180, 0));
        }
        else
        {
            FloatingText = Photon.Pun.PhotonNetwork.Instantiate(Path.Combine("PhotonEffectPrefabs", "FloatingDamage"), transform.position, Quaternion.Euler(45, -180, 0));
        }
        FloatingText.GetComponent<FloatingText>().UpdateValue(value, FloatingText.GetComponent<PhotonView>());
        if (FloatingText.GetComponent<TMPro.TextMeshPro>().text == "")
        {
            FloatingText.GetComponent<TMPro.TextMeshPro>().text = value.ToString();
        }
    }

    public void ReceiveDamage(float value)
    {
        // Damage is rounded to whole health points, while the floating text shows the unrounded
        // value.
        Health -= Mathf.RoundToInt(value);
        this.FloatingText(value);
    }

    public void ReceiveHealing(float value, bool overrideMaxHealth = false)
    {
        if (overrideMaxHealth)
        {
            Health += Mathf.RoundToInt(value);
            this.FloatingText(value, isHealing: true);
        }
        else
        {
            // Healing is capped at StartingHealth. With StartingHealth 100, Health 90 and value
            // 25, the total of 115 exceeds the cap, so the text shows 10 and Health becomes 100.
            if ((Health + Mathf.RoundToInt(value)) <= StartingHealth)
            {
                Health += Mathf.RoundToInt(value);
                this.FloatingText(value, isHealing: true);
            }
            else
            {
                this.FloatingText((StartingHealth - Health), isHealing: true);
                Health = StartingHealth;
            }
        }
    }

    /// <summary>
    /// Each search looks only at direct children and keeps the last match for its tag. A missing
    /// child is only logged, and its field keeps its previous value.
    /// </summary>
    public void Assignments()
    {
        foreach (Transform child in transform)
        {
            if (child.CompareTag("Model"))
            {
                Model = child.gameObject;
            }
        }

        if (Model == null)
        {
            Debug.Log("THERE IS NO MODEL");
        }

        foreach (Transform child in transform)
        {
            if (child.CompareTag("HealthBar"))
            {
                HealthBarCanvas = child.gameObject;
            }
        }

        if (HealthBarCanvas == null)
        {
            Debug.Log("THERE IS NO HEALTHBAR CANVAS");
        }

        foreach (Transform child in transform)
        {
            if (child.CompareTag("Crosshair"))
            {
                Crosshair = child.gameObject;
            }
        }

        if (Crosshair == null)
        {
            Debug.Log("THERE IS NO CROSSHAIR");
        }

        foreach (Transform child in transform)
        {
            if (child.CompareTag("Joystick"))
            {
                JoystickCanvas = child.gameObject;
            }
        }

        if (JoystickCanvas == null)
        {
            Debug.Log("THERE IS NO JOYSTICK CANVAS");
        }

        RB = GetComponent<Rigidbody>();
    }

    public void Die(float delay = 0f)
    {
        if (DespawnOnDeath && Photon.Pun.PhotonNetwork.IsMasterClient)
        {
            StartCoroutine(Singleton<Coroutines>.Instance.Countdown(delay,
                delegate
                {
                    // Only the master client destroys the networked object, and only after the
                    // delay.
                    Photon.Pun.PhotonNetwork.Destroy(GetComponent<PhotonView>());
                }
            ));
        }

        if (SmokeOnDeath)
        {
            if (SmokePrefab == null)
            {
                Debug.Log("No smoke prefab assigned!!!");
            }
            else
            {
                GameObject Smoke = Instantiate(SmokePrefab, transform);
                // Reparented to the entity's parent so the smoke is not destroyed together with
                // the entity.
                Smoke.transform.parent = transform.parent;
            }
        }

        if (DropCoinsOnDeath > 0)
        {
            GameObject[] Players = GameObject.FindGameObjectsWithTag("Player");
            foreach(GameObject Player in Players)
            {
                // Coins go only to the player object this client owns, so each client that runs
                // Die credits its own player.
                if (Player.GetComponent<PhotonView>().IsMine)
                {
                    Player.GetComponent<PlayerController>().playerCoins += DropCoinsOnDeath;
                }
            }
        }

        if (SpectateOnDeath)
        {
            Spectating = true;
        }
    }
}
