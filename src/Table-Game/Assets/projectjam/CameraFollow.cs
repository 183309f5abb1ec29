/*
 * Keeps a top-down camera over its player. At start it detaches from the player object it was
 * placed under, then each frame copies the player's x and z at a fixed height of 60. Only the
 * local player's copy survives; any other copy destroys itself. While following, it casts a ray
 * through the screen centre and fades an object tagged "Jungle" to 0.1 alpha while that object is
 * hit, restoring full alpha when the ray hits something else. When the player object is gone, the
 * local copy enables the scene's "Server Camera" and its listener, then destroys itself.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour {
    private GameObject player;
    private bool isLocalPlayer;

    private Color hit_color;

    private GameObject jungle;
    private bool isInJumgle = false;

    // Use this for initialization
    void Start () {
        player = gameObject.transform.parent.gameObject;
        isLocalPlayer = player.GetComponent<PlayerController>().isLocalPlayer;

        
        // After unparenting, the player reference cached above is the only link used to follow.
        gameObject.transform.parent = null;

        gameObject.transform.rotation = Quaternion.Euler(90, 0, 0);

    }
    // Update is called once per frame
    void Update () {
        if (!isLocalPlayer)
        {
            Destroy(gameObject);
        }
        if (player != null)
        {
            Vector3 camera_position = player.transform.position;

            camera_position.y = 60f;
            gameObject.transform.position = camera_position;

            if (isLocalPlayer)
                getCameraObject();
        }
        else
        {
            if (isLocalPlayer)
            {
                GameObject server_Camera = GameObject.Find("Server Camera");
                server_Camera.transform.GetComponent<Camera>().enabled = true;
                server_Camera.transform.GetComponent<AudioListener>().enabled = true;
            }
            Destroy(gameObject);
        }
    }

    void getCameraObject()
    {
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));

                RaycastHit hit;

                // casts the ray and get the first game object hit
                if (Physics.Raycast(ray, out hit))
                {
                    if (!isInJumgle && hit.transform.gameObject.tag == "Jungle")
                    {
                        print("Jungle in" );
                        isInJumgle = true;
                        jungle = hit.transform.gameObject;
                        // The colour is saved so that the exit branch can restore the same r, g
                        // and b with alpha 1.
                        hit_color = jungle.GetComponent<MeshRenderer>().material.color;
                        jungle.GetComponent<MeshRenderer>().material.color = new Color(hit_color.r, hit_color.g, hit_color.b, 0.1f);
                    }
                    else if(hit.transform.gameObject != jungle && isInJumgle)
                    {
                        print("Jungle out");
                        isInJumgle = false;
                        jungle.GetComponent<MeshRenderer>().material.color = new Color(hit_color.r, hit_color.g, hit_color.b, 1f);

                    }
                    Debug.DrawLine(Camera.main.transform.position, hit.transform.position, Color.red, 0.1f);
    }
    }

}
