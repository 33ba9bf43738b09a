/*
 * Auto-targeting for the player. Moving clears the target; once the player stands still, the
 * nearest live enemy is locked once, marked with the crosshair and turned toward. FixedUpdate then
 * deals instant damage at the fire rate and toggles the firing animation.
 */
using UnityEngine;

public class PlayerAttacks : Attack
{
    [Space(10), Header("¯¯¯¯¯\n"), Header("Attack\n"), Header(
    "___________________________________________________________________________________________________\n")]
    public bool LockReady = true;

    public void Update()
    {
        UpdateAttack();

        if (GetComponent<Entity>().Moving)
        {
            LockReady = true;
            Selection = null;
            Crosshair.SetActive(false);
        }

        if (Selection == null)
        {
            // LockReady allows one search per stop. It is cleared after searching and set again on
            // movement, so standing with no enemy nearby does not rescan every frame.
            if (LockReady && !GetComponent<Entity>().Moving)
            {
                Selection = FindClosest("Enemy");
                LockReady = false;
            }
            Crosshair.SetActive(false);
        }
        else
        {
            Crosshair.SetActive(true);
            Crosshair.transform.position = new Vector3(Selection.transform.position.x, Crosshair.transform.position.y, Selection.transform.position.z);
        }

        if (!GetComponent<Entity>().Moving)
        {
            if (Selection != null)
            {
                var targetDir = Selection.transform.position - GetComponent<Entity>().Model.transform.position;
                // The height difference is dropped so the model turns only around the vertical
                // axis.
                targetDir.y = 0;
                Quaternion _lookRotation = Quaternion.LookRotation(targetDir);
                GetComponent<Entity>().Model.transform.rotation = Quaternion.Slerp(GetComponent<Entity>().Model.transform.rotation, _lookRotation, Time.deltaTime * GetComponent<Entity>().RotationSpeed);
            }
        }
    }

    public void FixedUpdate()
    {
        // Called from FixedUpdate, so the fire-rate timer advances by the fixed step. Firing is
        // cleared when there is no target or the player is moving.
        UseFireRate(
            delegate
            {
                Attack_DealInstantDamage(Selection, AttackDamage);
                GetComponent<PlayerController>().PlayerAnimator.SetBool("Firing", true);
            },
            delegate
            {
                GetComponent<PlayerController>().PlayerAnimator.SetBool("Firing", false);
            },
            delegate
            {
                GetComponent<PlayerController>().PlayerAnimator.SetBool("Firing", false);
            },
            null);
    }
}
