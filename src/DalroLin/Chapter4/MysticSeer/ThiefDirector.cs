/*
 * Owns the thief list and moves each thief from Hidden to Revealed and then to Escaped or
 * Banished, raising an event at each step. Tick reveals hidden thieves once the fog over them
 * stays thin, and lets revealed thieves escape on a timer. RoundStateMachine and TapJudge call
 * EscapeThief and BanishThief directly. Three escapes end the game, after which Tick and
 * EscapeThief do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.MysticSeer
{
    /// <summary>
    /// Thief represents a Hidden/Revealed/Escaped/Banished entity in spherical space.
    /// </summary>
    public class Thief
    {
        public int Id;
        public Vector3 Direction;
        public ThiefState State;
        public float RevealHoldTimer;
        public float EscapeTimer;
    }

    /// <summary>
    /// ThiefDirector orchestrates thief spawn, reveal, escape, and banish states.
    /// </summary>
    public class ThiefDirector
    {
        public List<Thief> Thieves { get; } = new List<Thief>();
        public int RelicsRemaining { get; private set; } = 3;
        public int EscapeCount { get; private set; } = 0;
        public bool IsGameOver { get; private set; } = false;

        public event Action<Thief> OnThiefRevealed;
        public event Action<Thief> OnThiefEscaped;
        public event Action<Thief> OnThiefBanished;
        public event Action OnGameOver;

        public void SpawnThief(int id, Vector3 dir)
        {
            // Directions are normalized, and ids are not checked, so duplicates are allowed.
            Thieves.Add(new Thief
            {
                Id = id,
                Direction = dir.normalized,
                State = ThiefState.Hidden,
                RevealHoldTimer = 0f,
                EscapeTimer = 0f
            });
        }

        public void Tick(float dt, FogField fog)
        {
            if (IsGameOver) return;

            for (int i = 0; i < Thieves.Count; i++)
            {
                Thief t = Thieves[i];
                if (t.State == ThiefState.Hidden)
                {
                    float density = fog.Sample(t.Direction);
                    // Sample includes the smother floor, so once a wrong tap raises it to 0.45, no
                    // hidden thief can reveal until the fog is reset.
                    if (density < MysticSeerConfig.RevealThreshold)
                    {
                        t.RevealHoldTimer += dt;
                        // Thin fog must hold for 0.1 s in a row; any frame at 0.3 or more restarts
                        // the count.
                        if (t.RevealHoldTimer >= MysticSeerConfig.RevealHoldTimeSec)
                        {
                            t.State = ThiefState.Revealed;
                            t.EscapeTimer = 0f;
                            OnThiefRevealed?.Invoke(t);
                        }
                    }
                    else
                    {
                        t.RevealHoldTimer = 0f;
                    }
                }
                else if (t.State == ThiefState.Revealed)
                {
                    t.EscapeTimer += dt;
                    // A revealed thief must be banished within 10 s of revealing or it escapes.
                    if (t.EscapeTimer >= MysticSeerConfig.EscapeDurationSec)
                    {
                        EscapeThief(t, fog);
                    }
                }
            }
        }

        public void EscapeThief(Thief t, FogField fog = null)
        {
            // Hidden thieves can escape too, which RoundStateMachine relies on at time out.
            if (IsGameOver || t.State == ThiefState.Escaped || t.State == ThiefState.Banished) return;

            t.State = ThiefState.Escaped;
            EscapeCount++;
            // Relics start at 3 and fall with each escape, so they reach 0 on the third escape,
            // the same one that ends the game.
            RelicsRemaining = Mathf.Max(0, RelicsRemaining - 1);

            if (fog != null)
            {
                fog.AddBurst(t.Direction, 0.35f);
            }

            OnThiefEscaped?.Invoke(t);

            if (EscapeCount >= MysticSeerConfig.MaxEscapesAllowed)
            {
                IsGameOver = true;
                OnGameOver?.Invoke();
            }
        }

        public void BanishThief(Thief t)
        {
            // Only a revealed thief can be banished; a thief in any other state is left alone and
            // no event is raised.
            if (t.State == ThiefState.Revealed)
            {
                t.State = ThiefState.Banished;
                OnThiefBanished?.Invoke(t);
            }
        }
    }
}
