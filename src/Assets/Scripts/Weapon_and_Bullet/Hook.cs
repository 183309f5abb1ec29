/*
 * Drives the hook projectile fired by Skill02_Hook. Start records the owning player from the
 * parent it was spawned under and then detaches, and Update destroys it after 0.5 seconds. On
 * trigger contact, a hit player is pulled toward the owner and takes the owner's damage, while a
 * hit map object pulls the owner toward the hook. The hook is destroyed in both cases.
 */
using UnityEngine;

public class Hook : MonoBehaviour {
    private float exist_time;
    private GameObject pc;
    void Start() {
        exist_time = Time.time;
        pc = gameObject.transform.parent.gameObject;
        gameObject.transform.parent = null;
    }

    void Update() {
        if (Time.time - exist_time > 0.5) {
            Destroy(gameObject);
        }
    }

    void OnTriggerEnter(Collider coll) {
        // Contacts are ignored until Start has detached the hook, and whenever they involve the
        // owner.
        if (gameObject.transform.parent == null && coll.gameObject != pc) {
            if (coll.tag == "Player") {
                // Only the hit player's own client applies the pull and damage, but the hook is
                // destroyed either way.
                if(coll.GetComponent<PlayerController>().isLocalPlayer){
                    coll.gameObject.GetComponent<Skill02_Hook>().return_target(pc);
                    coll.gameObject.GetComponent<PlayerBaseValue>().return_player_blood(pc, pc.gameObject.GetComponent<PlayerBaseValue>().get_damage());
                }
                Destroy(gameObject);
            }
            else if (coll.tag == "Map Object") {
                if(pc.GetComponent<PlayerController>().isLocalPlayer){
                    // The owner's client passes the hook itself, whose position return_target
                    // copies before the Destroy below.
                    pc.gameObject.GetComponent<Skill02_Hook>().return_target(gameObject);
                }
                Destroy(gameObject);   
            }
        }
    }
}
