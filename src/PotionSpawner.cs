/*
 * One per potion spawn point. InteractiblesSetup calls SpawnPotion, which marks the point occupied
 * and network-spawns the prefab for the type under AllPotions. It records the type in the potion's
 * PotionSpawnerView. On the master client, a player entering the trigger collects the potion; a
 * health potion heals that player by HealthBonus. The networked potion is then destroyed and the
 * point is freed for the next spawn.
 */
using System.IO;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class PotionSpawner : MonoBehaviour
{
    [SerializeField]
    public bool spawned;

    [Space(20f)]
    [SerializeField]
    private string prefab;
    [SerializeField]
    public string type;
    [SerializeField]
    private GameObject currentPotion;

    [Space(20f)]
    [SerializeField]
    GameObject HealthPrefab;
    [SerializeField]
    GameObject SpeedPrefab;

    void Update()
    {
        
    }

    public void SpawnPotion(string type, int index)
    {
        spawned = true;
        // Any other type keeps the prefab name from the previous spawn.
        if (type == "Health") { prefab = HealthPrefab.name; }
        else if (type == "Speed") { prefab = SpeedPrefab.name; }

        currentPotion = PhotonNetwork.Instantiate(Path.Combine("PhotonPotionPrefabs", prefab), transform.position, Quaternion.identity);
        // Expects the hierarchy spawn point, then its container, then the InteractiblesSetup
        // object.
        currentPotion.transform.parent = transform.parent.parent.GetComponent<InteractiblesSetup>().AllPotions.transform;

        currentPotion.GetComponent<PotionSpawnerView>().currentPotionType = type;
        Debug.Log("Spawning [" + type + "] Potion");
        
    }

    private void OnTriggerEnter(Collider other)
    {
        if (spawned)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                if (other.tag == "Player")
                {
                    if (currentPotion != null)
                    {
                        type = currentPotion.GetComponent<PotionSpawnerView>().currentPotionType;
                        // Read from the potion's view, which SpawnPotion set on the master.
                        if (type != "")
                        {
                            CollectPotion(type, other);
                        }
                        else { Debug.Log("Type is null"); }
                    }
                    else { Debug.Log("CURRENT POTION IS NULL"); }
                }
            }
        }
    }

    void CollectPotion(string type, Collider other)
    {
        if (type == "Health")
        {
            // GetComponentInParent also checks this object before its ancestors.
            other.GetComponent<PlayerController>().HealPlayer(GetComponentInParent<InteractiblesSetup>().HealthBonus);
        }

        Debug.Log("Destroying [" + type + "] Potion");
        PhotonNetwork.Destroy(currentPotion.GetComponent<PhotonView>());
        // Lets InteractiblesSetup choose this point again.
        spawned = false;
    }
}
