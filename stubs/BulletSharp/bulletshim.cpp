// Replacement for BulletSharp over Debian's Bullet (libbullet-dev): the C functions that its C# side calls.
// Vectors pass as three floats, transforms as Bullet's OpenGL matrix (the memory layout of XNA's Matrix).
#include <btBulletDynamicsCommon.h>
#include <BulletCollision/CollisionShapes/btBox2dShape.h>

#define API extern "C"

struct V3
{
    float x, y, z;
    V3(const btVector3& v) : x(v.x()), y(v.y()), z(v.z()) {}
    operator btVector3() const { return btVector3(x, y, z); }
};

struct M4
{
    float m[16];
    M4(const btTransform& transform) { transform.getOpenGLMatrix(m); }
    operator btTransform() const
    {
        btTransform transform;
        transform.setFromOpenGLMatrix(m);
        return transform;
    }
};

struct RayCallback : btCollisionWorld::RayResultCallback
{
    int (*needs)(int group, int mask);
    float (*add)(const btCollisionObject* object, const float* normal, float fraction, int normalInWorldSpace);

    bool needsCollision(btBroadphaseProxy* proxy) const override { return needs(proxy->m_collisionFilterGroup, proxy->m_collisionFilterMask); }

    // the managed callback answers with its ClosestHitFraction, so that Bullet keeps only closer hits
    btScalar addSingleResult(btCollisionWorld::LocalRayResult& result, bool normalInWorldSpace) override
    {
        return m_closestHitFraction = add(result.m_collisionObject, result.m_hitNormalLocal, result.m_hitFraction, normalInWorldSpace);
    }
};

struct DebugDrawer : btIDebugDraw
{
    int mode;
    void (*line)(const float* from, const float* to, const float* color);

    void drawLine(const btVector3& from, const btVector3& to, const btVector3& color) override { line(from, to, color); }
    void drawContactPoint(const btVector3&, const btVector3&, btScalar, int, const btVector3&) override {}
    void reportErrorWarning(const char*) override {}
    void draw3dText(const btVector3&, const char*) override {}
    void setDebugMode(int debugMode) override { mode = debugMode; }
    int getDebugMode() const override { return mode; }
};

API void* bt_default_configuration() { return new btDefaultCollisionConfiguration(); }
API void* bt_dispatcher(btCollisionConfiguration* configuration) { return new btCollisionDispatcher(configuration); }
API void* bt_dbvt_broadphase() { return new btDbvtBroadphase(); }

API void* bt_world(btDispatcher* dispatcher, btBroadphaseInterface* broadphase, btCollisionConfiguration* configuration) { return new btDiscreteDynamicsWorld(dispatcher, broadphase, nullptr, configuration); }
API void bt_world_delete(btDynamicsWorld* world) { delete world; }
API void bt_world_set_gravity(btDynamicsWorld* world, V3 gravity) { world->setGravity(gravity); }
API void bt_world_add_body(btDynamicsWorld* world, btRigidBody* body) { world->addRigidBody(body); }
API void bt_world_remove_body(btDynamicsWorld* world, btRigidBody* body) { world->removeRigidBody(body); }
API void bt_world_update_aabb(btDynamicsWorld* world, btCollisionObject* object) { world->updateSingleAabb(object); }
API int bt_world_step(btDynamicsWorld* world, float timeStep, int maxSubSteps, float fixedTimeStep) { return world->stepSimulation(timeStep, maxSubSteps, fixedTimeStep); }

API void bt_world_ray_test(btDynamicsWorld* world, V3 from, V3 to, float closestHitFraction, decltype(RayCallback::needs) needs, decltype(RayCallback::add) add)
{
    RayCallback callback;
    callback.m_closestHitFraction = closestHitFraction;
    callback.needs = needs;
    callback.add = add;
    world->rayTest(from, to, callback);
}

// the plug-in's modes draw lines only, never contact points
API void bt_world_debug_draw(btDynamicsWorld* world, int mode, decltype(DebugDrawer::line) line)
{
    DebugDrawer drawer;
    drawer.mode = mode;
    drawer.line = line;
    world->setDebugDrawer(&drawer);
    world->debugDrawWorld();
    world->setDebugDrawer(nullptr);
}

API M4 bt_object_get_transform(btCollisionObject* object) { return object->getWorldTransform(); }
API void bt_object_set_transform(btCollisionObject* object, M4 matrix) { object->setWorldTransform(matrix); }
API void bt_object_delete(btCollisionObject* object) { delete object; }
API void* bt_motion_state(M4 matrix) { return new btDefaultMotionState(matrix); }

API void* bt_rigid_body(float mass, btMotionState* motionState, btCollisionShape* shape) { return new btRigidBody(mass, motionState, shape); }
API void bt_body_set_shape(btRigidBody* body, btCollisionShape* shape) { body->setCollisionShape(shape); }
API V3 bt_body_get_linear_velocity(btRigidBody* body) { return body->getLinearVelocity(); }
API void bt_body_set_linear_velocity(btRigidBody* body, V3 velocity) { body->setLinearVelocity(velocity); }
API V3 bt_body_get_angular_velocity(btRigidBody* body) { return body->getAngularVelocity(); }
API void bt_body_set_angular_velocity(btRigidBody* body, V3 velocity) { body->setAngularVelocity(velocity); }
API float bt_body_linear_damping(btRigidBody* body) { return body->getLinearDamping(); }
API float bt_body_angular_damping(btRigidBody* body) { return body->getAngularDamping(); }
API void bt_body_set_damping(btRigidBody* body, float linear, float angular) { body->setDamping(linear, angular); }
API void bt_body_set_mass_props(btRigidBody* body, float mass, V3 inertia) { body->setMassProps(mass, inertia); }
API void bt_body_activate(btRigidBody* body, int force) { body->activate(force); }
API void bt_body_translate(btRigidBody* body, V3 offset) { body->translate(offset); }
API void bt_body_apply_force(btRigidBody* body, V3 force, V3 position) { body->applyForce(force, position); }

API void* bt_box_shape(V3 halfExtents) { return new btBoxShape(halfExtents); }
API void* bt_box2d_shape(V3 halfExtents) { return new btBox2dShape(halfExtents); }
API void bt_shape_delete(btCollisionShape* shape) { delete shape; }

API V3 bt_shape_inertia(btCollisionShape* shape, float mass)
{
    btVector3 inertia;
    shape->calculateLocalInertia(mass, inertia);
    return inertia;
}
