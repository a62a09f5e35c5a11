/*
 * Holds the pinball session phase, starting at ConfigDesk. Each method sets its phase from any
 * other phase without checks, and nothing here returns to ConfigDesk.
 */
namespace DalroLin.Chapter4.CagePinball
{
    // Manages operational session phases and state.
    public class SessionFSM
    {
        public SessionPhase Phase { get; private set; } = SessionPhase.ConfigDesk;

        public void StartSession()
        {
            Phase = SessionPhase.Playing;
        }

        public void SetGrace()
        {
            Phase = SessionPhase.EscapeGrace;
        }

        public void EndRound()
        {
            Phase = SessionPhase.RoundComplete;
        }

        public void GameOver()
        {
            Phase = SessionPhase.GameOver;
        }
    }
}
