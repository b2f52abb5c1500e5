namespace weldeMex.MnemoStorage
{
    /// <summary>
    /// Коды запросов к серверу хранилища мнемосхем.
    /// </summary>
    public enum StorageRequest
    {
        GetObject = 51,
        GetData = 52,
        GetFreeDataID = 53,
        GetObjects = 54,
        SaveStructure = 55,
        TrimHistory = 56,
        DropDB = 57,
        DBExists = 58,
        CreateDB = 59,
        GetConnectionIndent = 60
    }
}
