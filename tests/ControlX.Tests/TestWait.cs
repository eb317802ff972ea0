namespace ControlX.Tests;

/// <summary>Polls a condition that a message from the broker makes true.</summary>
internal static class TestWait
{
    public static async Task Until(Func<bool> condition, int timeoutMs = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.UtcNow > end)
            {
                throw new TimeoutException("Condition not met in time.");
            }

            await Task.Delay(20);
        }
    }
}
