/*
 * Declares an internal delegate type matching parameterless methods that return nothing.
 */
namespace MivaDex.PrinterUtility
{
    #region --- Delegate ---
    #region RunRemoteConfigRequestedEventHandler delegate
    internal delegate void RunRemoteConfigRequestedEventHandler();
    #endregion

    #endregion
}
