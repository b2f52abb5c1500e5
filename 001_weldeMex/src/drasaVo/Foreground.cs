/*
 * Abstract base for the outline style of a drawing entity; each subclass reports a type ID, and
 * streams hold that ID followed by the subclass's own properties. Read takes the ID the caller has
 * already read, asks Manager.Instance for a matching instance and lets that instance read the
 * rest. The transform methods and the draft hook do nothing by default, so styles without geometry
 * need not override them.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
{
    ///<summary>
    ///Фоновая заливка в drasaVo
    ///</summary>
    public abstract class Foreground : IDisposable
    {
        public const int FOREGROUND_NONE = 0;
        public const int FOREGROUND_PEN = 1;

        protected internal abstract int ID { get; }

        public virtual Foreground Clone()
        {
            return (Foreground)MemberwiseClone();
        }

        public virtual bool IsEqual(Foreground foreground)
        {
            // Compares kinds only; subclasses with settings of their own override this to compare
            // those too.
            return ID == foreground.ID;
        }

        public virtual Pen GetPen(Matrix matrix)
        {
            return null;
        }

        public virtual void Move(float dx, float dy)
        {
        }

        public virtual void Scale(PointF center, float scale)
        {
        }

        public virtual void Rotate(PointF center, float angle)
        {
        }

        public virtual void Mirror(PointF p1, PointF p2, bool doNotMirrorText)
        {
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(ID);
            WriteProperties(writer);
        }

        /// <summary>
        /// id is passed in because Write puts ID before the properties, and the caller reads it
        /// first to pick the subclass.
        /// </summary>
        public static Foreground Read(int id, BinaryReader reader)
        {
            Foreground foreground = Manager.Instance.CreateForeground(id);
            foreground.ReadProperties(reader);
            return foreground;
        }

        protected virtual void WriteProperties(BinaryWriter writer)
        {
        }

        protected virtual void ReadProperties(BinaryReader reader)
        {
        }

        public virtual void PostDraftRead(Draft draft)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
