/*
 * Sends the owning spawner's isActive through Photon and writes it into each reading client's
 * InteractibleSpawner, whose Update then destroys that copy.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class InteractibleSpawnerView : MonoBehaviourPun, IPunObservable
{
    private PhotonView PV;

    public bool isActive = true;
    
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            isActive = GetComponent<InteractibleSpawner>().isActive;
            stream.SendNext(isActive);
        }
        else if (stream.IsReading)
        {
            isActive = (bool)stream.ReceiveNext();
            GetComponent<InteractibleSpawner>().isActive = isActive;
        }
    }
}
