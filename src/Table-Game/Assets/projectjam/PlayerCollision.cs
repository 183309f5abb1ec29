/*
 * Resolves bumps between players for the local player. On touching another "Player", it finds
 * which of this object's first four children is nearest the other player. Only when child 0 is
 * nearest does the bump count as an attack: skills are interrupted, movement and turning are
 * locked, and damage is requested through the other player's PlayerBaseValue. A hit counts as a
 * back hit when child 3 of the other player is nearest this player. On a back hit the damage is
 * 1.5 times larger if that player's passive skill is 1. FixedUpdate then pushes this player
 * backwards for 0.3 seconds and unlocks control.
 */
using UnityEngine;

public class PlayerCollision : MonoBehaviour
{
    private bool isLocalPlayer;
    /// <summary>
    /// True while the knockback runs. back_time holds when it began, and speed is its base speed.
    /// </summary>
    private bool check_attack;
    private float back_time;
    private float speed;

    void Start()
    {
        PlayerController playerController = GetComponent<PlayerController>();

        isLocalPlayer = playerController.isLocalPlayer;
        check_attack = false;
    }

    void FixedUpdate()
    {
        if (!isLocalPlayer)
        {
            return;
        }
        if (check_attack)
        {
            if(Time.time - back_time < 0.3)
            {
                // The backward factor falls from 0.7 to about 0.4 over the 0.3 seconds. At speed
                // 50, velocity starts at 35 and ends near 20.
                GetComponent<Rigidbody>().velocity = -1f * gameObject.transform.forward * speed * (float)(0.7 - (Time.time - back_time));                
            }
            else
            {
                check_attack = false;
                // Both locks set by start_attack are released together here.
                gameObject.GetComponent<PlayerController>().change_move(true);
                gameObject.GetComponent<PlayerController>().change_rota(true);
            }
        }
    }

    void OnCollisionEnter(Collision coll)
    {
        if (!isLocalPlayer)
        {
            return;
        }

        if(coll.gameObject.tag == "Player")
        {
            // 100 is the starting bound. If every child is 100 or more away, the side stays 0 and
            // the bump counts as front.
            float min_front_back = 100;
            int my_side = 0;

            //算出撞到哪個方向
            for (int i = 0; i < 4; i++)
            {
                // The first four children are read as side markers. Child 0 is treated as the
                // front.
                if (Vector3.Distance(gameObject.transform.GetChild(i).gameObject.transform.position, coll.gameObject.transform.position) < min_front_back)
                {
                    min_front_back = Vector3.Distance(gameObject.transform.GetChild(i).gameObject.transform.position, coll.gameObject.transform.position);
                    my_side = i;
                }

            }
            if (my_side == 0)
            {
                gameObject.GetComponent<PlayerSkillController>().interrupt_all_skills();

                start_attack();

                min_front_back = 100;
                int other_side = 0;

                for (int i = 0; i < 4; i++)
                {
                    if (Vector3.Distance(coll.gameObject.transform.GetChild(i).gameObject.transform.position, gameObject.transform.position) < min_front_back)
                    {
                        min_front_back = Vector3.Distance(coll.gameObject.transform.GetChild(i).gameObject.transform.position, gameObject.transform.position);
                        other_side = i;
                    }
                }

                if (other_side == 3)
                {

                    print("back hit");

                    if (coll.gameObject.GetComponent<PassiveSkill01>().get_passive_skill() == 1)
                    {
                        coll.gameObject.GetComponent<PlayerBaseValue>().return_player_blood(
                                           gameObject, gameObject.GetComponent<PlayerBaseValue>().get_damage() * 1.5);
                    }
                    else
                    {
                        coll.gameObject.GetComponent<PlayerBaseValue>().return_player_blood(
                        gameObject, gameObject.GetComponent<PlayerBaseValue>().get_damage());
                    }
                }
                else
                {
                    print("hit");
                    coll.gameObject.GetComponent<PlayerBaseValue>().return_player_blood(
                    gameObject, gameObject.GetComponent<PlayerBaseValue>().get_damage());
                }
            }
        }

    }

    private void start_attack()
    {
        gameObject.GetComponent<PlayerController>().change_move(false);
        gameObject.GetComponent<PlayerController>().change_rota(false);

        // The speed at contact is floored at 50, so a hit taken at speed 20 still recoils at base
        // speed 50.
        speed = GetComponent<Rigidbody>().GetPointVelocity(transform.position).magnitude;

        if (speed < 50)
        {
            speed = 50;
        }

        check_attack = true;

        // FixedUpdate measures the 0.3-second knockback window from this time.
        back_time = Time.time;
    }
}
