/*
 * Turns the integer type codes found in drawing files into fresh, empty instances of the matching
 * entity, line (foreground) or fill (background) class, all through one shared Manager. Each
 * Create method is a plain switch over the constants of its base class and calls a parameterless
 * constructor. The caller then fills the object, for example by reading it from a file or by
 * applying the current settings.
 */
namespace weldeMex.drasaVo
{
    /// <summary>
    /// Создаёт объекты, линии и фоны по кодам типов, записанным в файлах.
    /// Неизвестный код даёт null.
    /// </summary>
    public class Manager
    {
        private static Manager _instance;

        /// <summary>
        /// Creates the single instance on first access, and the private constructor keeps other
        /// code from making another.
        /// </summary>
        public static Manager Instance
        {
            get
            {
                if (_instance == null) _instance = new Manager();
                return _instance;
            }
        }

        private Manager()
        {
        }

        /// <summary>
        /// Each case returns a new object, so two calls with the same code never share an instance.
        /// A new entity kind needs a case here, or this method returns null for its code.
        /// </summary>
        public Entity CreateEntity(int type)
        {
            switch (type)
            {
                case Entity.ENTITY_LINE: return new Line();
                case Entity.ENTITY_RECTANGLE: return new ksRectangle();
                case Entity.ENTITY_ELLIPSE: return new Ellipse();
                case Entity.ENTITY_CIRCLE: return new Circle();
                case Entity.ENTITY_ARC: return new Arc();
                case Entity.ENTITY_BEZIER: return new Bezier();
                case Entity.ENTITY_CURVE: return new Curve();
                case Entity.ENTITY_PIE: return new Pie();
                case Entity.ENTITY_STRING: return new StringEntity();
                case Entity.ENTITY_IMAGE: return new ImageEntity();
                case Entity.ENTITY_NRECT: return new RegularPolygon();
                case Entity.ENTITY_BLOCK: return new Block();
                case Entity.ENTITY_POLYGON: return new Polygon();
                case Entity.ENTITY_STRING2: return new String2();
                case Entity.ENTITY_TEXT: return new MultiString();
                case Entity.ENTITY_PLINE: return new Pline();
                case Entity.ENTITY_PARAMETERIZED_BLOCK: return new ParameterizedBlock();
                case Entity.ENTITY_RECTANGLE_PARAMETERIZED_BLOCK: return new RectangleParameterizedBlock();
            }
            return null;
        }

        /// <summary>
        /// Only the pen line type has a case here, so every other code yields null.
        /// </summary>
        public Foreground CreateForeground(int type)
        {
            switch (type)
            {
                case Foreground.FOREGROUND_PEN: return new PenForeground();
            }
            return null;
        }

        /// <summary>
        /// Six fill kinds map to their classes; for example BACKGROUND_HATCH gives a new
        /// HatchBackground.
        /// </summary>
        public Background CreateBackground(int type)
        {
            switch (type)
            {
                case Background.BACKGROUND_SOLID: return new SolidBackground();
                case Background.BACKGROUND_HATCH: return new HatchBackground();
                case Background.BACKGROUND_TEXTURE: return new TextureBackground();
                case Background.BACKGROUND_GRADIENT: return new GradientBackground();
                case Background.BACKGROUND_PATH_GRADIENT: return new PathGradientBackground();
                case Background.BACKGROUND_WINDOW: return new WindowBackground();
            }
            return null;
        }
    }
}
