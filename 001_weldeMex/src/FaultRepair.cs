using System;
using System.Collections.Generic;
using System.Threading;
using weldeMex.ProjectControl;
using weldeMex.ProjectStorage;

namespace weldeMex
{
	/// <summary>
	/// Текущие признаки "Отказ-ремонт": run() запускает опрос хранилища проекта, новое состояние
	/// читается, только когда меняется время последней записи.
	/// </summary>
	public class FaultRepair
	{
		private const int PERIOD = 10000;

		private static FaultRepair _instance;
		private static readonly object _lock = new object();

		public static FaultRepair Instance
		{
			get
			{
				lock (_lock)
				{
					if (_instance == null)
						_instance = new FaultRepair();
					return _instance;
				}
			}
		}

		/// <summary>Последнее прочитанное состояние; null, пока ничего не прочитано</summary>
		internal FaultRepairItems _items;

		private DateTime _time = DateTime.MinValue;
		private Timer _timer;

		private FaultRepair()
		{
		}

		/// <summary>Запускает опрос; повторный вызов ничего не делает</summary>
		public void run()
		{
			lock (_lock)
			{
				if (_timer == null)
					_timer = new Timer(delegate(object state)
					{
						// Ошибки хранилища уже записаны в журнал Storages; следующий опрос повторит
						try { check(Storages.Instance); } catch { }
					}, null, 0, PERIOD);
			}
		}

		/// <summary>Читает состояние из хранилища, если время последней записи изменилось</summary>
		internal void check(IProjectStorage storage)
		{
			DateTime time = storage.getFaultRepairTime();
			if (_items != null && time == _time)
				return;
			FaultRepairItems items = new FaultRepairItems();
			items.time = time;
			items.items = FaultRepairItems.readItems(storage.getFaultRepair());
			_items = items;
			_time = time;
		}

		private FaultRepairState getState(byte device, ushort id)
		{
			FaultRepairItems items = _items;
			if (items != null)
				foreach (FaultRepairItemState item in items.items)
					if (item.device == device && item.id == id)
						return item.state;
			return FaultRepairState.None;
		}

		public bool isFault(byte device, ushort id)
		{
			return isFault(getState(device, id));
		}

		public bool isRepair(byte device, ushort id)
		{
			return isRepair(getState(device, id));
		}

		public static bool isFault(FaultRepairState state)
		{
			return ((int)state & (int)FaultRepairState.Fault) != 0;
		}

		public static bool isRepair(FaultRepairState state)
		{
			return ((int)state & (int)FaultRepairState.Repair) != 0;
		}

		public static FaultRepairState invertFault(FaultRepairState state)
		{
			return (FaultRepairState)((int)state ^ (int)FaultRepairState.Fault);
		}

		public static FaultRepairState invertRepair(FaultRepairState state)
		{
			return (FaultRepairState)((int)state ^ (int)FaultRepairState.Repair);
		}
	}

	/// <summary>
	/// Истории тегов, собранные из записей журнала "Отказ-ремонт". Тег, которого нет в следующей
	/// записи, получает состояние None, так что его период заканчивается.
	/// </summary>
	public class FaultRepairHistory : List<ItemHistory>
	{
		public FaultRepairHistory() : this(Storages.Instance.getFaultRepairHistory())
		{
		}

		internal FaultRepairHistory(FaultRepairItems[] records)
		{
			Dictionary<int, ItemHistory> map = new Dictionary<int, ItemHistory>();
			if (records == null) return;
			foreach (FaultRepairItems record in records)
			{
				Dictionary<int, FaultRepairState> states = new Dictionary<int, FaultRepairState>();
				foreach (FaultRepairItemState item in record.items)
				{
					int key = (item.device << 16) | item.id;
					states[key] = item.state;
					if (!map.ContainsKey(key))
					{
						map[key] = new ItemHistory() { device = item.device, id = item.id };
						Add(map[key]);
					}
				}
				foreach (KeyValuePair<int, ItemHistory> pair in map)
				{
					FaultRepairState state;
					if (!states.TryGetValue(pair.Key, out state))
						state = FaultRepairState.None;
					ItemHistory history = pair.Value;
					if (history.Count == 0 || history[history.Count - 1].state != state)
						history.Add(new ItemState() { time = record.time, state = state });
				}
			}
		}
	}
}
