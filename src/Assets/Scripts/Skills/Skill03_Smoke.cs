/*
 * Combines a short dash toward the mouse cursor with spawning a smoke cloud. start_skill locks
 * movement and rotation. FixedUpdate then pushes the local player toward the cursor, projected
 * onto the player's height, for 0.1 seconds before unlocking. instSmoke spawns the cloud prefab at
 * a fixed height and makes it almost transparent for the casting player.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Skill03_Smoke : MonoBehaviour {
    private bool check_use_skill;
    private float skill_time;
    public GameObject player_smoke;
    private bool isLocalPlayer;

    void Start () {
        PlayerController pc = GetComponent<PlayerController>();
        isLocalPlayer = pc.isLocalPlayer;
        check_use_skill = false;
    }
    
    void FixedUpdate () {
        if (!isLocalPlayer)
            return;

        if (check_use_skill) {
            Vector3 mousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            // Flattening the cursor point to the player's height keeps the dash horizontal.
            mousePosition.y = gameObject.transform.position.y;
            float distance = Vector3.Distance(mousePosition, gameObject.transform.position);
            Vector3 direction = (mousePosition - gameObject.transform.position) / distance;

            // Uses the same fading speed formula as the dash, but ends after 0.1 seconds, so the
            // factor only falls from 0.7 to 0.6, or from 3.5 to 3 times move speed.
            GetComponent<Rigidbody>().velocity = direction * (float)GetComponent<PlayerBaseValue>().get_move_speed() * 5 * (float)(0.7 - (Time.time - skill_time));

            if (Time.time - skill_time > 0.1) {
                GetComponent<PlayerController>().change_move(true);
                GetComponent<PlayerController>().change_rota(true);
                check_use_skill = false; 
            }
        }
    }
    
    public void start_skill () {
        GetComponent<PlayerController>().change_move(false);
        GetComponent<PlayerController>().change_rota(false);
        check_use_skill = true;
        skill_time = Time.time;
    }

    public void interrupt_skill () {
        GetComponent<PlayerController>().change_move(true);
        GetComponent<PlayerController>().change_rota(true);
        check_use_skill = false;
    }

    public void instSmoke (Vector3 position) {
        Vector3 smokeposition = position;
        // Every cloud is placed at height 40, whatever the height of the given position.
        smokeposition.y = 40;
        GameObject player_smoke_gameObject = (GameObject)Instantiate(player_smoke, smokeposition, Quaternion.identity);

        // On the caster's own client the cloud's alpha drops to 0.1 so they can see through it;
        // other clients keep the prefab's colour.
        if (isLocalPlayer) {
            Color newColor = player_smoke_gameObject.GetComponent<MeshRenderer>().material.color;
            player_smoke_gameObject.GetComponent<MeshRenderer>().material.color = new Color(newColor.r, newColor.g, newColor.b, 0.1f);
        }
    }
}
