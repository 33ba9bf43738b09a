/*
 * Spawns the selected weapon model as a child of this object while WeaponEnabled is set, and
 * destroys it when cleared. Weapon bundles an ID, type, name and model. The Weapons array, indexed
 * by WeaponID, supplies the model to spawn. SpawnedWeapon limits spawning to one instance per
 * enabled period, so changing WeaponID takes effect only after disabling and enabling again.
 */
using UnityEngine;

[System.Serializable]
public class Weapon {
    public int ID;
    public string Type;
    public string Name;
    public GameObject Model;

    public Weapon(int id, string t, string n, GameObject m) {
        ID = id;
        Type = t;
        Name = n;
        Model = m;
    }
}

public class WeaponManager : MonoBehaviour {
    [Space(10)][Header("¯¯¯¯¯\n")]
    [Header("Settings\n")]
    [Header("___________________________________________________________________________________________________\n")]

    public bool WeaponEnabled;

    [Space(5)]
    [Range(0, 3)]
    public int WeaponID;

    [Space(5)]
    [ShowOnly]
    public bool SpawnedWeapon;
    [Space(5)][ShowOnly]
    public GameObject WeaponInstance;

    /// <summary>
    /// The initializer copies whatever the four static fields hold when the component is
    /// constructed. Because the array is serialized, values saved in the inspector replace it.
    /// </summary>
    [Space(10)]
    public Weapon[] Weapons = new Weapon[] {
        WeaponManager.AK47, 
        WeaponManager.SawedOff,
        WeaponManager.RocketLauncher,
        WeaponManager.Wand
    };

    [Space(10)][Header("¯¯¯¯¯\n")]
    [Header("Weapons\n")]
    [Header("___________________________________________________________________________________________________\n")]

    public static Weapon AK47;

    [Space(10)][Header("¯¯¯¯¯\n")]
    [Header("Weapons\n")]
    [Header("___________________________________________________________________________________________________\n")]

    public static Weapon SawedOff;

    [Space(10)][Header("¯¯¯¯¯\n")]
    [Header("Weapons\n")]
    [Header("___________________________________________________________________________________________________\n")]

    public static Weapon RocketLauncher;

    [Space(10)][Header("¯¯¯¯¯\n")]
    [Header("Weapons\n")]
    [Header("___________________________________________________________________________________________________\n")]

    public static Weapon Wand;

    private void Update() {
        if(WeaponEnabled) {
            if(SpawnedWeapon == false) {
                // Passing false keeps the prefab's local transform relative to this object, so the
                // weapon appears at this object's origin.
                WeaponInstance = Instantiate(Weapons[WeaponID].Model, transform, false);
                WeaponInstance.transform.parent = this.gameObject.transform;
                SpawnedWeapon = true;
            }
        } else {
            // Clearing the flag makes the next enabled frame spawn a fresh instance.
            SpawnedWeapon = false;
            Destroy(WeaponInstance);
        }
    }
}
