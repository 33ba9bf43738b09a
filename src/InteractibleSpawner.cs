/*
 * Acts as a trigger pad. On the master client, when a Mechanic-class player enters, it spawns a
 * networked interactible from PhotonPrefabs and then turns itself off. InteractibleSpawnerView
 * syncs isActive, so other clients' copies also destroy themselves shortly afterwards.
 */
using System.IO;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class InteractibleSpawner : MonoBehaviour
{
    public bool isActive = true;
    [SerializeField]
    public bool hasSpawned = false;
    [SerializeField]
    public GameObject PhotonInteractibleObject;
    [SerializeField]
    public Vector3 spawnMargin;

    // ================================ //
    // DEFAULT METHODS
    // ================================ //
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if(!isActive)
        {
            // Update runs every frame while the spawner is inactive, so a new 0.2-second Countdown
            // starts each frame until the first one destroys the object.
            StartCoroutine(Singleton<Coroutines>.Instance.Countdown(0.2f, () =>
            {
                Destroy(gameObject);
            }));
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (PhotonNetwork.IsMasterClient && isActive)
        {
            if (other.tag == "Player")
            {
                if (other.GetComponent<PlayerController>().playerClass == "Mechanic")
                {
                    // PhotonNetwork.Instantiate loads the prefab by the linked object's name under
                    // PhotonPrefabs in Resources, so a prefab of that name must exist there. It is
                    // placed at the pad's position plus spawnMargin.
                    PhotonNetwork.Instantiate(Path.Combine("PhotonPrefabs", PhotonInteractibleObject.name), this.transform.position
                        + spawnMargin, Quaternion.identity, 0);
                    
                    // Clearing isActive at once blocks a second spawn from another trigger event.
                    isActive = false;
                }
                else 
                {
                    Debug.Log("PLAYER NOT MECHANIC");
                }
            }
        }
    }
}
