/*
 * Implements a damage-over-time effect in two halves. On the caster, start_skill collects other
 * "Player"-tagged objects within 100 units and 60 degrees of its facing and sends them to the
 * Client. On a hit player, return_target tints the health bar red and starts a 6-second effect.
 * While it lasts, FixedUpdate removes 2% of max blood about once per second on that player's local
 * copy, reports the new value, and restores the bar colour when time runs out.
 */
using UnityEngine;
using System.Collections.Generic;

public class Skill07_Bleed : MonoBehaviour {
    private bool check_get_target;
    private float skill_time;
    /// <summary>
    /// Time of the last damage tick; return_target resets it so the first tick comes one second
    /// after the hit.
    /// </summary>
    private float skillUpdate;
    private float skillUpdateRate = 1f;

    void Start () {
        check_get_target = false;
    }

    void FixedUpdate () {
        if (check_get_target) {
            if (Time.time - skillUpdate > skillUpdateRate)
            {
                skillUpdate = Time.time;
                // Only the owning client subtracts blood, then sends the new value through
                // CommandHeal.
                if (GetComponent<PlayerController>().isLocalPlayer) {
                    PlayerBaseValue pbv = GetComponent<PlayerBaseValue>();
                    // With max blood 100 each tick removes 2, so over the 6-second effect the
                    // player loses about 10 to 12 blood.
                    pbv.OnChangeBlood(pbv.get_blood() - pbv.get_max_blood()*0.02f);
                    Client client = GameObject.Find("Client").GetComponent<Client>();
                    client.CommandHeal(gameObject, pbv.get_blood());
                }
            }

            if (Time.time - skill_time > 6) {
                // The colour (0,1,1) is the bar's normal cyan, also set by interrupt_skill and by
                // the slow skill.
                gameObject.transform.FindChild("Health/Background/Foreground").gameObject.GetComponent<UnityEngine.UI.Image>().color = new Color(0f,1f,1f,1f);
                check_get_target = false;
            }
        }
    }

    public void start_skill () {
        GameObject[] player_list = GameObject.FindGameObjectsWithTag("Player");
        List<GameObject> target_list = new List<GameObject>();
        
        foreach (GameObject player in player_list) {
            // The caster is skipped so it cannot target itself.
            if (player == gameObject) {
                continue;
            }

            Vector3 distance = player.transform.position - transform.position;
            float magnitude = distance.magnitude;
            if (magnitude < 100) {
                // This is the angle between the caster's facing and the direction to the other
                // player; under 60 means inside a 120-degree cone ahead.
                float angle = Vector3.Angle(distance, transform.forward);
                if (Mathf.Abs(angle)<60) {
                    print(player);
                    target_list.Add(player);
                }
            }
        }
        Client client = GameObject.Find("Client").GetComponent<Client>();
        client.CommandSkillBleed(target_list);
    }
        
    public void interrupt_skill () {
        if (check_get_target) {
            gameObject.transform.FindChild("Health/Background/Foreground").gameObject.GetComponent<UnityEngine.UI.Image>().color = new Color(0f,1f,1f,1f);
        }
        check_get_target = false;
    }

    public void return_target() {
        Transform blood_bar = gameObject.transform.FindChild("Health/Background/Foreground");
        // Calling this again while active restarts both timers, extending the effect rather than
        // stacking it.
        blood_bar.gameObject.GetComponent<UnityEngine.UI.Image>().color = new Color(1f,0f,0f,1f);
        skillUpdate = Time.time;
        skill_time = Time.time;
        check_get_target = true;
    }
}
