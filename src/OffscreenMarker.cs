using UnityEngine;

/// <summary>
/// Shows the marker that points a player to this object while EnableMarker is set.
/// </summary>
public class OffscreenMarker : MonoBehaviour
{
    public bool EnableMarker;
    public GameObject Marker;

    void Update()
    {
        Marker.SetActive(EnableMarker);
    }
}
