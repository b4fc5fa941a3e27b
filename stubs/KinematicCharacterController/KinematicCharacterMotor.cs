// Stand-in for Kinematic Character Controller: the character motor. Each physics step (after the FixedUpdate pass)
// it asks its ICharacterController for rotation and velocity, moves its capsule against the solid colliders
// (sliding along what it hits), probes for ground below and snaps to it, and calls the other callbacks in the
// order BeforeCharacterUpdate, (overlaps) OnDiscreteCollisionDetected, (ground) OnGroundHit, PostGroundingUpdate,
// UpdateRotation, UpdateVelocity, (hits) ProcessHitStabilityReport + OnMovementHit, AfterCharacterUpdate.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace KinematicCharacterController
{
    [RequireComponent(typeof(CapsuleCollider))]
    public class KinematicCharacterMotor : MonoBehaviour
    {
        /// The gap kept between the capsule and what it touches.
        const float CollisionOffset = 0.01f;
        const int MaxMovementIterations = 5;
        const float MaxStableSlopeAngle = 60f;

        /// How high a ledge the character walks up onto, and how far down it follows the ground.
        public float MaxStepHeight = 0.5f;

        [System.NonSerialized] public ICharacterController CharacterController;

        public CapsuleCollider Capsule { get; private set; }
        public CharacterGroundingReport GroundingStatus { get; private set; }
        public CharacterGroundingReport LastGroundingStatus { get; private set; }
        public Vector3 TransientPosition { get; private set; }
        public Quaternion TransientRotation { get; private set; } = Quaternion.identity;
        public Vector3 BaseVelocity { get; private set; }
        public Vector3 CharacterUp => TransientRotation * Vector3.up;
        public Vector3 CharacterForward => TransientRotation * Vector3.forward;

        float capsuleRadius = 0.5f, capsuleHeight = 2f, capsuleYOffset = 1f;
        bool solveGrounding = true;
        float mustUngroundTime;
        bool written;
        Vector3 writtenPosition;
        Quaternion writtenRotation;

        struct Hit
        {
            internal Collider collider;
            internal Vector3 normal, point;
            internal float distance;
        }

        void Awake()
        {
            Capsule = GetComponent<CapsuleCollider>();
            Capsule.movedByStandIn = true;
            SetCapsuleDimensions(capsuleRadius, capsuleHeight, capsuleYOffset);
            TransientPosition = transform.position;
            TransientRotation = transform.rotation;
            KinematicCharacterSystem.Hook();
        }

        void OnEnable() => KinematicCharacterSystem.motors.Add(this);
        void OnDisable() => KinematicCharacterSystem.motors.RemoveAll(m => ReferenceEquals(m, this));

        public void SetCapsuleDimensions(float radius, float height, float yOffset)
        {
            capsuleRadius = radius;
            capsuleHeight = Mathf.Max(height, radius * 2f);
            capsuleYOffset = yOffset;
            Capsule.radius = capsuleRadius;
            Capsule.height = capsuleHeight;
            Capsule.center = new Vector3(0f, capsuleYOffset, 0f);
        }

        public void SetPosition(Vector3 position, bool bypassInterpolation = true)
        {
            TransientPosition = position;
            transform.position = position;
            writtenPosition = transform.position;
            writtenRotation = transform.rotation;
            written = true;
        }

        public void SetRotation(Quaternion rotation, bool bypassInterpolation = true)
        {
            TransientRotation = rotation;
            transform.rotation = rotation;
            writtenPosition = transform.position;
            writtenRotation = transform.rotation;
            written = true;
        }

        /// Skips ground probing for the given time, so that the character can leave the ground.
        public void ForceUnground(float time = 0.1f) => mustUngroundTime = time;

        public void SetGroundSolvingActivation(bool stabilitySolvingActive) => solveGrounding = stabilitySolvingActive;

        /// The direction along the surface that keeps the given direction's heading relative to the character's up.
        public Vector3 GetDirectionTangentToSurface(Vector3 direction, Vector3 surfaceNormal)
        {
            Vector3 directionRight = Vector3.Cross(direction, CharacterUp);
            return Vector3.Cross(surfaceNormal, directionRight).normalized;
        }

        /// Colliders on the layers overlapping the capsule placed at the pose, into the array; returns their count.
        public int CharacterOverlap(Vector3 position, Quaternion rotation, Collider[] overlappedColliders, int layers,
            QueryTriggerInteraction triggerInteraction, float inflate = 0f)
        {
            return Fill(overlappedColliders, PhysicsWorld.Query(layers, triggerInteraction)
                .Where(c => !ReferenceEquals(c, Capsule) && Overlaps(c, position, rotation, inflate)));
        }

        /// Solid colliders the character collides with overlapping the capsule placed at the pose; returns their count.
        public int CharacterCollisionsOverlap(Vector3 position, Quaternion rotation, Collider[] overlappedColliders, float inflate = 0f)
        {
            return Fill(overlappedColliders, Solids().Where(c => Overlaps(c, position, rotation, inflate)));
        }

        static int Fill(Collider[] into, IEnumerable<Collider> found)
        {
            int count = 0;
            foreach (Collider c in found)
            {
                if (count >= into.Length) break;
                into[count++] = c;
            }
            for (int i = count; i < into.Length; i++) into[i] = null;
            return count;
        }

        // ---- the update ----

        internal void Simulate(float deltaTime)
        {
            if (CharacterController == null) return;
            if (!written || transform.position != writtenPosition) TransientPosition = transform.position;
            if (!written || transform.rotation != writtenRotation) TransientRotation = transform.rotation;

            CharacterController.BeforeCharacterUpdate(deltaTime);

            // Ride along with a mover the character stands on.
            if (GroundingStatus.IsStableOnGround && GroundingStatus.GroundCollider != null)
            {
                PhysicsMover mover = GroundingStatus.GroundCollider.GetComponentInParent<PhysicsMover>();
                if (mover != null && mover.moved) TransientPosition = mover.Carry(TransientPosition);
            }

            Depenetrate();

            LastGroundingStatus = GroundingStatus;
            ProbeGround(deltaTime);
            CharacterController.PostGroundingUpdate(deltaTime);

            Quaternion rotation = TransientRotation;
            CharacterController.UpdateRotation(ref rotation, deltaTime);
            TransientRotation = rotation;

            Vector3 velocity = BaseVelocity;
            CharacterController.UpdateVelocity(ref velocity, deltaTime);
            BaseVelocity = Move(velocity, deltaTime);

            CharacterController.AfterCharacterUpdate(deltaTime);

            transform.SetPositionAndRotation(TransientPosition, TransientRotation);
            writtenPosition = transform.position;
            writtenRotation = transform.rotation;
            written = true;
        }

        void Depenetrate()
        {
            for (int iteration = 0; iteration < 3; iteration++)
            {
                bool pushed = false;
                foreach (Collider c in Solids())
                {
                    Capsule.Segment(TransientPosition, TransientRotation, out Vector3 a, out Vector3 b, out float r);
                    float d = Distance(c, a, b, out Vector3 onSegment, out Vector3 onCollider);
                    if (d >= r - 1e-4f) continue;
                    CharacterController.OnDiscreteCollisionDetected(c);
                    Vector3 away = d > 1e-5f ? (onSegment - onCollider) / d : CharacterUp;
                    TransientPosition += away * (r - d + CollisionOffset);
                    pushed = true;
                }
                if (!pushed) break;
            }
        }

        void ProbeGround(float deltaTime)
        {
            var report = new CharacterGroundingReport();
            if (mustUngroundTime > 0f) mustUngroundTime -= deltaTime;
            else if (solveGrounding)
            {
                // On the ground the probe reaches down a step, to follow the ground; in the air only to touching.
                float reach = (LastGroundingStatus.IsStableOnGround ? MaxStepHeight : 0f) + CollisionOffset * 2f;
                if (Sweep(TransientPosition, -CharacterUp, reach, out Hit hit))
                {
                    var stability = new HitStabilityReport { IsStable = Stable(hit, TransientPosition, out Vector3 groundNormal) };
                    CharacterController.ProcessHitStabilityReport(hit.collider, hit.normal, hit.point, TransientPosition, TransientRotation, ref stability);
                    report.FoundAnyGround = true;
                    report.IsStableOnGround = stability.IsStable;
                    report.GroundNormal = report.InnerGroundNormal = stability.IsStable ? groundNormal : hit.normal;
                    report.GroundCollider = hit.collider;
                    CharacterController.OnGroundHit(hit.collider, hit.normal, hit.point, ref stability);
                    if (report.IsStableOnGround) TransientPosition -= CharacterUp * (hit.distance - CollisionOffset);
                }
            }
            GroundingStatus = report;
        }

        Vector3 Move(Vector3 velocity, float deltaTime)
        {
            Vector3 remaining = velocity * deltaTime;
            for (int iteration = 0; iteration < MaxMovementIterations && remaining.sqrMagnitude > 1e-12f; iteration++)
            {
                float length = remaining.magnitude;
                Vector3 direction = remaining / length;
                if (!Sweep(TransientPosition, direction, length + CollisionOffset, out Hit hit) || hit.distance - CollisionOffset >= length)
                {
                    TransientPosition += remaining;
                    break;
                }
                float travel = Mathf.Max(0f, hit.distance - CollisionOffset);
                TransientPosition += direction * travel;
                remaining = direction * (length - travel);

                var stability = new HitStabilityReport { IsStable = Stable(hit, TransientPosition, out _) };
                CharacterController.ProcessHitStabilityReport(hit.collider, hit.normal, hit.point, TransientPosition, TransientRotation, ref stability);
                CharacterController.OnMovementHit(hit.collider, hit.normal, hit.point, ref stability);

                // A wall met on the ground blocks only sideways: the character does not climb it.
                Vector3 obstruction = hit.normal;
                if (GroundingStatus.IsStableOnGround && !stability.IsStable)
                {
                    Vector3 flat = Vector3.ProjectOnPlane(obstruction, CharacterUp);
                    if (flat.sqrMagnitude > 1e-8f) obstruction = flat.normalized;
                }
                remaining = Vector3.ProjectOnPlane(remaining, obstruction);
                if (Vector3.Dot(velocity, obstruction) < 0f) velocity = Vector3.ProjectOnPlane(velocity, obstruction);
            }
            return velocity;
        }

        // ---- geometry ----

        /// The solid colliders the character collides with (not its own, nor its children's).
        IEnumerable<Collider> Solids()
            => KinematicCharacterSystem.Colliders().Where(c => c.Live && !c.isTrigger && !c.transform.IsChildOf(transform)
                                                               && (CharacterController == null || CharacterController.IsColliderValidForCollisions(c)));

        bool Overlaps(Collider c, Vector3 position, Quaternion rotation, float inflate)
        {
            Capsule.Segment(position, rotation, out Vector3 a, out Vector3 b, out float r);
            return Distance(c, a, b, out _, out _) < r + inflate - 1e-4f;
        }

        /// The distance between the segment and the collider's shape, with the nearest points of each.
        static float Distance(Collider c, Vector3 a, Vector3 b, out Vector3 onSegment, out Vector3 onCollider)
        {
            // Alternate projections between the two convex sets converge on their nearest points.
            onSegment = (a + b) * 0.5f;
            onCollider = c.ClosestPoint(onSegment);
            for (int i = 0; i < 8; i++)
            {
                Vector3 next = CapsuleCollider.ClosestOnSegment(a, b, onCollider);
                Vector3 nextOnCollider = c.ClosestPoint(next);
                bool settled = (next - onSegment).sqrMagnitude < 1e-12f;
                onSegment = next;
                onCollider = nextOnCollider;
                if (settled) break;
            }
            return (onSegment - onCollider).magnitude;
        }

        /// Moves the capsule from the position along the direction up to the distance; the first solid collider it
        /// touches, with the distance travelled to it, the contact point and the contact normal.
        bool Sweep(Vector3 position, Vector3 direction, float distance, out Hit hit)
        {
            hit = default;
            hit.distance = float.MaxValue;
            Capsule.Segment(position, TransientRotation, out Vector3 a, out Vector3 b, out float r);
            Bounds swept = new Bounds(a, Vector3.zero);
            swept.Encapsulate(b);
            swept.Encapsulate(a + direction * distance);
            swept.Encapsulate(b + direction * distance);
            swept.extents += Vector3.one * (r + CollisionOffset);

            int samples = Mathf.Max(1, Mathf.CeilToInt(distance / Mathf.Max(r * 0.5f, 0.01f)));
            foreach (Collider c in Solids())
            {
                if (!c.bounds.Intersects(swept)) continue;
                // Already touching: a hit at once only when moving into it.
                float start = Distance(c, a, b, out Vector3 s0, out Vector3 c0);
                if (start <= r + 1e-4f)
                {
                    if (start > 1e-5f && Vector3.Dot(direction, s0 - c0) < 0f && 0f < hit.distance)
                        hit = new Hit { collider = c, distance = 0f };
                    continue;
                }
                float before = 0f;
                for (int i = 1; i <= samples; i++)
                {
                    float t = distance * i / samples;
                    if (Distance(c, a + direction * t, b + direction * t, out _, out _) > r + 1e-4f)
                    {
                        before = t;
                        continue;
                    }
                    float lo = before, hi = t;
                    for (int k = 0; k < 12; k++)
                    {
                        float mid = (lo + hi) * 0.5f;
                        if (Distance(c, a + direction * mid, b + direction * mid, out _, out _) > r + 1e-4f) lo = mid; else hi = mid;
                    }
                    if (lo < hit.distance) hit = new Hit { collider = c, distance = lo };
                    break;
                }
            }
            if (hit.collider == null) return false;

            Vector3 shift = direction * hit.distance;
            Distance(hit.collider, a + shift, b + shift, out Vector3 onSegment, out Vector3 onCollider);
            Vector3 normal = onSegment - onCollider;
            hit.normal = normal.sqrMagnitude > 1e-12f ? normal.normalized : -direction;
            hit.point = onCollider;
            return true;
        }

        /// Whether a hit can be stood on: its contact normal is within the stable slope, or it is the edge or top of
        /// a surface within the slope, no higher above the capsule's bottom than a step.
        bool Stable(Hit hit, Vector3 position, out Vector3 groundNormal)
        {
            Vector3 up = CharacterUp;
            groundNormal = hit.normal;
            if (Vector3.Angle(up, hit.normal) <= MaxStableSlopeAngle) return true;
            Vector3 above = hit.point + up * 0.01f;
            Vector3 surface = above - hit.collider.ClosestPoint(above);
            if (surface.sqrMagnitude < 1e-10f || Vector3.Angle(up, surface) > MaxStableSlopeAngle) return false;
            Capsule.Segment(position, TransientRotation, out Vector3 a, out Vector3 b, out float r);
            Vector3 bottom = Vector3.Dot(a - b, up) < 0f ? a - up * r : b - up * r;
            if (Vector3.Dot(hit.point - bottom, up) > MaxStepHeight) return false;
            groundNormal = surface.normalized;
            return true;
        }
    }

    /// Runs the movers, then the motors, at the start of each physics step.
    internal static class KinematicCharacterSystem
    {
        internal static readonly List<KinematicCharacterMotor> motors = new List<KinematicCharacterMotor>();
        internal static readonly List<PhysicsMover> movers = new List<PhysicsMover>();
        static Collider[] colliders;
        static bool hooked;

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            PhysicsWorld.Hook();
            PhysicsWorld.Simulating += Simulate;
            StandIn.Host.Resetting += () => { motors.Clear(); movers.Clear(); colliders = null; };
        }

        internal static IEnumerable<Collider> Colliders() => colliders ?? PhysicsWorld.Live().ToArray();

        static void Simulate()
        {
            float deltaTime = Time.deltaTime;
            foreach (PhysicsMover mover in movers.ToArray())
                if (!mover.destroyed && mover.isActiveAndEnabled) mover.Simulate(deltaTime);
            colliders = PhysicsWorld.Live().ToArray();
            try
            {
                foreach (KinematicCharacterMotor motor in motors.ToArray())
                    if (!motor.destroyed && motor.isActiveAndEnabled) motor.Simulate(deltaTime);
            }
            finally { colliders = null; }
        }
    }
}
