/*
 * Hosts a Bullet dynamics world and maps each Bullet collision object back to the collider that
 * registered it. The constructor publishes the instance statically for colliders and ray
 * callbacks. Initialize builds the configuration, dispatcher, broadphase and world, so it must run
 * before Add, Raycast or FixedUpdate use World. Start and Stop gate stepping, and Stop also
 * rebuilds the world. Raycasts convert vectors to Bullet's type and translate hits through the
 * collider map.
 */
using Lycoris.Physics.Bullet.Adapter;
using Lycoris.Physics.Bullet.Colliders;
using Lycoris.Physics.Bullet.Converter;
using System;
using System.Collections.Generic;

namespace Lycoris.Physics.Bullet
{
    public class BulletPhysicsEngine : PhysicsEngine
    {
        /// <summary>
        /// Set by the constructor, so the most recently constructed engine is the one colliders
        /// reach.
        /// </summary>
        internal static BulletPhysicsEngine Instance;
        /// <summary>
        /// Keyed by each collider's RigidBody; GetCollider and both raycasts depend on this
        /// mapping.
        /// </summary>
        private readonly Dictionary<CollisionObject, IBulletCollider> colliders = [];
        private readonly BulletDebugDraw debugDraw = new();
        private CollisionConfiguration configuration;
        private CollisionDispatcher dispatcher;
        private BroadphaseInterface broadphase;
        internal DynamicsWorld World;
        private bool active;
        private int objectCounter;

        private readonly BulletPhysicsSettings settings = new();

        public override BulletPhysicsSettings Settings => settings;

        public BulletPhysicsEngine()
        {
            Instance = this;
        }

        protected override void Initialize()
        {
            Logger.Info("Initializing Bullet Physics Engine with settings = {}", "N/A");

            configuration = new DefaultCollisionConfiguration();
            dispatcher = new CollisionDispatcher(configuration);
            broadphase = new DbvtBroadphase();

            World = CreateWorld();
        }
        public override void Start()
        {
            active = true;
        }

        public override void Stop()
        {
            active = false;
            Clear();
        }

        public override bool Raycast(Vector3 rayFrom, Vector3 rayTo, out RaycastHit hit)
        {
            // hit stays null whenever false is returned.
            hit = null;

            BulletRayResultCallback callback = new BulletRayResultCallback(rayFrom, rayTo);
            World.RayTest(rayFrom.C(), rayTo.C(), callback);

            if (!callback.HasHit)
            {
                return false;
            }

            hit = callback.ToHit();

            return true;
        }

        /// <summary>
        /// The ray runs from the source to source plus direction, so the direction's length sets
        /// the range. For example, source (0,0,0) with direction (0,0,5) tests 5 units.
        /// </summary>
        public override List<RaycastHit> RaycastAll(Vector3 raySourcePosition, Vector3 rayDirection)
        {
            BulletSharp.Math.Vector3 raySourcePositionB = raySourcePosition.C();
            BulletSharp.Math.Vector3 rayDestinationB = (raySourcePosition + rayDirection).C();
            AllHitsRayResultCallback allRayCallback = new(raySourcePositionB, rayDestinationB);

            World.RayTest(raySourcePositionB, rayDestinationB, allRayCallback);

            List<RaycastHit> hits = new List<RaycastHit>();

            // CollisionObjects and HitPointWorld are parallel lists read by the same index, in the
            // order the callback collected them.
            for (int i = 0; i < allRayCallback.CollisionObjects.Count; i++)
            {
                CollisionObject collisionObject = allRayCallback.CollisionObjects[i];
                Vector3 hitPoint = allRayCallback.HitPointWorld[i].C();

                hits.Add(new RaycastHit(GetCollider(collisionObject), raySourcePosition, hitPoint));
            }

            return hits;
        }

        /// <summary>
        /// Uses the dictionary indexer, so an unregistered collision object throws
        /// KeyNotFoundException.
        /// </summary>
        internal IBulletCollider GetCollider(CollisionObject collisionObject) => colliders[collisionObject];
    
        protected override void Draw()
        {
            // Debug drawing happens only while Settings.Debug is true.
            if (Settings.Debug)
            {
                debugDraw.DrawDebugWorld(World);
            }
        }

        protected override void FixedUpdate()
        {
            if (!active)
            {
                return;
            }

            // Pending setting changes are pushed into the world before stepping, so they take
            // effect on this step.
            if (Settings.IsDirty)
            {
                Settings.Apply(this);
            }

            // Passing maxSubSteps 1 with a fixed step equal to the interval advances the world by
            // exactly one step per call.
            World.StepSimulation(DeltaTime.FixedUpdateInterval, maxSubSteps: 1, fixedTimeStep: DeltaTime.FixedUpdateInterval);
        }

        internal void Add(IBulletCollider collider)
        {
            // A body already in the map is ignored, so adding the same collider twice registers it
            // only once.
            if (colliders.ContainsKey(collider.RigidBody))
            {
                return;
            }

            objectCounter++;

            World.AddRigidBody(collider.RigidBody);
            colliders[collider.RigidBody] = collider;
        }

        /// <summary>
        /// Removal does not check for presence; it drops the map entry and the world body, and
        /// decrements the counter on every call.
        /// </summary>
        internal void Remove(IBulletCollider collider)
        {
            colliders.Remove(collider.RigidBody);

            World.RemoveRigidBody(collider.RigidBody);

            objectCounter--;
        }

        /// <summary>
        /// Removes and re-adds the body so the world registers it again with its current
        /// properties; BulletRigidBody2D calls this after changing mass.
        /// </summary>
        internal void Update(IBulletCollider collider)
        {
            Remove(collider);
            Add(collider);
        }

        private DiscreteDynamicsWorld CreateWorld()
        {
            // Gravity is read from the settings when the world is created; later changes go
            // through Settings.Apply.
            return new DiscreteDynamicsWorld(dispatcher, broadphase, null, configuration)
            {
                DebugDrawer = debugDraw,
                Gravity = Settings.Gravity.C()
            };
        }

        /// <summary>
        /// Disposes the world and builds a new one with the same configuration, dispatcher and
        /// broadphase. It then re-adds every registered body, so the collider map stays valid.
        /// </summary>
        private void Clear()
        {
            World.Dispose();
            World = CreateWorld();

            foreach (IBulletCollider collider in colliders.Values)
            {
                World.AddRigidBody(collider.RigidBody);
            }
        }
    }
}
