using UnityEngine;

/// <summary>
/// Player choices carried from the menu into the game. PlayerClassInt is 0 for Defender, 1 for
/// Mechanic and -1 while unassigned.
/// </summary>
public class Settings : MonoBehaviour
{
    public string PlayerClass = "";
    public int PlayerClassInt = -1;
    [Space(10)]
    public bool Joystick_AlwaysOn;
}
