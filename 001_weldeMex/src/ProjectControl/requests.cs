namespace weldeMex.ProjectControl
{
    /// <summary>
    /// Коды запросов к серверу управления (см. Server.process).
    /// </summary>
    public enum requests
    {
        ping = 1,
        opc = 2,
        notification = 3,
        cnfFile = 4
    }

    /// <summary>
    /// Байт ответа сервера управления.
    /// </summary>
    public enum StateFlags
    {
        Success = 1
    }
}
