/*
 * Two plain data holders: the result of a played level (level number, first-win flag, stars
 * starting at 3) and retry state (retry count 0, no hint used).
 */
namespace _DrawDotGame.Scripts.Arguments
{
    public class GameResultArgument
    {
        public int PlayLevel;
        public bool IsFirstWin;
        public int ResultStars;

        public GameResultArgument(int playLevel)
        {
            this.PlayLevel = playLevel;
            this.IsFirstWin = false;
            this.ResultStars = 3;
        }
    }

    public class GameRetryArgument
    {
        public int RetryCount;
        public bool UsingHint;

        public GameRetryArgument()
        {
            this.RetryCount = 0;
            this.UsingHint = false;
        }
    }
}
