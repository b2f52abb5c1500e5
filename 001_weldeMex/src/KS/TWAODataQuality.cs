namespace weldeMex.KS
{
    /// <summary>
    /// Коды качества OPC-значений.
    /// </summary>
    public static class TWAODataQuality
    {
        public const ushort Good = 192;
    }
}
