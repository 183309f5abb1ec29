/*
 * Runs the local player's hook. start_skill fires a hook projectile and freezes movement briefly.
 * return_target, called by the projectile when it hits, starts a fast straight-line pull toward a
 * stored point. FixedUpdate handles the pull first and otherwise the firing pause; each ends on a
 * timer and restores PlayerController movement.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Skill02_Hook : MonoBehaviour {
    public GameObject player_hook;
    private bool check_use_skill; 
    private bool check_get_target;
    private float skill_time;
    private float target_time;
    /// <summary>
    /// Stored as a copy of the position, so the pull still works after the hook object that
    /// supplied it is destroyed.
    /// </summary>
    private Vector3 target;
    private bool isLocalPlayer;

    void Start () {
        PlayerController pc = GetComponent<PlayerController>();
        isLocalPlayer = pc.isLocalPlayer;

        check_get_target = false;
        check_use_skill = false;
    }

    void FixedUpdate () {
        if (!isLocalPlayer)
            return;

        if (check_get_target) {
            float distance = Vector3.Distance(target, gameObject.transform.position);
            print (distance);
            gameObject.GetComponent<PlayerController>().change_move(false);
            // Dividing by the distance normalizes the direction, giving a constant 500 units per
            // second toward the target however far away it is.
            gameObject.GetComponent<Rigidbody>().velocity = (target - gameObject.transform.position) / distance * 500; 

            // The pull stops after 0.2 seconds or once within 20 units, whichever comes first.
            if(Time.time - target_time > 0.2 || distance < 20) {
                check_get_target = false;
                gameObject.GetComponent<PlayerController>().change_move(true);
                gameObject.GetComponent<PlayerController>().change_rota(true);
            }
        }
        else if (check_use_skill) {
            // Movement unlocks 0.5 seconds after firing, the same span as the projectile's
            // lifetime in Hook.Update.
            if (Time.time - skill_time > 0.5) {
                GetComponent<PlayerController>().change_move(true);
                check_use_skill = false; 
            }
        }
    }

    public void start_skill () {
        GetComponent<PlayerController>().change_move(false);
        // Tilts the hook 90 degrees on X while keeping the player's heading.
        Quaternion rotation = Quaternion.Euler(90, gameObject.transform.eulerAngles.y, 0);
        
        GameObject player_hook_gameObject = (GameObject)Instantiate(player_hook, gameObject.transform.position, rotation);
        // Hook.Start reads its owner from this parent and then detaches itself.
        player_hook_gameObject.transform.parent = gameObject.transform;
        player_hook_gameObject.GetComponent<Rigidbody>().velocity = (gameObject.transform.forward) * 300;

        skill_time = Time.time;
        check_use_skill = true;
    }
        
    public void interrupt_skill () {
        check_use_skill = false;
        check_get_target = false;
        gameObject.GetComponent<PlayerController>().change_move(true);
        gameObject.GetComponent<PlayerController>().change_rota(true);
    }

    public void return_target(GameObject hook_target) {
        if (hook_target != gameObject) {
            // Any target other than this player first cancels the movement skills here; this
            // clears check_use_skill and unlocks movement before the pull locks it again.
            gameObject.GetComponent<PlayerSkillController>().interrupt_all_skills();
        }
        target = hook_target.transform.position;
        target_time = Time.time;
        check_get_target = true;
    }
}
