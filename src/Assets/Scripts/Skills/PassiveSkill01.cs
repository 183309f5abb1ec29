/*
 * Applies a chosen passive bonus by scaling values held in PlayerBaseValue at the moment it is
 * learned. Option 1 raises max blood, option 2 trades rotation speed for move speed, and option 3
 * trades max blood for damage.
 */
using UnityEngine;

public class PassiveSkill01 : MonoBehaviour {
    private int passive_skill = 0;

	/// <summary>
	/// Records the choice for any value, but only 1, 2 and 3 change stats. Each call multiplies the
	/// current values, so learning option 1 twice compounds: max blood 100 becomes 120, then 144.
	/// </summary>
	public void learn_passive_skill (int learn_skill) {
        passive_skill = learn_skill;
        if (learn_skill == 1) {
            GetComponent<PlayerBaseValue>().change_max_blood(GetComponent<PlayerBaseValue>().get_max_blood()*1.2);
            GetComponent<PlayerBaseValue>().OnChangeBlood(GetComponent<PlayerBaseValue>().get_blood());
        }
        else if (learn_skill == 2) {
            GetComponent<PlayerBaseValue>().change_speed(GetComponent<PlayerBaseValue>().get_move_speed()*1.15);
            // Move speed rises 15% while rotation speed drops to 60%; for example, speed 10
            // becomes 11.5 and rotation 100 becomes 60.
            GetComponent<PlayerBaseValue>().change_rota(GetComponent<PlayerBaseValue>().get_rota_speed()*0.6);
        }
        else if (learn_skill == 3) {
            GetComponent<PlayerBaseValue>().change_player_damage(GetComponent<PlayerBaseValue>().get_damage()*1.15);
            GetComponent<PlayerBaseValue>().change_max_blood(GetComponent<PlayerBaseValue>().get_max_blood()*0.8);
            // If max blood 100 is cut to 80 while current blood is 95, current exceeds the cap, so
            // a heal command through the Client sets blood to 80.
            if (GetComponent<PlayerBaseValue>().get_max_blood() < GetComponent<PlayerBaseValue>().get_blood()) {
                Client client = GameObject.Find("Client").GetComponent<Client>();
                client.CommandHeal(gameObject, GetComponent<PlayerBaseValue>().get_max_blood());
            }
        }
    }

    public int get_passive_skill(){
        return passive_skill;
    }

    /// <summary>
    /// Sets the stored choice without applying any stat change, unlike learn_passive_skill.
    /// </summary>
    public void change_passive_skill(int _passive_skill) {
        passive_skill = _passive_skill;
    }
}
