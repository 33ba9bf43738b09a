/*
 * Keeps enemy health consistent across clients through Photon's observed serialization. When
 * writing, the master client copies EnemyController.Health into the stream. When reading,
 * non-master clients overwrite their local Health with the received value, so every client ends up
 * with the master's number.
 */
using Photon.Pun;
using UnityEngine;

public class NetworkEnemyView : MonoBehaviourPun, IPunObservable {
    PhotonView PV;

    [SerializeField] public int currentHealth;

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if (stream.IsWriting) {
            if(PhotonNetwork.IsMasterClient == true) {
                currentHealth = this.GetComponent<EnemyController>().Health;
            }
            stream.SendNext(currentHealth);
        }
        else if(stream.IsReading) {
            currentHealth = (int)stream.ReceiveNext();
            if(PhotonNetwork.IsMasterClient == false) {
                this.GetComponent<EnemyController>().Health = currentHealth;
            }
        }
    }
}
