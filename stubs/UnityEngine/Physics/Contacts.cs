// Stand-in for the contact messages of Unity's physics step: after FixedUpdate, colliders whose
// shapes overlap (Collider.Touches) get OnTriggerEnter/Stay/Exit (one of them a trigger, one with a Rigidbody or
// CharacterController) or OnCollisionEnter (neither a trigger, one with a non-kinematic Rigidbody),
// sent to the behaviours of both objects and of the Rigidbody that each belongs to; layers that the
// project's collision matrix keeps apart never touch.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collision
    {
        internal Collision(Collider collider) => this.collider = collider;

        public Collider collider { get; }
    }

    internal static class Contacts
    {
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        // The project's layer collision matrix: a sapling placeholder (Sapling) meets only the forest's
        // entities (Default), an enclosure's trigger (Enclosure) only other enclosures; the other layers meet all.
        private static readonly Dictionary<int, int> OnlyMeets = new Dictionary<int, int> { [10] = 1 << 0, [11] = 1 << 11 };

        internal static void Send()
        {
            var colliders = Physics.Colliders(~0).ToArray();
            var touching = new HashSet<(Collider, Collider)>();
            foreach (var a in colliders.Where(c => Body(c) != null))
            {
                var box = a.bounds;
                float reach = box.extents.magnitude;
                foreach (var b in colliders.Where(b => b.gameObject != a.gameObject && b.IsNear(box.center, reach) && Meets(a, b) && Meets(b, a) && a.Touches(b)))
                {
                    var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    if (!touching.Add(pair))
                    {
                        continue;
                    }
                    if (a.isTrigger || b.isTrigger)
                    {
                        Message(pair, _touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter", false);
                    }
                    else if (!_touching.Contains(pair) && (Moves(a) || Moves(b)))
                    {
                        Message(pair, "OnCollisionEnter", true);
                    }
                }
            }
            foreach (var pair in _touching.Where(p => !touching.Contains(p) && p.Item1 && p.Item2 && (p.Item1.isTrigger || p.Item2.isTrigger)))
            {
                if (colliders.Contains(pair.Item1) && colliders.Contains(pair.Item2))
                {
                    Message(pair, "OnTriggerExit", false);
                }
            }
            _touching = touching;
        }

        private static bool Meets(Collider a, Collider b)
            => !OnlyMeets.TryGetValue(a.gameObject.layer, out int mask) || (mask & 1 << b.gameObject.layer) != 0;

        private static Component Body(Collider c)
            => (Component)c.GetComponentInParent<Rigidbody>() ?? c.GetComponentInParent<CharacterController>();

        private static bool Moves(Collider c) => c.GetComponentInParent<Rigidbody>() is Rigidbody r && !r.isKinematic;

        private static void Message((Collider, Collider) pair, string message, bool collision)
        {
            foreach (var (self, other) in new[] { pair, (pair.Item2, pair.Item1) })
            {
                var body = self.GetComponentInParent<Rigidbody>();
                var receivers = self.GetComponents<Behaviour>().Concat(body != null && body.gameObject != self.gameObject ? body.GetComponents<Behaviour>() : new Behaviour[0]);
                foreach (var behaviour in receivers)
                {
                    EngineLoop.Send(behaviour, message, collision ? new Collision(other) : (object)other);
                }
            }
        }
    }
}
