namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Цвет метки; значение - индекс в SelectedMark._marks.
    /// </summary>
    public enum Mark
    {
        red = 0,
        blue = 1,
        gold = 2
    }
}
