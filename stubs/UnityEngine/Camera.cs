// Stand-in for the Unity engine: orthographic Camera, Physics2D point queries, Collider/Collider2D, Ray.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>
        /// Always maps as an orthographic camera with no rotation; Unity also applies the camera's
        /// rotation and, for a perspective camera, its projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3(c.x + (p.x / Screen.width * 2f - 1f) * w, c.y + (p.y / Screen.height * 2f - 1f) * h, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize, w = h * aspect;
            return new Vector3(((p.x - c.x) / w + 1f) / 2f * Screen.width, ((p.y - c.y) / h + 1f) / 2f * Screen.height, p.z - c.z);
        }

        /// <summary>
        /// The ray always starts at the camera's own z and runs along +z, unlike Unity, whose ray
        /// starts on the near clip plane and follows the camera's rotation and projection.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(pos.x, pos.y, 0f)), new Vector3(0f, 0f, 1f));
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
    }

    // A 3D collider is taken as the plane z = its position's z.
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float z = transform.position.z;
            if (!enabled || ray.direction.z == 0f) return false;
            float t = (z - ray.origin.z) / ray.direction.z;
            if (t < 0f || t > maxDistance) return false;
            hitInfo.point = new Vector3(ray.origin.x + ray.direction.x * t, ray.origin.y + ray.direction.y * t, z);
            return true;
        }
    }

    public class Collider2D : Behaviour { }

    public static class Physics2D
    {
        // Colliders at a world point: each active object with an enabled Collider2D, or a placeholder with a
        // shown sprite, is a box of its sprite's size times its scale around its position.
        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            var hits = new List<GameObject>();
            foreach (GameObject go in EngineLoop.sceneObjects(true))
            {
                Collider2D col = null;
                SpriteRenderer sr = null;
                foreach (Component c in go.mComponents)
                {
                    if (c is Collider2D && ((Collider2D)c).enabled) col = (Collider2D)c;
                    if (c is SpriteRenderer) sr = (SpriteRenderer)c;
                }
                bool hasSprite = sr != null && sr.sprite != null;
                if (col == null && !(go.mPlaceholder && hasSprite && sr.enabled)) continue;
                Vector3 size = hasSprite ? sr.sprite.bounds.size : new Vector3(1f, 1f, 0f);
                Vector3 s = go.transform.lossyScale, p = go.transform.position;
                if (System.Math.Abs(point.x - p.x) <= System.Math.Abs(size.x * s.x) / 2f && System.Math.Abs(point.y - p.y) <= System.Math.Abs(size.y * s.y) / 2f)
                    hits.Add(go);
            }
            var result = new Collider2D[hits.Count];
            for (int i = 0; i < hits.Count; i++) result[i] = hits[i].GetComponent<Collider2D>();
            return result;
        }
    }
}
