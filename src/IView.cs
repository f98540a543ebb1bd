using System;

public interface IView
{
    /// <summary>
    /// Raised when the screen is done, so the caller can move on.
    /// </summary>
    event Action EventCompleted;
}
