// weldeMex.ViewsEditors.cs.drasaVo.Bezier
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo {
    /// <summary>
    /// Класс линии Безье
    /// </summary>
    public class Bezier : PointsEntity {
        // Методы

        /// <summary>
        /// Конструктор
        /// </summary>
        public Bezier()
            : base(ENTITY_BEZIER) {

        }

        /// <summary>
        /// Конструктор с заданием точек
        /// </summary>
        /// <param name="points"></param>
        public Bezier(PointF[] points)
            : base(ENTITY_BEZIER, points) {

        }

        /// <summary>
        /// Инициализация
        /// </summary>
        protected override void Init() {
            // базовый метод
            base.Init();
            // задание имени класса
            Name = "Линия Безье";
        }

        /// <summary>
        /// Получить путь фигуры
        /// </summary>
        /// <returns>Путь фигуры</returns>
        public override GraphicsPath GetPath() {
            // если точек менее двух, выход
            if (Count < 2) return null;
            // создание пути фигуры
            GraphicsPath path = new GraphicsPath();
            // вычисление пути
            try {
                // With exactly four points the path is a single cubic segment (start, two control
                // points, end), so AddBeziers is used. Any other count of two or more goes through
                // a cardinal spline that passes through every point.
                PointF[] points = GetPoints();
                if (Count == 4) path.AddBeziers(points);
                else path.AddCurve(points);
            }
            catch {
                // AddBeziers rejects point counts that are not 3n+1, and GDI+ can throw on
                // degenerate input. The half-built path is disposed and null is returned, the same
                // as the fewer-than-two-points case, so callers have to handle a null path.
                path.Dispose();
                path = null;
            }
            // возврат
            return path;
        }
    }

}
