/*
 * Aims and fires a turret this client owns. While its InteractibleController state is "Friendly",
 * it selects the closest "Enemy" on any frame without a target, moves the crosshair onto it, and
 * turns turretHead toward it. Any other state clears the target and hides the crosshair.
 * FixedUpdate shoots through the Attack base's fire-rate helper and broadcasts the target's health
 * to every client.
 */
using Photon.Pun;
using UnityEngine;

public class NetworkTurretAttacks : Attack {
    [Space(10)][Header("¯¯¯¯¯\n")]
    [Header("Attack\n")]
    [Header("___________________________________________________________________________________________________\n")]
    public GameObject turretHead;

    [Space(5)]
    public float rescanTime;
    private bool isScanning;

    private PhotonView PV;
    private void Start() {
        PV = GetComponent<PhotonView>();
    }

    public void Update() {
        UpdateAttack();

        if(PV.IsMine == true) {
            if(this.GetComponent<InteractibleController>().interactibleState != "Friendly") {
                Selection = null;
                Crosshair.SetActive(false);
            } else {
                // Unlike the player version, this searches again on every frame without a target,
                // so a lost target is replaced immediately.
                if (Selection == null) {
                    Selection = FindClosest("Enemy");
                    Crosshair.SetActive(false);
                } else {
                    Crosshair.SetActive(true);
                    Crosshair.transform.position = new Vector3(Selection.transform.position.x, this.Crosshair.transform.position.y, Selection.transform.position.z);
                }
            }
            if(Selection != null) {
                Vector3 direction = (Selection.transform.position - this.turretHead.transform.position);
                // Only the horizontal direction is used, so turretHead yaws without tilting.
                direction.y = 0;
                Quaternion rotation = Quaternion.LookRotation(direction);
                this.turretHead.transform.rotation = Quaternion.Slerp(this.turretHead.transform.rotation, rotation, Time.deltaTime * GetComponent<Entity>().RotationSpeed);
            }
        }
    }
    public void FixedUpdate() {
        if (PV.IsMine == true) {
            UseFireRate(() => {
                Attack_ShootProjectile(Selection, AttackDamage);
                int enemyViewID = Selection.GetComponent<PhotonView>().ViewID;
                int newHealth = Selection.GetComponent<Entity>().Health;
                // RpcTarget.All includes this client, so every EnemyController receives the same
                // health value.
                PV.RPC("RPC_UpdateEnemyHealth", RpcTarget.All, enemyViewID, newHealth);
            });
        }
    }

    [PunRPC]
    private void RPC_UpdateEnemyHealth(int enemyViewID, int newHealth) {
        PhotonView enemyView = PhotonView.Find(enemyViewID);
        if (enemyView != null) {
            enemyView.gameObject.GetComponent<EnemyController>().Health = newHealth;
        }
    }
}
