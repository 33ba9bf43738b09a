/*
 * Snaps a placement preview to a grid once per frame, after other updates. For each unlocked axis,
 * the target's position is floored to a multiple of gridSize and offset by the margins, and the
 * structure is moved there and tinted with currentColor. The activate flag shows or hides the grid
 * and the structure. While active, exactly one of the valid and invalid markers is shown, chosen
 * by the Structure component's isValid flag.
 */
using UnityEngine;

public class CustomGrid : MonoBehaviour {
    [SerializeField] public GameObject target;
    [SerializeField] public GameObject structure;

    [Space(10)][SerializeField] private GameObject ValidPlacement;
    [SerializeField] private GameObject InvalidPlacement;

    [Space(10)][SerializeField] private Vector3 truePos;

    [Space(10)][SerializeField] private Vector3 marginLock;
    [SerializeField] private Vector3 marginFinal;

    [Space(10)][SerializeField] public float gridSize;

    [Space(10)][SerializeField] private bool lock_X;
    [SerializeField] private bool lock_Y;
    [SerializeField] private bool lock_Z;

    [Space(10)][SerializeField] public Color currentColor;
    [SerializeField] public Color validPlacement;
    [SerializeField] public Color invalidPlacement;

    [Space(10)][SerializeField] public GameObject grid;

    [Space(10)][SerializeField] public bool activate;

    void LateUpdate() {
        // Accessing .material gives this renderer its own material instance, so the tint affects
        // only this structure.
        structure.GetComponent<MeshRenderer>().material.SetColor("_BaseColor", currentColor);
        // Example: target x = 3.7, marginLock.x = 0, gridSize = 2 and marginFinal.x = 1 give
        // Floor(1.85) = 1, then 1 * 2 + 1 = 3. Negative positions round downward: -0.5 / 2 floors
        // to -1, giving -2 before the offset. A locked axis keeps its previous truePos value.
        if (!lock_X) { truePos.x = Mathf.Floor((target.transform.position.x + marginLock.x) / gridSize) * gridSize + marginFinal.x; }
        if (!lock_Y) { truePos.y = Mathf.Floor((target.transform.position.y + marginLock.y) / gridSize) * gridSize + marginFinal.y; }
        if (!lock_Z) { truePos.z = Mathf.Floor((target.transform.position.z + marginLock.z) / gridSize) * gridSize + marginFinal.z; }

        structure.transform.position = truePos;

        grid.SetActive(activate);
        structure.SetActive(activate);

        // When inactive, both markers are hidden, so a stale validity state never shows.
        if (activate) {
            ValidPlacement.SetActive(structure.GetComponent<Structure>().isValid);
            InvalidPlacement.SetActive(!structure.GetComponent<Structure>().isValid);
        } else {
            ValidPlacement.SetActive(false);
            InvalidPlacement.SetActive(false);
        }
    }
}
