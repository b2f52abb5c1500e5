namespace weldeMex.drasaVo
{
    /// <summary>
    /// Результат разбора строки значения свойства.
    /// </summary>
    public enum ParseResult
    {
        good,
        bad,
        belowMin,
        aboveMax
    }

    /// <summary>
    /// Что задает строка в FromString: значение, минимум или максимум свойства.
    /// </summary>
    public enum FromStringEnum
    {
        value,
        min,
        max
    }
}
