/*
 * While a collider stays inside this trigger, any energy node of any colour tag is removed through
 * its Destroy component, which also notifies the Client. Objects tagged "Hook" are destroyed
 * locally, without any Client call.
 */
using UnityEngine;

public class MapObjectCollision : MonoBehaviour
{  
    void OnTriggerStay(Collider coll)
    {
        if (   coll.gameObject.tag == "EnergyNode" ||
                coll.gameObject.tag == "RedNode" ||
                coll.gameObject.tag == "OrangeNode" ||
                coll.gameObject.tag == "YellowNode" ||
                coll.gameObject.tag == "GreenNode" ||
                coll.gameObject.tag == "BlueNode" ||
                coll.gameObject.tag == "PurpleNode" ||
                coll.gameObject.tag == "BlackNode")
        {
            coll.gameObject.GetComponent<Destroy>().cmdOnDestroy();
        }

        if (coll.gameObject.tag == "Hook")
        {
            Destroy(coll.gameObject);
        }    
    }
}
