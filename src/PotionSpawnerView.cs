/*
 * Sends the potion type string from the potion's owner to every other copy, where PotionSpawner
 * reads it on collection.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class PotionSpawnerView : MonoBehaviourPun, IPunObservable
{
    private PhotonView PV;

    public string currentPotionType;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(currentPotionType);
        }
        else if (stream.IsReading)
        {
            currentPotionType = (string)stream.ReceiveNext();
        }
    }
}
