using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace weldeMex.Device
{
	/// <summary>
	/// Класс словаря меток.
	/// </summary>
	public class Dictionary
	{
		/// <summary>
		/// Keys are stored as "group/name" and values as the raw text after '='.
		/// </summary>
		Dictionary<string, string> _collection;

		/// <summary>
		/// Имя (название) словаря.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Время изменения файла словаря.
		/// </summary>
		public DateTime Time { get; private set; }

		/// <summary>
		/// Конструктор класса.
		/// </summary>
		public Dictionary(string fileName)
		{
			_collection = new Dictionary<string, string>();
			Time = File.GetLastWriteTime(fileName);
			Name = Path.GetFileNameWithoutExtension(fileName);

			int i = 0;

			// Up to three read attempts, 100 ms apart; the third failure is rethrown to the
			// caller.
			while (true)
			{
				try
				{
					var lines = File.ReadAllLines(fileName, Encoding.GetEncoding(1251));
					var group = "";

					foreach (var line in lines)
					{
						// Blank lines are skipped, so line[0] below always exists.
						if (line.Trim() == "")
							continue;

						var i2 = line.IndexOf('=');

						if (i2 == -1)
						{
							// "[Main]" sets group "Main" by dropping the first and last
							// characters. Lines before any header go under the empty group, giving
							// keys like "/name".
							if (line[0] == '[')
								group = line.Substring(1, line.Length - 2);
						}
						else
						{
							// Splits at the first '=' only: "a=b=c" under group G gives key "G/a"
							// and value "b=c". A duplicate key makes Add throw.
							_collection.Add(group + '/' + line.Substring(0, i2), line.Substring(i2 + 1));
						}
					}
				}
				catch
				{
					if (i == 2)
						throw;

					i++;
					Thread.Sleep(100);
					continue;
				}

				break;
			}
		}

		/// <summary>
		/// Получить значение по ключу.
		/// </summary>
		public string GetValue(string key)
		{
			string result = null;
			
			if (_collection.TryGetValue(key, out result))
				return result;

			return null;
		}

		#region ---=== Статические функции ===---

		/// <summary>
		/// Получает список словарей из указанного каталога.
		/// </summary>
		public static Dictionary[] GetDictionaries(string directory)
		{
			// Files that fail to load are skipped, and a missing directory gives an empty array.
			List<Dictionary> a = new List<Dictionary>();

			try
			{
				var dics = Directory.GetFiles(directory);

				foreach (var fileName in dics)
				{
					try
					{
						a.Add(new Dictionary(fileName));
					}
					catch
					{
					}
				}
			}
			catch
			{
			}

			return a.ToArray();
		}

		/// <summary>
		/// Получает каталог для расположения словарей из информации о расположении в файлу исполняемого модуля.
		/// </summary>
		public static string GetDirectory(string executablePath)
		{
			return Path.GetDirectoryName(executablePath) + "\\Dictionaries";
		}

		#endregion
	}
}
