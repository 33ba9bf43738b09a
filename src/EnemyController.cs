/*
 * Drives a networked enemy: it sets up the shared Entity state and mirrors movement and death into
 * its Animator on every client. Movement and the spawning of children on death run only on the
 * master client. When the enemy dies, players without a target are flagged, after a short delay,
 * as ready to lock onto a new one.
 */
using System.IO;
using UnityEngine;

public class EnemyController : Entity
{
    [Space(10), Header("¯¯¯¯¯\n"), Header("On Death\n"), Header("___________________________________________________________________________________________________\n")]
    public bool SpawnChildren;
    [Space(5)]
    public float SpawnMargin;
    [Space(5)]
    public GameObject ChildPrefab;
    [Space(5)]
    public Animator EnemyAnimator;

    void Start()
    {
        StartEntity();

        EnemyAnimator = GetComponentInChildren<Animator>();

        EnemyLocking("Player", 0.2f);

        PV = GetComponent<Photon.Pun.PhotonView>();
    }

    void Update()
    {
        UpdateEntity();

        if (Photon.Pun.PhotonNetwork.IsMasterClient)
        {
            if (!Alive)
            {
                EnemyLocking("Player", 0.2f);

                if (ChildPrefab != null && SpawnChildren)
                {
                    // Cleared before spawning so the two children appear only once, even though
                    // this branch runs on every frame while the enemy is dead.
                    SpawnChildren = false;
                    // The children spawn SpawnMargin to either side along x; with SpawnMargin 1
                    // and the enemy at x 5, they land at x 6 and x 4.
                    Photon.Pun.PhotonNetwork.Instantiate(Path.Combine("PhotonPrefabs", ChildPrefab.name), (new Vector3(transform.position.x + SpawnMargin, transform.position.y, transform.position.z)), Quaternion.identity);
                    Photon.Pun.PhotonNetwork.Instantiate(Path.Combine("PhotonPrefabs", ChildPrefab.name), (new Vector3(transform.position.x - SpawnMargin, transform.position.y, transform.position.z)), Quaternion.identity);
                }
            }
        }

        EnemyAnimator.SetBool("Moving", Moving);
        // The value is the length of the per-step Movement times 10. A step of (0.06, 0.08) has
        // length 0.1, so RunningSpeed is 1.
        EnemyAnimator.SetFloat("RunningSpeed", Mathf.Sqrt(Mathf.Pow(Movement.x, 2) + Mathf.Pow(Movement.y, 2)) * 10f);
        if (!Alive)
        {
            EnemyAnimator.SetTrigger("Die");
        }
    }

    void FixedUpdate()
    {
        if (Photon.Pun.PhotonNetwork.IsMasterClient)
        {
            FixedUpdateEntity();
        }
    }

    void EnemyLocking(string target, float delay = 0.2f)
    {
        if (target == "Player")
        {
            GameObject[] Players = GameObject.FindGameObjectsWithTag("Player");
            foreach (GameObject Player in Players)
            {
                // Each player gets its own countdown, and the check runs only when it expires. A
                // player that found a target in the meantime is therefore left alone.
                StartCoroutine(Singleton<Coroutines>.Instance.Countdown(delay,
                    delegate
                    {
                        if (Player.GetComponent<Attack>().Selection == null)
                        {
                            Player.GetComponent<NetworkPlayerAttacks>().LockReady = true;
                        }
                    }
                ));
            }
        }
    }
}
