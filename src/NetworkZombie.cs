/*
 * Enemy behaviour that chases the closest "Player" and attacks it. While the target is beyond
 * AttackRange, it writes a normalized movement vector; once in range, it stops and deals instant
 * damage at the fire rate. PlayerLock runs every 2 seconds from Start and clears Selection,
 * forcing a fresh search so the zombie switches to whichever player is now closest.
 */
using UnityEngine;

public class NetworkZombie : Attack {
    public void Start() {
        InvokeRepeating("PlayerLock", 0f, 2f);
    }

    public void Update() {
        UpdateAttack();
        if (Selection != null) {
            // This uses the selection from before this frame's search, so a newly found target is
            // faced on the next frame.
            GetComponent<Entity>().Model.transform.LookAt(Selection.transform);
        }
        if (Selection == null) {
            Selection = FindClosest("Player");

            if (EnableCrosshair) {
                Crosshair.SetActive(false);
            }
                
        } else {
            if (EnableCrosshair) {
                Crosshair.SetActive(true);
                Crosshair.transform.position = new Vector3(Selection.transform.position.x, this.Crosshair.transform.position.y, Selection.transform.position.z);
            }
        }
        if (Selection != null) {
            if (DistanceToSelected > AttackRange) {
                // The vector runs from the target to this enemy. Only its x and z are used,
                // normalized and scaled by Equalizer to form the Movement input.
                Vector3 LookTowards = this.transform.position - Selection.transform.position;
                GetComponent<Entity>().Movement = new Vector2 (LookTowards.x, LookTowards.z).normalized * GetComponent<Entity>().Equalizer;
            } else {
                // Movement is zeroed inside range so the enemy stands while attacking.
                GetComponent<Entity>().Movement = Vector2.zero;
                UseFireRate(() => {
                    Attack_DealInstantDamage(Selection, AttackDamage);
                });
            }
        }
    }

    private void PlayerLock() {
        Selection = null;
    }
}
