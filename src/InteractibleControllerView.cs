/*
 * Syncs an InteractibleController through Photon. The owner sends three values in fixed order:
 * health as an int, the state as a string, and whether the crosshair is active as a bool. Readers
 * take the values in the same order and apply them to their local controller, so the SendNext and
 * ReceiveNext calls must stay in matching order.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class InteractibleControllerView : MonoBehaviourPun, IPunObservable
{
    private PhotonView PV;

    public int currentHealth = -1;
    public string interactibleState = "";
    public bool interactibleCrosshairEnabled = false;
    
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            
			currentHealth = GetComponent<InteractibleController>().Health;
            stream.SendNext(currentHealth);

            interactibleState = GetComponent<InteractibleController>().interactibleState;
            stream.SendNext(interactibleState);

            // The writing side reads Crosshair.activeSelf directly, so Crosshair must be assigned
            // there, while the reading side checks it for null.
            interactibleCrosshairEnabled = GetComponent<InteractibleController>().Crosshair.activeSelf;
            stream.SendNext(interactibleCrosshairEnabled);

        }
        else if (stream.IsReading)
        {
			currentHealth = (int)stream.ReceiveNext();
			// The received value replaces the reader's Health on every serialize pass, so on
			// readers only the writer's health lasts.
			GetComponent<InteractibleController>().Health = currentHealth;

            interactibleState = (string)stream.ReceiveNext();
            GetComponent<InteractibleController>().interactibleState = interactibleState;

            interactibleCrosshairEnabled = (bool)stream.ReceiveNext();

            if(GetComponent<InteractibleController>().Crosshair != null)
            {
                GetComponent<InteractibleController>().Crosshair.SetActive(interactibleCrosshairEnabled);
            }

        }
    }
}
