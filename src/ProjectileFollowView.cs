using Photon.Pun;
using UnityEngine;

/// <summary>
/// A projectile flying to the object of TargetViewID. Every copy flies; only the master client's
/// copy deals the damage on arrival, so the master alone decides enemy health.
/// </summary>
public class ProjectileFollowView : MonoBehaviourPun, IPunObservable
{
    public int TargetViewID;
    public float SpeedMultiplier;
    public float AttackDamage;
    [Space(5)]
    public float HitDistance = 0.2f;

    void Update()
    {
        // 0 until the owner's values have arrived.
        if (TargetViewID == 0)
        {
            return;
        }

        PhotonView target = PhotonView.Find(TargetViewID);
        if (target == null)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.Destroy(photonView);
            }
            return;
        }

        transform.position = Vector3.MoveTowards(transform.position, target.transform.position, SpeedMultiplier * Time.deltaTime);
        if ((target.transform.position - transform.position).magnitude <= HitDistance && PhotonNetwork.IsMasterClient)
        {
            target.GetComponent<Entity>().ReceiveDamage(AttackDamage);
            PhotonNetwork.Destroy(photonView);
        }
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(TargetViewID);
            stream.SendNext(SpeedMultiplier);
            stream.SendNext(AttackDamage);
        }
        else if (stream.IsReading)
        {
            TargetViewID = (int)stream.ReceiveNext();
            SpeedMultiplier = (float)stream.ReceiveNext();
            AttackDamage = (float)stream.ReceiveNext();
        }
    }
}
