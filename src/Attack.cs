/*
 * Shared targeting and timed-attack logic for units. A subclass calls UpdateAttack each frame to
 * drop dead targets, derive the attack interval and refresh the squared distance to its target. It
 * picks a target with FindClosest and hands its attack to UseFireRate, which runs the attack once
 * the timer reaches the interval. Hits land either as immediate damage on the target's Entity or
 * as a networked projectile that carries the target's view ID, its speed and its damage.
 */
using System.IO;
using UnityEngine;

[System.Serializable]
public class Attack : MonoBehaviour
{
    [Space(10), Header("¯¯¯¯¯\n"), Header("Attack Inherited\n"), Header(
    "___________________________________________________________________________________________________\n")]
    public GameObject Selection;
    [Space(5)]
    public bool EnableCrosshair;
    public GameObject Crosshair;
    [Space(10)]
    public float AttackDamage;
    [Space(5)]
    public float AttackSpeed;
    [Space(5)]
    public float AttackRange;
    /// <summary>
    /// Seconds between attacks, rebuilt from FireRate on every UpdateAttack. FireRate 4 gives 0.25
    /// s, and FireRate 0 gives an infinite limit that the timer never reaches.
    /// </summary>
    [Space(5), ShowOnly] public float TimerLimit;
    /// <summary>
    /// Time accumulated toward TimerLimit; UseFireRate puts it back to 0 after each attack.
    /// </summary>
    protected float TimerCurrent;
    /// <summary>
    /// Holds squared distance rather than plain distance, so any range compared against it is in
    /// squared units.
    /// </summary>
    [Space(10), ShowOnly] public float DistanceToSelected;
    [Tooltip("Number of shots every second"), Range(0, 10)]
    public float FireRate;
    [Space(10)]
    public GameObject ProjectilePrefab;

    protected void UpdateAttack()
    {
        if (Selection != null)
        {
            // A target whose Entity is no longer Alive is released so that a new one can be
            // picked.
            if (!Selection.GetComponent<Entity>().Alive)
            {
                Selection = null;
            }
        }

        TimerLimit = 1 / FireRate;

        if (EnableCrosshair)
        {
            if (Crosshair == null)
            {
                // The crosshair is looked up only when none is assigned, and only among direct
                // children; if several children carry the Crosshair tag, the last one wins.
                foreach (Transform child in transform)
                {
                    if (child.CompareTag("Crosshair"))
                    {
                        Crosshair = child.gameObject;
                    }
                }
            }
        }
        else
        {
            if (Crosshair != null)
            {
                if (Crosshair.activeSelf)
                {
                    Crosshair.SetActive(false);
                }
            }
        }

        if (Selection != null)
        {
            // sqrMagnitude skips the square root, so a target 3 units away yields 9.
            DistanceToSelected = (Selection.transform.position - transform.position).sqrMagnitude;
        }
    }

    /// <summary>
    /// Scans every object with the tag and selects the nearest one with Health above 0, measured by
    /// squared distance, writing it straight into Selection. If no object qualifies, Selection
    /// keeps its previous value and that value is returned.
    /// </summary>
    protected GameObject FindClosest(string Tag)
    {
        GameObject[] gos = GameObject.FindGameObjectsWithTag(Tag);
        float distance = Mathf.Infinity;
        foreach (GameObject go in gos)
        {
            Vector3 diff = go.transform.position - transform.position;
            float curDistance = diff.sqrMagnitude;
            if (go.GetComponent<Entity>().Health > 0 && curDistance < distance)
            {
                Selection = go;
                distance = curDistance;
            }
        }
        return Selection;
    }

    /// <summary>
    /// Runs AttackFunction only when the owner is alive, has a target and is standing still. While
    /// standing, the timer grows by Time.deltaTime until it reaches TimerLimit; then the attack
    /// runs and the timer restarts at 0. While moving, the timer is held at TimerLimit, so the
    /// first attack after stopping fires at once. The optional callbacks report that there is no
    /// target, that the owner is moving, or that a tick passed while waiting.
    /// </summary>
    public void UseFireRate(System.Action AttackFunction, System.Action Trigger_SelectionNull = null, System.Action Trigger_AlwaysMoving = null, System.Action Trigger_AlwaysNotMoving = null)
    {
        if (GetComponent<Entity>().Alive)
        {
            if (Selection != null)
            {
                if (!GetComponent<Entity>().Moving)
                {
                    if (TimerCurrent >= TimerLimit)
                    {
                        TimerCurrent = 0;
                        AttackFunction();
                    }
                    else
                    {
                        TimerCurrent += Time.deltaTime;
                        if (Trigger_AlwaysNotMoving != null)
                        {
                            Trigger_AlwaysNotMoving();
                        }
                    }
                }
                else
                {
                    TimerCurrent = TimerLimit;
                    if (Trigger_AlwaysMoving != null)
                    {
                        Trigger_AlwaysMoving();
                    }
                }
            }
            else if (Trigger_SelectionNull != null)
            {
                Trigger_SelectionNull();
            }
        }
    }

    public void Attack_DealInstantDamage(GameObject Target, float Damage)
    {
        Target.GetComponent<Entity>().ReceiveDamage(Damage);
    }

    protected void Attack_ShootProjectile(GameObject Target, float Damage)
    {
        // The projectile is spawned over the network from the PhotonEffectPrefabs resource path by
        // the prefab's name, so a prefab with that name must exist there.
        GameObject Bullet = Photon.Pun.PhotonNetwork.Instantiate(Path.Combine("PhotonEffectPrefabs", ProjectilePrefab.name), transform.position, Quaternion.identity);
        // The target is passed by PhotonView ID rather than by object reference. AttackSpeed
        // becomes the projectile's speed multiplier.
        Bullet.GetComponent<ProjectileFollowView>().TargetViewID = Target.GetComponent<Photon.Pun.PhotonView>().ViewID;
        Bullet.GetComponent<ProjectileFollowView>().SpeedMultiplier = AttackSpeed;
        Bullet.GetComponent<ProjectileFollowView>().AttackDamage = Damage;
    }
}
