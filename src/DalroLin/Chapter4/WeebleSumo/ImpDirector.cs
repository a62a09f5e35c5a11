/*
 * Moves imps and resolves their outcomes. An unbumped imp walks toward the sumo at 35 mm/s, while
 * a bumped one flies on its set velocity until it is 130 mm from the ring origin. ImpDirector
 * steps every live imp, rewards a ring-out with stability, and turns an unbumped imp that reaches
 * the sumo into a stability hit and a tilt impulse. Either outcome marks the imp dead, so each imp
 * resolves once and then stays in the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.WeebleSumo
{
    /// <summary>
    /// Models Imp entity kinematics (advance toward the Sumo, bumped flight),
    /// spawn rules, and ring-out thresholds.
    /// </summary>
    public class ImpEntity
    {
        public Vector3 Position;
        public Vector3 Velocity;
        public float Speed = 0.035f;
        public bool IsAlive = true;
        public bool WasBumped;
        public bool IsRingOut;

        public ImpEntity(Vector3 pos)
        {
            Position = pos;
            Velocity = Vector3.zero;
        }

        public void Step(float dt, Vector3 targetPos)
        {
            if (!IsAlive || IsRingOut) return;

            if (WasBumped)
            {
                // Bumped forward momentum direction
                Position += Velocity * dt;
                
                // Check ring-out
                if (Position.magnitude >= WeebleSumoConfig.RingRadiusM)
                {
                    // The distance is measured from the local origin, not from the sumo, so the
                    // ring is centred there.
                    IsRingOut = true;
                }
            }
            else
            {
                // Advance forward
                Vector3 dir = (targetPos - Position).normalized;
                // At the target itself the direction is the zero vector, so the imp stays put.
                Position += dir * Speed * dt;
            }
        }
    }

    public class ImpDirector
    {
        public List<ImpEntity> Imps { get; } = new List<ImpEntity>();
        public int RingOutCount { get; private set; }

        public event Action<ImpEntity> OnRingOut;
        public event Action OnImpPushed;

        public void SpawnImp(Vector3 pos)
        {
            Imps.Add(new ImpEntity(pos));
        }

        public void Step(float dt, Vector3 sumoPos, StabilityMeter stability, RockingBody body)
        {
            for (int i = Imps.Count - 1; i >= 0; i--)
            {
                ImpEntity imp = Imps[i];
                if (!imp.IsAlive) continue;

                imp.Step(dt, sumoPos);

                if (imp.IsRingOut)
                {
                    RingOutCount++;
                    imp.IsAlive = false;
                    OnRingOut?.Invoke(imp);
                    
                    // Reward: restore 3% stability on ring-out
                    stability.RestoreOnRingOut();
                }
                else if (!imp.WasBumped && Vector3.Distance(imp.Position, sumoPos) <= 0.018f)
                {
                    // Imp touches Sumo: push Sumo
                    stability.ApplyImpPush();
                    // Only unbumped imps push, so an imp in flight that passes the sumo does
                    // nothing. The 0.0012 impulse adds 0.0012 / 6.987e-4 ≈ 1.72 rad/s to the tilt
                    // rate, unless the body is toppled.
                    body.ApplyAngularImpulse(0.0012f);
                    imp.IsAlive = false;
                    OnImpPushed?.Invoke();
                }
            }
        }
    }
}
