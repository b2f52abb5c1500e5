/*
 * A background that clears the entity's path to fully transparent pixels instead of painting over
 * them. It has no properties, so its write and read methods are empty.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace weldeMex.drasaVo
{
  /// <summary>
  /// Задний фон.
  /// </summary>
  public class WindowBackground : Background
  {
    protected internal override Int32 ID
    {
      get { return BACKGROUND_WINDOW; }
    }

    public override bool IsEqual(Background background)
    {
      WindowBackground b = background as WindowBackground;
      return (b != null && ID == b.ID);
    }

    public override void Render(Graphics graphics, Entity entity, GraphicsPath path, Matrix matrix)
    {
      CompositingMode old = graphics.CompositingMode;

      // With SourceCopy, the transparent colour replaces the pixels rather than blending into
      // them, and a blend would leave them unchanged.
      graphics.CompositingMode = CompositingMode.SourceCopy;
      using (SolidBrush brush = new SolidBrush(Color.Transparent))
        graphics.FillPath(brush, path);

      // The previous mode is restored so that later drawing blends as before.
      graphics.CompositingMode = old;
    }

    public override bool IsTransparentForMouseClick()
    {
      // Clicks on this background do not hit the entity.
      return true;
    }

    protected override void WriteProperties(BinaryWriter writer)
    {
    }

    protected override void ReadProperties(BinaryReader reader)
    {
    }
  }
}
