/*
 * Turns one tap into either a banish or a penalty. Only a contact tap, at 5 mm or lower, can hit.
 * It picks the revealed thief closest in arc within 10 mm, banishes it and scores with the fog at
 * that thief's direction. Any other tap raises the fog's smother floor and counts as a wrong tap.
 */
using UnityEngine;

namespace DalroLin.Chapter4.MysticSeer
{
    /// <summary>
    /// TapJudge determines if a TapEvent successfully banished a revealed Thief.
    /// </summary>
    public class TapJudge
    {
        public bool JudgeTap(TapEvent tap, ThiefDirector thiefDirector, FogField fog, SeanceScoring scoring)
        {
            float ballRad = MysticSeerConfig.OrbRadiusMm;
            Thief bestThief = null;
            float bestArcErr = float.MaxValue;

            bool isContact = tap.HeightMm <= MysticSeerConfig.MaxTapHeightMm;

            if (isContact)
            {
                for (int i = 0; i < thiefDirector.Thieves.Count; i++)
                {
                    Thief t = thiefDirector.Thieves[i];
                    if (t.State == ThiefState.Revealed)
                    {
                        float angularDist = Vector3.Angle(tap.Direction, t.Direction) * Mathf.Deg2Rad;
                        float arcLen = ballRad * angularDist;
                        
                        // The tap's lateral error is a floor under each thief's own arc, so the
                        // nearest thief still wins.
                        arcLen = Mathf.Max(arcLen, tap.LateralErrorMm);

                        // 10 mm of arc on the 36 mm ball is about 0.28 rad, roughly 16°.
                        if (arcLen <= MysticSeerConfig.MaxTapDistanceMm && arcLen < bestArcErr)
                        {
                            bestArcErr = arcLen;
                            bestThief = t;
                        }
                    }
                }
            }

            if (bestThief != null)
            {
                thiefDirector.BanishThief(bestThief);
                if (scoring != null)
                {
                    // Without a fog field the thief's direction is clear, density 0.
                    scoring.OnBanish(bestThief, fog != null ? fog.Sample(bestThief.Direction) : 0f);
                }
                return true;
            }
            else
            {
                if (fog != null)
                {
                    fog.ApplySmother(0.45f);
                }
                if (scoring != null)
                {
                    scoring.OnWrongTap();
                }
                return false;
            }
        }
    }
}
