/*
 * Keeps a stealth state for up to 10 seconds after start_skill records the start time and current
 * blood. On each physics step it hides the "Skin" and "Health" children on non-local copies of the
 * player. After 10 seconds it shows them again, and it cancels early through the Client when blood
 * falls below the last recorded value.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Skill09_Stealth : MonoBehaviour {
    private bool check_use_skill;
    private float skill_time;
    /// <summary>
    /// Blood seen on the previous step; any drop below it counts as taking damage and breaks
    /// stealth.
    /// </summary>
    private double player_blood;

    void Start() {
        check_use_skill = false;
    }

    void FixedUpdate () {
        if (check_use_skill) {

            if(!GetComponent<PlayerController>().isLocalPlayer){
                // The owner's own copy is never hidden here; isVisible(false) also sets
                // check_use_skill to true, keeping the effect running.
                isVisible(false);
            }

            if (Time.time - skill_time > 10) {
                // isVisible(true) shows the children again and clears check_use_skill, which ends
                // the effect.
                isVisible(true);
            }

            if (player_blood > GetComponent<PlayerBaseValue>().get_blood()){
                // This check also runs on the step the timer ends; interrupt_skill then sends
                // nothing because check_use_skill is already false.
                interrupt_skill();
            }
            player_blood = GetComponent<PlayerBaseValue>().get_blood();
        }
    }

    public void start_skill () {
        player_blood = GetComponent<PlayerBaseValue>().get_blood();
        skill_time = Time.time;
        check_use_skill = true;
    }
        
    public void interrupt_skill () {
        if (check_use_skill) {
            Client client = GameObject.Find("Client").GetComponent<Client>();
            // The stop command is only sent while stealth is active, so repeated interrupts send
            // it once.
            client.CommandStopStealth();
        }
        check_use_skill = false;
    }

    public void isVisible (bool t){
        // The visibility flag doubles as the active flag: hidden means still active, visible means
        // finished.
        check_use_skill = !t;
        transform.FindChild("Skin").gameObject.SetActive(t);
        transform.FindChild("Health").gameObject.SetActive(t);
    }

}
