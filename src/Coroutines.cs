using System.Collections;
using UnityEngine;

/// <summary>
/// Shared coroutine bodies, started by the caller's own StartCoroutine.
/// </summary>
public class Coroutines : MonoBehaviour
{
    /// <summary>
    /// Waits the given seconds, then runs the action once.
    /// </summary>
    public IEnumerator Countdown(float seconds, System.Action action)
    {
        yield return new WaitForSeconds(seconds);
        action();
    }
}
