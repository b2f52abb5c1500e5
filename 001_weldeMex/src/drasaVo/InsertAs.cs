namespace weldeMex.drasaVo
{
    /// <summary>
    /// Способ вставки параметризованного блока (хранится как int).
    /// </summary>
    public enum InsertAs
    {
        block = 0,
        rectangle = 1
    }
}
