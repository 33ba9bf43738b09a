/*
 * Marks a placement preview invalid while any object tagged "Collider" stays inside its trigger,
 * and valid again when such an object leaves.
 */
using UnityEngine;

public class Structure : MonoBehaviour {
    [SerializeField] public bool isValid;

    private void OnTriggerExit(Collider other) {
        if(other.tag == "Collider") {
            isValid = true;
        }
    }

    private void OnTriggerStay(Collider other) {
        if(other.tag == "Collider") {
            isValid = false;
        }
    }
}
