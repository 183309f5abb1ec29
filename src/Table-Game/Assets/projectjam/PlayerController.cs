/*
 * Drives a player's rigidbody each physics step. The local player steers toward the mouse point at
 * its own height. Speed grows as the square of a quarter of the distance, capped by
 * PlayerBaseValue's move speed, and the player turns toward the point at the rotation speed. Other
 * players are pulled toward the last position given to changeCurrentPosition. PlayerCollision
 * switches movement and turning off and on through change_move and change_rota.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    private bool check_move;
    private bool check_rota;

    private Vector3 currentPosition;

    public bool isLocalPlayer = false;


    void Start()
    {
        check_move = true;
        check_rota = true;
    }

    void FixedUpdate()
    {
        if (isLocalPlayer)
        {
            player_move();
        }
        else
        {
            if (currentPosition != gameObject.transform.position)
            {
               // Runs 11 MoveTowards steps, each covering 2 * deltaTime of the remaining gap. With
               // a 0.02-second step, each pass moves 4% of what remains, closing about 36% of the
               // gap per tick.
               for(int i = 0; i <= 10; i++)
                {
                    float distance = Vector3.Distance(transform.position, currentPosition);
                    transform.position = Vector3.MoveTowards(transform.position, currentPosition, Time.deltaTime * 2 * distance);
                }
            }
        }


        
    }



    public void changeCurrentPosition(Vector3 p)
    {
        currentPosition = p;
    }


    private void player_move()
    {
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mousePos.y = gameObject.transform.position.y;

        if (check_move)
        {
            float distance = Vector3.Distance(mousePos, gameObject.transform.position);
            // The tests below use this quarter-distance squared. The stop zone is therefore about
            // 12.6 world units. At exactly 40 units away the value is 100, which equals the
            // default move speed, so no branch runs and velocity is left unchanged.
            distance = distance / 4;            

            //距離小於10時停止
            if (Mathf.Pow(distance,2) < 10)
            {
                GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
            }
            else if(Mathf.Pow(distance, 2) < gameObject.GetComponent<PlayerBaseValue>().get_move_speed() )
            {
                // Velocity follows the current facing, not the mouse direction. The slerp below
                // turns the player toward the mouse.
                GetComponent<Rigidbody>().velocity = gameObject.transform.forward * Mathf.Pow(distance, 2);
            }
            else if(Mathf.Pow(distance, 2) > gameObject.GetComponent<PlayerBaseValue>().get_move_speed())
            {
                GetComponent<Rigidbody>().velocity = gameObject.transform.forward * (float)gameObject.GetComponent<PlayerBaseValue>().get_move_speed();
            }
            
        }
        if (check_rota)
        {
            // The slerp factor is rota_speed * deltaTime, for example 8 * 0.02 = 0.16 of the
            // remaining angle per step.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(mousePos - transform.position), (float)gameObject.GetComponent<PlayerBaseValue>().get_rota_speed() * Time.deltaTime);
        }
    }

    public void change_move( bool c)
    {
        check_move = c;

        if (!c)
        {
            // Locking movement also zeroes velocity, so the player halts at once.
            GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
        }

    }

    public void change_rota (bool c)
    {
        check_rota = c;
    }

    /// <summary>
    /// Returns true only when both movement and turning are enabled.
    /// </summary>
    public bool get_MoveRota()
    {
        if ( check_move && check_rota)
        {
            return true;
        }
        return false;
    }

}
