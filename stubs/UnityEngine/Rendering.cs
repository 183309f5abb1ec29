// A plain stand-in for Unity's cameras, lights and renderers: there is no renderer, only their state.
// The screen is 800 x 600 pixels seen from above, one pixel to one world unit. It is not Unity.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The first enabled camera of an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (GameObject g in Engine.Objects())
                {
                    Camera c = g.GetComponent<Camera>();
                    if (c != null && c.enabled && g.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        // The screen centre is under the camera; screen right is +x, screen up is +z.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + p.x - 400, c.y - p.z, c.z + p.y - 300);
        }

        public Ray ViewportPointToRay(Vector3 p)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(p.x * 800, p.y * 600, 0)), transform.forward);
        }
    }

    public class AudioListener : Behaviour { }

    public class Light : Behaviour
    {
        public float intensity = 1;
        public Color color = new Color(1, 1, 1, 1);
    }

    public class Material
    {
        public Color color = new Color(1, 1, 1, 1);
    }

    public class MeshRenderer : Component
    {
        public Material material = new Material();

        internal override Component Clone()
        {
            MeshRenderer r = (MeshRenderer)base.Clone();
            r.material = new Material { color = material.color };
            return r;
        }
    }
}
