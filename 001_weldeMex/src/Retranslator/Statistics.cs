/*
 * Keeps per-packet records (time and size) for eight categories of received and sent traffic and
 * shows them as a tree with one value column. createTree must run before Invalidate or Hide,
 * because it creates the container, tree and grid those methods use. Trim removes records older
 * than one hour from the front of each list. Each category node shows its packet count, and its
 * three children show total, largest and smallest size; getStr selects which from the node ID.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using weldeMex.KS;

namespace weldeMex.Retranslator
{
    /// <summary>
    /// Класс статистики ретранслятора
    /// </summary>
    class Statictics
    {
        /// <summary>
        /// Список строк для отображения
        /// </summary>
        public List<StatisticItem> received;
        /// <summary>
        /// getList selects these lists through node IDs 10 to 80. Trim only works correctly when
        /// records are appended in ascending time order.
        /// </summary>
        public List<StatisticItem> receivedSync;
        public List<StatisticItem> receivedAsync;
        public List<StatisticItem> send;
        public List<StatisticItem> sendCalcs;
        public List<StatisticItem> sendMessages;
        public List<StatisticItem> sendSync;
        public List<StatisticItem> sendAsync;
        
        /// <summary>
        /// Stay null until createTree runs.
        /// </summary>
        ksTree _tree;
        ksGrid _grid;
        ksContainer _con;
        Panel _panel;

        public Statictics(Panel panel)
        {
            _panel = panel;
            received = new List<StatisticItem>();
            receivedSync = new List<StatisticItem>();
            receivedAsync = new List<StatisticItem>();
            send = new List<StatisticItem>();
            sendCalcs = new List<StatisticItem>();
            sendMessages = new List<StatisticItem>();
            sendSync = new List<StatisticItem>();
            sendAsync = new List<StatisticItem>();
        }

        /// <summary>
        /// Обновить данные формы
        /// </summary>
        public void Invalidate()
        {
            _grid.Invalidate();
        }

        /// <summary>
        /// Скрыть содержимое тестового окна
        /// </summary>
        public void Hide()
        {
            _con.Hide();
        }

        /// <summary>
        /// Очистить строки устаревшей статистики
        /// </summary>
        public void Trim()
        {
            trim(received);
            trim(receivedSync);
            trim(receivedAsync);
            trim(send);
            trim(sendCalcs);
            trim(sendMessages);
            trim(sendSync);
            trim(sendAsync);
        }

        /// <summary>
        /// Получить сумму размера из списка
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public ulong getSize(List<StatisticItem> list)
        {
            // Sum of all sizes in a ulong; an empty list gives 0, which getStr shows as a blank
            // cell.
            ulong r = 0;
            foreach (StatisticItem item in list)
            {
                r += item._size;
            }
            return r;
        }

        /// <summary>
        /// Получить наименьший размер из списка
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public ulong getMin(List<StatisticItem> list)
        {
            // Starts at ulong.MaxValue so any item lowers it. An empty list returns
            // ulong.MaxValue, which getStr treats as no value.
            ulong r = ulong.MaxValue;
            foreach (StatisticItem item in list)
            {
                if (item._size < r) { r = item._size; }
            }
            return r;
        }

        /// <summary>
        /// Получить наибольший размер из списка
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public ulong getMax(List<StatisticItem> list)
        {
            // Starts at 0, so an empty list, or one where every size is 0, returns 0 and getStr
            // shows nothing.
            ulong r = 0;
            foreach (StatisticItem item in list)
            {
                if (item._size > r) { r = item._size; }
            }
            return r;
        }

        // Очистка устаревших данных из статистики
        private void trim(List<DateTime> list)
        {
            DateTime time = DateTime.Now - new TimeSpan(1, 0, 0);
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] > time)
                {
                    if (i <= 0) { return; }
                    list.RemoveRange(0, i);
                    return;
                }
            }
            list.Clear();
        }

        // Очистка устаревших данных из статистики
        private void trim(List<StatisticItem> list)
        {
            // Example: items at 10:05, 10:40 and 11:20 with the time now 11:30 give a cutoff of
            // 10:30. The first newer item is at index 1, so RemoveRange(0, 1) drops only 10:05.
            // The scan stops at the first newer item. If no item is newer, the whole list is
            // cleared.
            DateTime time = DateTime.Now - new TimeSpan(1, 0, 0);
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].time > time)
                {
                    if (i <= 0) { return; }
                    list.RemoveRange(0, i);
                    return;
                }
            }
            list.Clear();
        }

        /// <summary>
        /// Создание списка узлов
        /// </summary>
        public void createTree()
        {
            // Формат дерева
            _con = new ksContainer();
            _con.Parent = _panel;
            _con.Dock = DockStyle.Fill;
            _con.SplitterDistance = 288;
            _con.CaptionHeight = 0;

            _tree = _con.Tree;

            string[] array = new string[] {
                "Получено", 
                "Получено синхронных запросов",
                "Получено асинхронных запросов",
                "Отправлено", 
                "Отправлено расчетных пакетов",
                "Отправлено текстовых сообщений",
                "Отправлено ответов на синхронные запросы",
                "Отправлено ответов на асинхронные запросы"};

            string[] array2 = new string[] { 
                "Всего, байт", 
                "Наибольший пакет", 
                "Наименьший пакет" };

            for (int i = 0; i < array.Length; i++)
            {
                // The ID encodes the row: category i gets (i+1)*10, giving 10 to 80, and its
                // children get id+1 to id+3 in array2 order. For example, "Отправлено" is 40, with
                // total 41, largest 42 and smallest 43.
                int id = (i + 1) * 10;
                ksNode node = _tree.Add(null, id, array[i], 0);
                node.AutoHeight = false;
                node.Height = 20; // Минимальная высота строки
                node.Centering = true;

                for (int j = 0; j < array2.Length; j++)
                {
                    _tree.Add(node, id + j + 1, array2[j], 0);
                }
            }

            // Cell text is not stored; CellPaint below asks getStr for each node on every repaint.
            _grid = _con.AddGrid(100, 100);
            // Колонки со значениями
            _grid.AddColumn(0, 80, "", ContentAlignment.MiddleRight, null);

            _grid.CellPaint += (sender, e) =>
            {
                string str = getStr(e.Node);
                // Null means the node has no value, so the cell is left blank.
                if (str != null)
                {
                    // White text on the focused row, black on all others.
                    _grid.DrawString(str, e.Rect, ContentAlignment.MiddleRight, true, _grid.Font, 
                        e.Node.Focused ? Brushes.White : Brushes.Black, e.Graphics);
                }
            };

            _tree.PlusMinusDraw += (sender, e) =>
            {
                // Draws the shared plus or minus bitmap, chosen by whether the node is expanded.
                e.Graphics.DrawImage(e.Node.Expanded ? KS.Images.minus : KS.Images.plus, e.PlusMinusRect.Location);
            };
        }

        private string getStr(ksNode node)
        {
            if (node != null)
            {
                List<StatisticItem> list = this.getList(node.ID);
                if (list != null)
                {
                    // Example: node 73 maps to sendSync (73 / 10 = 7) with pno 3, so the cell
                    // shows the smallest size. Node 70 has pno 0 and shows the count. Empty or
                    // zero results return null.
                    int pno = node.ID % 10;
                    ulong result;
                    switch (pno)
                    {
                        case 0: if (list.Count > 0) { return list.Count.ToString(); } break;
                        case 1: result = getSize(list); if (result > 0) { return result.ToString(); } break;
                        case 2: result = getMax(list); if (result != 0) { return result.ToString(); } break;
                        case 3: result = getMin(list); if (result != ulong.MaxValue) { return result.ToString(); } break;
                    }
                }
            }
            return null;
        }

        // Получить список для типа статистики
        private List<StatisticItem> getList(int id)
        {
            // Integer division by 10 maps a category node and its three children to the same list.
            // IDs below 10 or above 89 give null.
            switch (id / 10)
            {
                case 1: return received;
                case 2: return receivedSync;
                case 3: return receivedAsync;
                case 4: return send;
                case 5: return sendCalcs;
                case 6: return sendMessages;
                case 7: return sendSync;
                case 8: return sendAsync;
            }
            return null;
        }

    }

    /// <summary>
    /// Элемент статистики
    /// </summary>
    class StatisticItem
    {
        public DateTime time;
        public ulong _size;
    }
}
