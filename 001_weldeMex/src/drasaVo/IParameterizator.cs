namespace weldeMex.drasaVo
{
    /// <summary>
    /// Алгоритм параметризованного блока: по значениям свойств блока меняет его объекты.
    /// </summary>
    public interface IParameterizator
    {
        void Execute(ParameterizedBlock block, Draft draft);
    }
}
