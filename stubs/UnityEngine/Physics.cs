// Stand-in for Unity's colliders and ParticleSystem: they keep their state; nothing is simulated.
namespace UnityEngine
{
    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        [field: SerializeField] public float startSize { get; set; } = 1f;

        [field: SerializeField] public float startSpeed { get; set; } = 5f;
    }
}
