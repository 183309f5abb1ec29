/*
 * Reports this object's removal to the Client, then destroys the local copy.
 */
using UnityEngine;

public class Destroy : MonoBehaviour
{

    public void cmdOnDestroy()
    {
        Client client = GameObject.Find("Client").GetComponent<Client>();
        client.CommandDestroyEnergy(gameObject);

        Destroy(gameObject);
    }
}
