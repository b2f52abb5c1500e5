namespace weldeMex.Archivator
{
    /// <summary>
    /// Коды запросов к серверу архива (см. FileArchivatorForm).
    /// </summary>
    public enum RequestType
    {
        CURRENTS = 101,
        GET_SESSIONS = 102,
        READ_TABLE = 103,
        DBEXISTS = 104
    }

    /// <summary>
    /// Типы тегов реального времени (значок в анализаторе записи архива).
    /// </summary>
    public enum RealTimeTypes
    {
        Period = 0,
        BI = 9,
        AI = 10,
        AO = 11,
        RegTag = 12,
        User = 13
    }
}
