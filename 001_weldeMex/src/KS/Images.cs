using System.Drawing;

namespace weldeMex.KS
{
    /// <summary>
    /// Коллекция встроенных графических объектов
    /// </summary>
    public class Images
    {
        /// <summary>
        /// Значок минуса в дереве
        /// </summary>
        public static Image minus = new Bitmap(Properties.Resources.minus);

        /// <summary>
        /// Значок плюса в дереве
        /// </summary>
        public static Image plus = new Bitmap(Properties.Resources.plus);

        /// <summary>
        /// Значок папки в дереве
        /// </summary>
        public static Image folder = new Bitmap(Properties.Resources.folder);
    }
}
