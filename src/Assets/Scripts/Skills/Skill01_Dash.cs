/*
 * Performs a short forward dash for the local player by overriding the Rigidbody velocity on every
 * physics step. start_skill locks movement and rotation in PlayerController and stamps the start
 * time. FixedUpdate then drives the dash and releases the locks after 0.3 seconds; interrupt_skill
 * releases them early.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Skill01_Dash : MonoBehaviour {
    private bool check_use_skill;
    private float skill_time;
    private bool isLocalPlayer;

    void Start () {
        PlayerController pc = GetComponent<PlayerController>();
        isLocalPlayer = pc.isLocalPlayer;
        check_use_skill = false;
    }

    void FixedUpdate () {
        // Only the local copy drives the dash; FixedUpdate returns immediately on the others.
        if (!isLocalPlayer)
            return;

        if (check_use_skill) {
            // Speed fades linearly with elapsed time. The factor of 0.7 at the start gives 3.5
            // times move speed, falling to 0.4, or 2 times move speed, at 0.3 seconds when the
            // dash ends.
            GetComponent<Rigidbody>().velocity = (gameObject.transform.forward) * 
                (float)GetComponent<PlayerBaseValue>().get_move_speed() * 
                5 * (float)(0.7 - (Time.time - skill_time));

            if (Time.time - skill_time > 0.3) {
                GetComponent<PlayerController>().change_move(true);
                GetComponent<PlayerController>().change_rota(true);
                check_use_skill = false; 
            }
        }
    }

    public void start_skill () {
        GetComponent<PlayerController>().change_move(false);
        GetComponent<PlayerController>().change_rota(false);
        skill_time = Time.time;
        check_use_skill = true; 
    }

    public void interrupt_skill () {
        GetComponent<PlayerController>().change_move(true);
        GetComponent<PlayerController>().change_rota(true);
        check_use_skill = false; 
    }
}
