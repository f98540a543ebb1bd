/*
 * Coroutine that finishes once the summed frame deltas reach the requested seconds, optionally
 * scaled by game speed.
 */
using System.Collections;

#nullable enable

/// <summary>
/// Suspends the coroutine execution for the given amount of seconds.
/// </summary>
public class WaitForSeconds : Coroutine {
  private readonly bool _applyGameSpeed;
  private readonly float _seconds;

  public WaitForSeconds(float seconds, bool applyGameSpeed = true) : base(null) {
    _applyGameSpeed = applyGameSpeed;
    _seconds = seconds;
    Enumerator = Wait();
  }

  private IEnumerator Wait() {
    double timer = 0;
    // Zero or negative seconds end without yielding; otherwise the loop ends on the first frame
    // where the total reaches _seconds.
    while (timer < _seconds) {
      double delta = CoroutineRunner.LastDelta;
      if (_applyGameSpeed) {
        delta *= GameSettings.Instance.GameSpeed;
      }

      timer += delta;
      yield return null;
    }
  }
}
