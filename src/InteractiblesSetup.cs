/*
 * Spawns health potions on the master client. Every HealthSpawnFrequency seconds it picks a random
 * spawn point. If that point's PotionSpawner already holds a potion, it tries the next index,
 * wrapping to 0. It stops after maxAttempts tries and waits for the next tick.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class InteractiblesSetup : MonoBehaviour
{
    [SerializeField]
    public GameObject HealthSpawnPoints;
    [SerializeField]
    public int HealthSpawnFrequency = default;
    [SerializeField]
    public int HealthBonus = default;

    [Space(20f)]
    [SerializeField]
    public GameObject SpeedSpawnPoints;
    [SerializeField]
    public int SpeedSpawnFrequency = default;

    [Space(20f)]
    [SerializeField]
    public GameObject AllPotions;

    [Space(20f)]
    [SerializeField]
    private int maxAttempts = 5;

    [Space(10f)]
    [SerializeField]
    private int randomIndex;
    [SerializeField]
    private int HealthAttempts = 0;


    void Start()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // The first attempt runs at once; the int frequency is used as seconds.
            InvokeRepeating("AttemptHealth", 0f, HealthSpawnFrequency);
        }
    }

    private void AttemptHealth()
    {
        AttemptSpawn(HealthSpawnPoints, "Health");
    }

    private void RetryHealth(GameObject spawnPoints, int requestedIndex)
    {
        // Wraps past the last index, e.g. with 5 points a request for 5 becomes 0.
        if (requestedIndex >= spawnPoints.GetComponent<Path_Manager>().path_objs.Count)
        {
            requestedIndex = 0;
            randomIndex = 0;
        }

        AttemptSpawn(HealthSpawnPoints, "Health", requestedIndex);
    }

    private void AttemptSpawn(GameObject spawnPoints, string type, int overrideIndex = -1)
    {
        

        // Counts tries in the current chain of retries and is reset on success or when giving up.
        HealthAttempts += 1;

        if (overrideIndex != -1)
        {
            randomIndex = overrideIndex;
        }
        else
        {
            randomIndex = UnityEngine.Random.Range(0, spawnPoints.GetComponent<Path_Manager>().path_objs.Count);
        }

        // Each spawn point under HealthSpawnPoints needs a PotionSpawner.
        GameObject spawnPoint = spawnPoints.GetComponent<Path_Manager>().path_objs[randomIndex].gameObject;
        if (!spawnPoint.GetComponent<PotionSpawner>().spawned)
        {
            HealthAttempts = 0;
            spawnPoint.GetComponent<PotionSpawner>().SpawnPotion(type, randomIndex);
        }
        else
        {
            // For example, with maxAttempts 5 and five occupied points starting at 3, it tries 3,
            // 4, 0, 1, 2 and then stops.
            if (HealthAttempts < maxAttempts)
            {
                // Only health retries; other types stop here without resetting the counter.
                if (type == "Health") { RetryHealth(spawnPoints, randomIndex + 1); }
            }
            else
            {
                HealthAttempts = 0;
                return;
            }

        }
    }

}
