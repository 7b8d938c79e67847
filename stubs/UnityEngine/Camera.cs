// Stand-in for Unity's Camera: nothing is rendered; Camera.main is the first enabled camera on an
// active object tagged "MainCamera"; viewport points are projected through the camera's transform,
// perspective (fieldOfView) or orthographic (orthographicSize), looking along its +z.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineLoop.s_gameObjects)
                {
                    Camera camera = go.tag == "MainCamera" && go.activeInHierarchy ? go.GetComponent<Camera>() : null;
                    if (camera != null && camera.enabled)
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        // Half the view's height at that depth.
        float HalfHeight(float depth)
        {
            return orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = HalfHeight(p.z) * 2f;
            return new Vector3(0.5f + p.x / (h * aspect), 0.5f + p.y / h, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z) * 2f;
            return transform.position + transform.rotation * new Vector3((position.x - 0.5f) * h * aspect, (position.y - 0.5f) * h, position.z);
        }
    }
}
