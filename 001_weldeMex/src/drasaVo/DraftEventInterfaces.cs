/*
 * Declares one single-method interface per draft event: load, timer tick, key press, entity enter,
 * entity leave and mouse click. Load and timer handlers receive the Draft; the others receive the
 * DraftView plus the event details.
 */
namespace weldeMex.drasaVo
{
    // Интерфейсы, которые реализуют классы событий чертежа (CSCode или .Net сборка), см. DraftEvents.

    public interface IOnLoad
    {
        void OnLoad(Draft draft);
    }

    public interface IOnTimer
    {
        void OnTimer(Draft draft);
    }

    public interface IOnKeyPress
    {
        void OnKeyPress(DraftView view, char key);
    }

    public interface IOnEntityEnter
    {
        void OnEntityEnter(DraftView view, Entity entity);
    }

    public interface IOnEntityLeave
    {
        void OnEntityLeave(DraftView view, Entity entity);
    }

    public interface IOnMouseClick
    {
        void OnMouseClick(DraftView view, int button, float x, float y);
    }
}
