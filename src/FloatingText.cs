using Photon.Pun;
using UnityEngine;

/// <summary>
/// A networked damage or healing number. The owner removes it after LifeTime seconds.
/// </summary>
public class FloatingText : MonoBehaviourPun
{
    public float LifeTime = 1f;

    void Start()
    {
        if (photonView.IsMine)
        {
            StartCoroutine(Singleton<Coroutines>.Instance.Countdown(LifeTime, () =>
            {
                PhotonNetwork.Destroy(photonView);
            }));
        }
    }

    /// <summary>
    /// Shows the value on every client.
    /// </summary>
    public void UpdateValue(float value, PhotonView view)
    {
        view.RPC("RPC_UpdateValue", RpcTarget.All, value);
    }

    [PunRPC]
    void RPC_UpdateValue(float value)
    {
        GetComponent<TMPro.TextMeshPro>().text = value.ToString();
    }
}
