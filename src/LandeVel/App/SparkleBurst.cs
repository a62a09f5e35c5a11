/*
 * Plays a short burst of small glowing spheres: Play creates a host object at a world position,
 * Init spawns shards with random directions, distances and phases, and Update moves them outward
 * on an eased path while shrinking them, destroying the host when the time runs out. Shard
 * positions are set in world space from the centre recorded at Init, so the burst stays in place
 * even if its parent moves.
 */
using UnityEngine;

namespace LandeVel.App
{
    /// <summary>Tiny emissive spheres that fly out and shrink.</summary>
    public sealed class SparkleBurst : MonoBehaviour
    {
        private Transform[] _shards;
        private Vector3[] _dirs;
        private float[] _distances;
        private float[] _phases;
        private Vector3 _center;
        private float _radius;
        private float _duration;
        private float _size;
        private float _age;

        public static void Play(Transform parent, Vector3 worldPosition, Color color, int count = 12, float radius = 0.2f, float duration = 0.55f, float size = 0.006f)
        {
            var go = new GameObject("SparkleBurst");
            go.transform.SetParent(parent != null ? parent : null, false);
            go.transform.position = worldPosition;
            var burst = go.AddComponent<SparkleBurst>();
            burst.Init(color, count, radius, duration, size);
        }

        private void Init(Color color, int count, float radius, float duration, float size)
        {
            _center = transform.position;
            _radius = Mathf.Max(0.02f, radius);
            _duration = Mathf.Max(0.1f, duration);
            _size = Mathf.Max(0.002f, size);
            // Shard counts are held to 4 to 32 whatever the caller passes.
            count = Mathf.Clamp(count, 4, 32);
            _shards = new Transform[count];
            _dirs = new Vector3[count];
            _distances = new float[count];
            _phases = new float[count];
            // One glow material is assigned to every shard.
            var mat = MaterialLibrary.Glow(color, 2.4f);

            for (int i = 0; i < count; i++)
            {
                var shard = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                shard.name = "Shard" + i;
                shard.transform.SetParent(transform, false);
                shard.transform.position = _center + Random.insideUnitSphere * 0.012f;
                shard.transform.localScale = Vector3.one * _size;
                var col = shard.GetComponent<Collider>();
                // The primitive's collider is removed so shards take no part in physics.
                if (col != null) Destroy(col);
                shard.GetComponent<Renderer>().material = mat;
                _shards[i] = shard.transform;
                _dirs[i] = Random.onUnitSphere;
                // Each shard travels 55% to 115% of the radius; with radius 0.2 that is 0.11 to
                // 0.23 m.
                _distances[i] = _radius * Random.Range(0.55f, 1.15f);
                _phases[i] = Random.Range(0f, Mathf.PI * 2f);
            }
        }

        private void Update()
        {
            _age += Time.deltaTime;
            float t = Mathf.Clamp01(_age / _duration);
            float ease = Ease.Evaluate(EaseType.OutCubic, t);
            float scale = _size * (1f - t);
            for (int i = 0; i < _shards.Length; i++)
            {
                var shard = _shards[i];
                if (shard == null) continue;
                var dir = _dirs[i];
                // At t = 0.5 the OutCubic ease is 0.875, so a shard with distance 0.2 sits 0.175 m
                // out and about 0.044 m higher.
                shard.position = _center + dir * (_distances[i] * ease) + Vector3.up * (0.05f * ease);
                // The floor keeps the scale above zero on the last frame.
                shard.localScale = Vector3.one * Mathf.Max(0.0001f, scale);
                shard.Rotate(Vector3.up, (60f + i * 3f) * Time.deltaTime, Space.World);
            }
            if (t >= 1f) Destroy(gameObject);
        }
    }
}
