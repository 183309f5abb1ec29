/*
 * Turns local keyboard and mouse input into skill casts. Each Update first reads the number keys
 * 1–4 to pick a slot and highlight it on the HUD. Then, on a left click that is not over UI, it
 * asks PlayerBaseValue.skill_ability for the skill id in the chosen slot and dispatches on that
 * id. Dash, bleed and slow start a local effect component, while hook and stealth only send a
 * command through the scene's "Client" object; smoke does both. interrupt_all_skills lets other
 * code, such as the hook pull, cancel the movement skills on this player.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.EventSystems;

public class PlayerSkillController : MonoBehaviour {
    /// <summary>
    /// Selected skill slot, 1 to 4; it starts at 1 and only click_skill_button changes it.
    /// </summary>
    private int use_skill;

    void Start() {
        use_skill = 1;
    }

    void Update () {
        // Selection runs before casting, so pressing a number key and clicking in the same frame
        // casts from the new slot.
        switch_skill();
        player_use_which_skill();
    }
        
    void switch_skill() {
        // Because of the else-if chain, only the lowest-numbered key pressed in a frame counts:
        // pressing 2 and 3 together selects slot 2.
        if (Input.GetKeyDown(KeyCode.Alpha1)) {
            click_skill_button(1);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha2)) {
            click_skill_button(2);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha3)) {
            click_skill_button(3);
        }
        else if (Input.GetKeyDown(KeyCode.Alpha4)) {
            click_skill_button(4);
        }
    }

    /// <summary>
    /// Public so it can also act as a HUD button handler; it stores the slot, clears all four
    /// Select markers and then re-enables the one for this slot.
    /// </summary>
    public void click_skill_button(int skill) {
        use_skill = skill;
        Transform canvas = transform.FindChild("Player HUD Canvas");
        canvas.FindChild("Skill Panel/Skill01/Select").gameObject.SetActive(false);
        canvas.FindChild("Skill Panel/Skill02/Select").gameObject.SetActive(false);
        canvas.FindChild("Skill Panel/Skill03/Select").gameObject.SetActive(false);
        canvas.FindChild("Skill Panel/Skill04/Select").gameObject.SetActive(false); 
        // The path is built by concatenation, so skill 3 gives "Skill Panel/Skill03/Select"; only
        // 1 to 4 match the four markers cleared above.
        canvas.FindChild("Skill Panel/Skill0" + skill + "/Select").gameObject.SetActive(true);
        print("Now Skill : " + use_skill);
    }

    void player_use_which_skill() {
        // IsPointerOverGameObject filters out clicks that land on UI such as the skill buttons, so
        // clicking a button does not also cast.
        if (Input.GetMouseButtonDown(0) && !EventSystem.current.IsPointerOverGameObject()){
            // Casting is only allowed when PlayerController.get_MoveRota() returns true.
            if (gameObject.GetComponent<PlayerController>().get_MoveRota()) {
                // The slot is mapped to a skill id. Ids 1–3 use energy index 0, 7–9 use index 1,
                // 13–15 use index 2 and 16–18 use index 3; any other id falls through and does
                // nothing.
                switch(gameObject.GetComponent<PlayerBaseValue>().skill_ability(use_skill)) {
                    // Skill 1
                    case 1:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(0)>=100) {
                            ;
                        }
                        GetComponent<PlayerBaseValue>().add_skill_enegy(0, 0);
                        // Dash runs entirely on this client through Skill01_Dash.
                        gameObject.GetComponent<Skill01_Dash>().start_skill();
                        break;
                    // Skill 2
                    case 2:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(0)>=100) {
                            ;
                        }

                        // Hook casting is only sent to the Client object; no local hook component
                        // is started here.
                        Client client = GameObject.Find("Client").GetComponent<Client>();
                        client.CommandSkillHook(gameObject.transform.position, gameObject.transform.rotation);
                        GetComponent<PlayerBaseValue>().add_skill_enegy(0, 0);
                        break;
                    // Skill 3
                    case 3:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(0)>=100) {
                            ;
                        }

                        // Smoke is sent to the Client with the current position and also starts
                        // the local Skill03_Smoke movement.
                        Client client2 = GameObject.Find("Client").GetComponent<Client>();
                        client2.CommandSkillSmoke(gameObject.transform.position);
                        GetComponent<PlayerBaseValue>().add_skill_enegy(0, 0);
                        gameObject.GetComponent<Skill03_Smoke>().start_skill();
                        break;
                    case 7:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(1)>=100) {
                            ;
                        }
                        GetComponent<PlayerBaseValue>().add_skill_enegy(1, 0);
                        // Skill07_Bleed.start_skill picks its targets itself and forwards them to
                        // the Client.
                        gameObject.GetComponent<Skill07_Bleed>().start_skill();
                        break;
                    case 8:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(1)>=100) {
                            ;
                        }
                        GetComponent<PlayerBaseValue>().add_skill_enegy(1, 0);
                        // Skill08_Slow likewise chooses its own targets and sends them.
                        gameObject.GetComponent<Skill08_Slow>().start_skill();
                        break;
                    case 9:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(1)>=100) {
                            ;
                        }
                        GetComponent<PlayerBaseValue>().add_skill_enegy(1, 0);
                        Client client4 = GameObject.Find("Client").GetComponent<Client>();
                        // Stealth goes through the Client only; Skill09_Stealth is not started
                        // from here.
                        client4.CommandSkillStealth();
                        break;
                    // Ids 13 to 18 only call add_skill_enegy for their group and start no effect.
                    case 13:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(2)>=100) {
                            ;
                        }
                        GetComponent<PlayerBaseValue>().add_skill_enegy(2, 0);
                        break;
                    case 14:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(2)>=100) {
                            ;
                        }
                        GetComponent<PlayerBaseValue>().add_skill_enegy(2, 0);
                        break;
                    case 15:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(2)>=100) {
                            ;
                        }
                        GetComponent<PlayerBaseValue>().add_skill_enegy(2, 0);
                        break;
                    case 16:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(3)>=100) {
                            ;
                        }
                        GetComponent<PlayerBaseValue>().add_skill_enegy(3, 0);
                        break;
                    case 17:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(3)>=100) {
                            ;
                        }
                        GetComponent<PlayerBaseValue>().add_skill_enegy(3, 0);
                        break;
                    case 18:
                        if (GetComponent<PlayerBaseValue>().get_skill_enegy(3)>=100) {
                            ;
                        }
                        GetComponent<PlayerBaseValue>().add_skill_enegy(3, 0);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Cancels dash, hook, smoke and stealth on this player, leaving bleed and slow running. Each
    /// GetComponent result is used directly, so all four components must be present.
    /// </summary>
    public void interrupt_all_skills() {
        GetComponent<Skill01_Dash>().interrupt_skill();
        GetComponent<Skill02_Hook>().interrupt_skill();
        GetComponent<Skill03_Smoke>().interrupt_skill();
        GetComponent<Skill09_Stealth>().interrupt_skill();
    }
}
