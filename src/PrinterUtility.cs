namespace MivaDex.PrinterUtility
{
    #region --- Delegate ---
    #region RunRemoteConfigReqeustedEventHandler delegate
    internal delegate void RunRemoteConfigReqeustedEventHandler();
    #endregion

    #endregion
}
