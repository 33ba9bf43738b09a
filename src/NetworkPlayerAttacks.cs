/*
 * Drives the locally owned player's auto-targeting and firing. Moving clears the target and
 * re-arms LockReady. On stopping, the closest "Enemy" is selected once, the crosshair follows it,
 * and the model turns toward it. FixedUpdate fires through the Attack base's fire-rate helper and
 * sends the target's resulting health to the master client by RPC. Because LockReady is consumed
 * on the first search, a target lost while standing still is not replaced until the player moves
 * again.
 */
using Photon.Pun;
using UnityEngine;

public class NetworkPlayerAttacks : Attack {
    [Space(10)][Header("¯¯¯¯¯\n")]
    [Header("Attack\n")]
    [Header("___________________________________________________________________________________________________\n")]
    public bool LockReady = true;

    private PhotonView PV;
    private void Start() {
        PV = GetComponent<PhotonView>();
    }

    public void Update() {
        UpdateAttack();

        if(PV.IsMine == true) {
            // Any movement drops the lock and hides the crosshair, so targeting restarts from
            // scratch after each stop.
            if(this.GetComponent<Entity>().Moving) {
                LockReady = true;
                Selection = null;
                Crosshair.SetActive(false);
            }
            if (Selection == null) {
                if (LockReady) {
                    if(this.GetComponent<Entity>().Moving == false) {
                        Selection = FindClosest("Enemy");
                        LockReady = false;
                    }
                }
                Crosshair.SetActive(false);
            } else {
                Crosshair.SetActive(true);
                // The crosshair keeps its own height and takes only the target's x and z.
                Crosshair.transform.position = new Vector3(Selection.transform.position.x, this.Crosshair.transform.position.y, Selection.transform.position.z);
            }
            if(this.GetComponent<Entity>().Moving == false) {
                if(Selection != null) {
                    Vector3 direction = (Selection.transform.position - this.GetComponent<Entity>().Model.transform.position);
                    // Zeroing y keeps the turn about the vertical axis. The Slerp factor deltaTime
                    // * RotationSpeed eases the model toward the target over several frames.
                    direction.y = 0;
                    Quaternion rotation = Quaternion.LookRotation(direction);
                    this.GetComponent<Entity>().Model.transform.rotation = Quaternion.Slerp(this.GetComponent<Entity>().Model.transform.rotation, rotation, Time.deltaTime * GetComponent<Entity>().RotationSpeed);
                }
            }
        }
    }
    public void FixedUpdate() {
        if (PV.IsMine == true) {
            // The first callback shoots and sets the Firing animation flag; the other two
            // callbacks both clear it.
            UseFireRate(() => {
                Attack_ShootProjectile(Selection, AttackDamage);
                int enemyViewID = Selection.GetComponent<PhotonView>().ViewID;
                // Health is read after the shot so the value sent reflects the damage just applied
                // locally.
                int newHealth = Selection.GetComponent<Entity>().Health;
                PV.RPC("RPC_UpdateEnemyHealth", RpcTarget.MasterClient, enemyViewID, newHealth);
                GetComponent<PlayerController>().PlayerAnimator.SetBool("Firing", true);
            }, () => {
                GetComponent<PlayerController>().PlayerAnimator.SetBool("Firing", false);

            }, () => {
                 GetComponent<PlayerController>().PlayerAnimator.SetBool("Firing", false);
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
