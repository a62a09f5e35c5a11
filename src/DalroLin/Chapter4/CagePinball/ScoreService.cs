/*
 * Keeps the pinball score and three starting lives. Bumper points are 100 times the combo
 * multiplier with any fraction dropped, crystal points are added as given, and lives never go
 * below zero.
 */
namespace DalroLin.Chapter4.CagePinball
{
    // Scoring logic, multipliers, bumper bonus points, and life calculations.
    public class ScoreService
    {
        public int Score { get; private set; }
        public int Lives { get; private set; } = 3;
        
        public void AddBumperScore(float multiplier)
        {
            Score += (int)(100 * multiplier);
        }
        
        public void AddCrystalScore(int points)
        {
            Score += points;
        }
        
        public void LoseLife()
        {
            if (Lives > 0)
            {
                Lives--;
            }
        }
        
        public void Reset()
        {
            Score = 0;
            Lives = 3;
        }
    }
}
