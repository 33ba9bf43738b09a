/*
 * Enemy melee behaviour: each frame the zombie faces its target and picks the nearest live player
 * when it has none. It walks toward that player until within AttackRange, then stops and deals
 * instant damage at the fire rate.
 */
using UnityEngine;

public class Zombie : Attack
{
    public void Update()
    {
        UpdateAttack();

        if (Selection != null)
        {
            GetComponent<Entity>().Model.transform.LookAt(Selection.transform);
        }

        if (Selection == null)
        {
            Selection = FindClosest("Player");
            if (EnableCrosshair)
            {
                Crosshair.SetActive(false);
            }
        }
        else
        {
            if (EnableCrosshair)
            {
                Crosshair.SetActive(true);
                Crosshair.transform.position = new Vector3(Selection.transform.position.x, Crosshair.transform.position.y, Selection.transform.position.z);
            }
        }

        if (Selection != null)
        {
            // DistanceToSelected is squared, so AttackRange 4 means the zombie stops within 2
            // units.
            if (DistanceToSelected > AttackRange)
            {
                Vector3 DirectionToTarget = transform.position - Selection.transform.position;
                // The direction points from the target to the zombie, and the negative Equalizer
                // flips it. The result is a step of MovementSpeed times the frame time toward the
                // target.
                GetComponent<Entity>().Movement = (new Vector2(DirectionToTarget.x, DirectionToTarget.z)).normalized * GetComponent<Entity>().Equalizer;
            }
            else
            {
                GetComponent<Entity>().Movement = Vector2.zero;
                UseFireRate(
                    delegate
                    {
                        Attack_DealInstantDamage(Selection, AttackDamage);
                    },
                    null,
                    null,
                    null);
            }
        }
    }
}
