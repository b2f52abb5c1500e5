using System;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Drawing2D;

namespace weldeMex.drasaVo
{
  /// <summary>
  /// Класс, обеспечивающий работу с коллекцией точек.
  /// </summary>
  public class Points : ICollection<PointF>
  {
    /// <summary>
    /// Получает количество точек в коллекции
    /// </summary>
    public int Count
    {
      get { return _points.Count; }
    }

    // Возвращает false. Данная коллекция перезаписывается.
    public bool IsReadOnly
    {
      get { return false; }
    }

    /// <summary>
    /// Добавляет точку в массив.
    /// </summary>
    public void Add(PointF item)
    {
      _points.Add(item); // Точки сохранены в специальном контейнере
    }

    /// <summary>
    /// Очищает привязанную коллекцию.
    /// </summary>
    public void Clear()
    {
      _points.Clear();
    }

    /// <summary>
    /// Проверяет, содержится ли указанное значение в коллекции
    /// </summary>
    /// <param name="item">точка, на наличие которой выполняется проверка</param>
    /// <returns>true, если item содержится в коллекции</returns>
    public bool Contains(PointF item)
    {
      return _points.Contains(item);
    }

    /// <summary>
    /// Копирует коллекцию в массив.
    /// </summary>
    /// <param name="array">массив, в который выполняется копирование</param>
    /// <param name="arrayIndex">индекс в массиве, с которого начинается копирование</param>
    public void CopyTo(PointF[] array, int arrayIndex)
    {
      _points.CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Удаляет точку из массива
    /// </summary>
    /// <param name="item">удаляемая точка</param>
    /// <returns>логическое значение - успешное/неуспешное</returns>
    public bool Remove(PointF item)
    {
      return _points.Remove(item);
    }

    /// <summary>
    /// Получить итератор по коллекции точек, хранимых в массиве
    /// </summary>
    /// <returns>итератор по точкам</returns>
    public IEnumerator<PointF> GetEnumerator()
    {
      // Yielding from the list keeps the List type hidden; changing the collection during
      // enumeration still throws from the inner List.
      foreach (PointF point in _points)
        yield return point;
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// Индексатор
    /// </summary>
    /// <param name="index">индекс получаемого</param>
    /// <returns>точку по переданному индексу</returns>
    public PointF this[int index]
    {
      get { return _points[index]; }
      set { _points[index] = value; }
    }

    /// <summary>
    /// Добавить точки в коллекцию
    /// </summary>
    /// <param name="range">массив точек</param>
    public void AddRange(PointF[] range)
    {
      // A null range throws from the inner list; points are added in array order.
      _points.AddRange(range);
    }

    /// <summary>
    /// Вставить точку в коллекцию
    /// </summary>
    /// <param name="index">индекс вставки</param>
    /// <param name="point">вставляемая точка</param>
    public void Insert(int index, PointF point)
    {
      _points.Insert(index, point);
    }

    /// <summary>
    /// Вставить точки в коллекцию
    /// </summary>
    /// <param name="index">индекс вставки</param>
    /// <param name="range">массиви точек для вставки</param>
    public void InsertRange(int index, PointF[] range)
    {
      // index may equal Count, which appends the range at the end.
      _points.InsertRange(index, range);
    }

    /// <summary>
    /// Удалить точку по индексу
    /// </summary>
    /// <param name="index">индекс точки</param>
    public void RemoveAt(int index)
    {
      _points.RemoveAt(index);
    }

    /// <summary>
    /// Удалить диапазон точек
    /// </summary>
    /// <param name="index">индекс стартовой точки</param>
    /// <param name="count">количество удаляемых точек</param>
    public void RemoveRange(int index, int count)
    {
      _points.RemoveRange(index, count);
    }

    /// <summary>
    /// Нахождение индекса заданной точки в коллекции.
    /// </summary>
    /// <param name="point">точка, индекс которой необходимо узнать.</param>
    /// <returns>искомый индекс</returns>
    public int IndexOf(PointF point)
    {
      return _points.IndexOf(point);
    }

    private List<PointF> _points = new List<PointF>();
  }
}
