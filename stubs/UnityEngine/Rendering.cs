// Stand-in for the Unity engine, written from this game's calls: Camera (main, perspective viewport), Renderer, MeshRenderer, MeshFilter.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox, SolidColor }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = Color.black;
        public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        // Enabled rather than isActiveAndEnabled: while a scene is built, OnEnable has not run yet
        // and scripts already look the camera up.
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Host.FindAll<Camera>(false))
                {
                    if (camera.enabled && camera.gameObject.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }

                return null;
            }
        }

        /// <summary>x and y from 0 to 1 across the view, z the depth in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = local.z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(0.5f + local.x / (2f * halfHeight * aspect), 0.5f + local.y / (2f * halfHeight), local.z);
        }
    }

    public class Renderer : Component
    {
        private MaterialPropertyBlock properties;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        /// <summary>The world box of the primitive shape on this object's MeshFilter.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }

                Vector3 half = PrimitiveSize(filter.primitive) * 0.5f;
                Bounds box = new Bounds(transform.TransformPoint(-half), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    box.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? half.x : -half.x, (i & 2) != 0 ? half.y : -half.y, (i & 4) != 0 ? half.z : -half.z)));
                }

                return box;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(this.properties);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            // A fresh copy, so a clone that shares the field never sees later changes.
            this.properties = new MaterialPropertyBlock();
            this.properties.CopyFrom(properties);
        }

        private static Vector3 PrimitiveSize(PrimitiveType type)
        {
            switch (type)
            {
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    return new Vector3(1f, 2f, 1f);
                default:
                    return Vector3.one;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public PrimitiveType primitive = PrimitiveType.Cube;
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Editor-only drawing: the stand-in never calls OnDrawGizmos*, so nothing here draws.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
