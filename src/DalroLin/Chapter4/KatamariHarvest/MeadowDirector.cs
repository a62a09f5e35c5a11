/*
 * Lays out a fixed meadow of sheep, fences, barns and mines in millimetre coordinates, then keeps
 * the uncaptured sheep topped up. Initialize must run first to fill Entities. Update is then
 * called every frame with the frame time and the sphere position, and it appends new sheep to the
 * same list that ActiveSheepCount scans. Entities only grows here, so captured sheep stay in the
 * list with Captured set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalroLin.Chapter4.KatamariHarvest
{
    /// <summary>
    /// MeadowDirector places the harvestable entities of the meadow
    /// and keeps the sheep population topped up.
    /// </summary>
    public class MeadowDirector
    {
        /// <summary>
        /// Accumulates frame time. It is reset to zero rather than reduced by the delay, so any
        /// overshoot past 1.5 s is dropped and a check runs at most once per frame.
        /// </summary>
        private float _respawnTimer = 0f;
        private const float RespawnDelay = 1.5f; // seconds between respawn checks

        public List<HarvestEntity> Entities { get; } = new List<HarvestEntity>();

        /// <summary>
        /// Scans the whole list on every call, so captured sheep and non-sheep entities never count
        /// toward the respawn target.
        /// </summary>
        public int ActiveSheepCount => Entities.FindAll(e => e.Kind == HarvestKind.Sheep && !e.Captured).Count;

        public void Initialize(int sheepCount = 60, int fenceCount = 16, int barnCount = 5, int mineCount = 4)
        {
            // Clearing first lets a second call rebuild the layout instead of stacking duplicates,
            // and ids restart at 1.
            Entities.Clear();
            int idCounter = 0;

            // Sheep: placed in a row near the sphere start
            for (int i = 0; i < sheepCount; i++)
            {
                // Sheep sit in one row at y = 20, spaced 5 mm apart: i = 0 gives x = -50, and the
                // sixtieth default sheep (i = 59) lands at x = 245.
                Entities.Add(new HarvestEntity
                {
                    Id = ++idCounter,
                    Kind = HarvestKind.Sheep,
                    RadiusMm = 9f,
                    Mass = 10f,
                    Position = new Vector2(i * 5f - 50f, 20f)
                });
            }

            // Fences
            for (int i = 0; i < fenceCount; i++)
            {
                Entities.Add(new HarvestEntity
                {
                    Id = ++idCounter,
                    Kind = HarvestKind.Fence,
                    RadiusMm = 15f,
                    Mass = 25f,
                    Position = new Vector2(i * 10f - 80f, 60f)
                });
            }

            // Barns: large objectives
            for (int i = 0; i < barnCount; i++)
            {
                Entities.Add(new HarvestEntity
                {
                    Id = ++idCounter,
                    Kind = HarvestKind.Barn,
                    RadiusMm = 38f,
                    Mass = 100f,
                    Position = new Vector2(i * 40f - 80f, 100f)
                });
            }

            // Mines
            for (int i = 0; i < mineCount; i++)
            {
                // Mines carry zero mass and sit along y = -40 every 30 mm, from x = -60 to x = 30
                // with the default four.
                Entities.Add(new HarvestEntity
                {
                    Id = ++idCounter,
                    Kind = HarvestKind.Mine,
                    RadiusMm = 12f,
                    Mass = 0f,
                    Position = new Vector2(i * 30f - 60f, -40f)
                });
            }
        }

        // Periodically respawn sheep so that 45 stay active
        public void Update(float dt, Vector2 spherePositionMm)
        {
            _respawnTimer += dt;

            if (_respawnTimer >= RespawnDelay)
            {
                _respawnTimer = 0f;
                int activeSheep = ActiveSheepCount;
                
                // Keep 45 sheep loaded in the environment
                int targetCount = 45;
                // With the default 60 sheep nothing respawns until more than 15 are captured. At
                // 30 active, 15 new sheep are added in one check.
                if (activeSheep < targetCount)
                {
                    int respawnCount = targetCount - activeSheep;
                    // New ids continue from the list length: after the default 85 entities the
                    // first respawned sheep gets id 86, which stays unique as long as entities are
                    // only appended.
                    int maxId = Entities.Count;

                    for (int i = 0; i < respawnCount; i++)
                    {
                        // Try random spots at least 60mm away from the sphere
                        Vector2 spawnPos;
                        int placementTries = 0;
                        do
                        {
                            spawnPos = new Vector2(UnityEngine.Random.Range(-120f, 120f), UnityEngine.Random.Range(-90f, 90f));
                            placementTries++;
                        } while (Vector2.Distance(spawnPos, spherePositionMm) < 60f && placementTries < 20);

                        // If no spot was far enough, spawn 65mm beside the sphere
                        if (Vector2.Distance(spawnPos, spherePositionMm) < 60f)
                        {
                            // Fallback when all 20 draws landed too close. This spot is not kept
                            // inside the random field bounds: a sphere at x = 100 puts the sheep
                            // at x = 165.
                            spawnPos = spherePositionMm + new Vector2(65f, 0f);
                        }

                        Entities.Add(new HarvestEntity
                        {
                            Id = ++maxId,
                            Kind = HarvestKind.Sheep,
                            RadiusMm = 9f,
                            Mass = 10f,
                            Position = spawnPos,
                            Captured = false
                        });
                    }
                }
            }
        }
    }
}
