namespace IxveDex.InternalMessages
{
    /// <summary>
    /// Reported by a failed connection attempt, so that the window can show the retry.
    /// </summary>
    public class InternetConnectionTestMessage
    {
        public InternetConnectionTestMessage(int totalTryCount, int currentTry, int currentDelayInSeconds)
        {
            TotalTryCount = totalTryCount;
            CurrentTry = currentTry;
            CurrentDelayInSeconds = currentDelayInSeconds;
        }

        public int TotalTryCount { get; }
        public int CurrentTry { get; }
        public int CurrentDelayInSeconds { get; }
    }
}
