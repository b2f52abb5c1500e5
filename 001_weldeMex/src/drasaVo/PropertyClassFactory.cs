/*
 * A lazily created single instance holds prototype properties keyed by subtype, and Create hands
 * out clones so callers never share the registered objects.
 */
using System.Collections;

namespace weldeMex.drasaVo
{
	public class PropertyClassFactory
	{
		//singleton implementation
		static private PropertyClassFactory _instance = null;
		static public PropertyClassFactory Instance 
		{
			get 
			{
				if (_instance == null)
					_instance = new PropertyClassFactory();
				return _instance;
			}
		}
		private PropertyClassFactory ()
		{
			PropertyFactory pf = PropertyFactory.Instance;
			
			RegisterPropertyClass(PropertyClass.TYPE_OBJECT, new PropertyClass(PropertyClass.TYPE_OBJECT));
			RegisterPropertyClass(Property.TYPE_FONT, new PropertyFont());
		}
        
		private Hashtable items = new Hashtable();

		public void RegisterPropertyClass(int subtype, Property property)
		{
			// Hashtable.Add throws on a key that already exists, so each subtype can be registered
			// once.
			items.Add(subtype.ToString(), property);
		}

		public Property Create(int id)
		{
			// An unregistered id yields null from the table, so Clone throws a
			// NullReferenceException.
			return ((Property)items[id.ToString()]).Clone();
		}
	}
}
