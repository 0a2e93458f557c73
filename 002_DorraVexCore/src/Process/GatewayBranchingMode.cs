namespace DorraVex.Core.Process
{
    /// <summary>
    /// Режим переходов после шлюза
    /// </summary>
    public enum GatewayBranchingMode
    {
        /// <summary>
        /// Автоматический: процесс самостоятельно определяет выборы после шлюза
        /// </summary>
        Auto,

        /// <summary>
        /// Пользовательский: пользователь сам определяет переходы после шлюза
        /// </summary>
        UserDecision
    }
}
