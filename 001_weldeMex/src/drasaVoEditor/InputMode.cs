namespace weldeMex.drasaVoEditor
{
    /// <summary>
    /// Вид значения, которое ожидает текущий шаг ввода.
    /// </summary>
    public enum InputMode
    {
        point,
        @int,
        @float,
        @string
    }
}
