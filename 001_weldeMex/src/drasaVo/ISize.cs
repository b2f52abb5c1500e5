using System.Drawing;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Примитив с изменяемыми шириной и высотой.
    /// </summary>
    public interface ISize
    {
        float Width { get; set; }
        float Height { get; set; }
        SizeF Size { get; set; }
    }
}
