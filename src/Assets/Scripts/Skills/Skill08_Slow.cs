/*
 * Handles a speed debuff in two halves. The caster's start_skill gathers every other
 * "Player"-tagged object within 60 units, in any direction, and passes them to the Client. On a
 * hit player, return_target tints the health bar blue and, on the local copy, halves move and
 * rotation speed. FixedUpdate undoes both after 10 seconds, and interrupt_skill undoes them early,
 * by doubling the speeds back.
 */
using UnityEngine;
using System.Collections.Generic;

public class Skill08_Slow : MonoBehaviour {
    private bool check_get_target;
    private float skill_time;

    // Use this for initialization
    void Start () {
        check_get_target = false;
    }
    
    void FixedUpdate () {
        if (check_get_target) {

            // Doubling is the exact inverse of the halving in return_target: speed 10 becomes 5
            // and then 10 again.
            if (Time.time - skill_time > 10) {
                gameObject.transform.FindChild("Health/Background/Foreground").gameObject.GetComponent<UnityEngine.UI.Image>().color = new Color(0f,1f,1f,1f);

                // Only the local copy changed its speeds, so only it doubles them back.
                if(GetComponent<PlayerController>().isLocalPlayer){
                    PlayerBaseValue pbv = GetComponent<PlayerBaseValue>();
                    pbv.change_speed(pbv.get_move_speed()*2);
                    pbv.change_rota(pbv.get_rota_speed()*2);
                }
                check_get_target = false;
            }
        }
    }

    public void start_skill () {
        GameObject[] player_list = GameObject.FindGameObjectsWithTag("Player");
        List<GameObject> target_list = new List<GameObject>();
        
        foreach (GameObject player in player_list) {
            if (player == gameObject) {
                continue;
            }
            Vector3 distance = player.transform.position - transform.position;
            float magnitude = distance.magnitude;
            // Unlike bleed there is no facing check, only the 60-unit radius.
            if (magnitude < 60) {
                print(player);
                target_list.Add(player);
            }
        }
        Client client = GameObject.Find("Client").GetComponent<Client>();
        client.CommandSkillSlow(target_list);
    }
        
    public void interrupt_skill () {
        // Speeds are restored only while a slow is active, so calling this with no slow running
        // does not double them.
        if (check_get_target) {
            gameObject.transform.FindChild("Health/Background/Foreground").gameObject.GetComponent<UnityEngine.UI.Image>().color = new Color(0f,1f,1f,1f);

            if(GetComponent<PlayerController>().isLocalPlayer){
                PlayerBaseValue pbv = GetComponent<PlayerBaseValue>();
                pbv.change_speed(pbv.get_move_speed()*2);
                pbv.change_rota(pbv.get_rota_speed()*2);
            }
        }
        check_get_target = false;
    }

    public void return_target() {

        gameObject.transform.FindChild("Health/Background/Foreground").gameObject.GetComponent<UnityEngine.UI.Image>().color = new Color(0f,0f,1f,1f);

        // The check_get_target test stops a second hit from halving again; it only refreshes the
        // 10-second timer, so speed 10 stays at 5 rather than dropping to 2.5.
        if(GetComponent<PlayerController>().isLocalPlayer && !check_get_target){
            PlayerBaseValue pbv = GetComponent<PlayerBaseValue>();
            pbv.change_speed(pbv.get_move_speed()/2);
            pbv.change_rota(pbv.get_rota_speed()/2);
        }

        skill_time = Time.time;
        check_get_target = true;
    }
}
