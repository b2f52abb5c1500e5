/*
 * Maps trimmed, non-empty entity IDs of a draft to every entity carrying that ID, so several
 * entities can share one ID and be read or written together, for example from a mimic diagram.
 * Assigning Draft throws the map away and rebuilds it by walking every entity of every layer.
 * After that, AddEntity and the two Remove overloads keep the map current. PropertyFactory holds
 * one prototype per property type and hands out clones of them, keyed by the type number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Список всех объектов (ID) на чертеже
    /// </summary>
    public class ID_List
    {
        /// <summary>
        /// Only the Draft setter writes this field, so the map reflects the last draft assigned, or
        /// stays empty when that draft was null.
        /// </summary>
        Draft _draft = null;
        public Draft Draft
        {
            set
            {
                _draft = value;
                _entities.Clear();

                if (_draft != null)
                    GetEntityNames();
            }
            get { return _draft; }
        }

        /// <summary>
        /// Counts distinct IDs, not entities: three entities sharing the ID "pump" count as one.
        /// </summary>
        public int Count
        {
            get { return _entities.Count; }
        }

        public ID_List(Draft draft)
        {
            this.Draft = draft;
        }

        /// <summary>Добавить объект в коллекцию</summary>
        /// <param name="id">Идентификатор объекта</param>
        /// <param name="entity">Объект</param>
        public void AddEntity(string id, Entity entity)
        {
            List<Entity> entities;
            _entities.TryGetValue(id, out entities);
            // The first entity for an ID creates its list and later ones append to it; adding the
            // same entity twice is not filtered out. A null id throws from the dictionary lookup.
            if ( entities == null )
            {
                entities = new List<Entity>();
                _entities.Add(id, entities);
            }
            entities.Add(entity);      
        }

        /// <summary> Очистить список </summary>
        public void Clear()
        {
            _entities.Clear();
        }

        /// <summary>Найти объект</summary>
        /// <param name="id">Идентификатор объекта</param>
        public List<Entity> GetID(string id)
        {
            // Returns the internal list itself, or null when the ID is unknown, so changing the
            // returned list changes the map.
            List<Entity> entities;
            _entities.TryGetValue(id, out entities);
            return entities;
        }

        /// <summary>
        /// Возвращает значение свойства, например, для отображения в мнемосхеме
        /// </summary>
        /// <param name="entityID">Идентификатор объекта</param>
        public Property GetProperty(string entityID, int propertyID, int index)
        {
            List<Entity> entities;
            if (_entities.TryGetValue(entityID, out entities) && entities.Count > 0)
            {
                // A nonzero propertyID takes the instance from Property.Properties, loads it
                // through GetValue from the first entity only, and returns that instance.
                if (propertyID != 0)
                {
                    Property property = Property.Properties[propertyID];
                    property.GetValue(property, entities[0]);
                    return property;
                }
               
                // With propertyID zero, index selects from the block's own property list. An
                // unknown ID, an empty list, or a first entity that is not a ParameterizedBlock
                // all give null.
                ParameterizedBlock block = entities[0] as ParameterizedBlock;
                if (block != null)
                {
                    return block.Properties[index];
                }
           }
            return null;
        }

        /// <summary>
        /// Назначает содержимое свойства, например, для задания значений в мнемосхеме
        /// </summary>
        /// <param name="id">Идентификатор объекта</param>
        /// <param name="property">Свойство</param>
        public void SetProperty(string id, Property property)
        {
            List<Entity> entities;
            if (_entities.TryGetValue(id, out entities))
            {
                // Writes the value to every entity with this ID, whereas GetProperty reads only
                // the first one; an unknown ID is silently ignored.
                foreach (Entity entity in entities)
                    property.SetValue(property, entity);
            }
        }

        /// <summary>
        /// Удаляет элемент из коллекции по имени (по ID)
        /// </summary>
        public bool Remove(string id)
        {
            // Drops the ID together with all of its entities at once.
            return _entities.Remove(id);
        }

        /// <summary>
        /// Удаляет элемент из коллекции по ссылке
        /// </summary>
        public bool Remove(Entity entity)
        {
            List<Entity> entities;
            // Trims the stored ID the same way GetEntityNames does, so an entity whose ID has
            // surrounding spaces is still found under its trimmed key.
            string id = entity.ID != null ? entity.ID.Trim() : null;
            if (id != null && _entities.TryGetValue(id, out entities) && entities.Remove(entity))
            {
                // Removing the last entity also removes the key, so GetIDs and Count never report
                // an ID with no entities after this path.
                if (entities.Count == 0)
                    _entities.Remove(id);
                return true;
            }
            return false;
        }

        public string[] GetIDs()
        {
            return _entities.Keys.ToArray();
        }

        /// <summary>
        /// Формирует список имен объектов на чертеже (ID)
        /// </summary>
        private void GetEntityNames()
        {
            // Entities whose ID is null or whitespace only are skipped and therefore cannot be
            // looked up by ID.
            foreach (var layer in _draft.Layers)
                foreach (var entity in layer)
                {
                    if (entity.ID != null)
                    {
                        string id = entity.ID.Trim();
                        if (id != "") AddEntity(id, entity);
                    }
                }
        }

        /// <summary>Cловаря "Имя" - "Ссылки" на объекты</summary>
        private Dictionary<string, List<Entity>> _entities = new Dictionary<string, List<Entity>>();
    }


    /// <summary>
    /// Keeps one prototype per property type, built on the first access to Instance, and returns
    /// clones of them through Create.
    /// </summary>
    public class PropertyFactory
    {
        private static PropertyFactory _instance;

        /// <summary>
        /// Registers every built-in property type. A second prototype with the same Type would make
        /// Hashtable.Add throw here.
        /// </summary>
        private PropertyFactory()  
        {
            RegisterProperty(new PropertyBool());
            RegisterProperty(new PropertyByte());
            RegisterProperty(new PropertySByte());
            RegisterProperty(new PropertyUInt16());
            RegisterProperty(new PropertyUInt32());
            RegisterProperty(new PropertyUInt64());
            RegisterProperty(new PropertyInt16());
            RegisterProperty(new PropertyInt32());
            RegisterProperty(new PropertyInt64());
            RegisterProperty(new PropertyDecimal());
            RegisterProperty(new PropertySingle());
            RegisterProperty(new PropertyDouble());
            RegisterProperty(new PropertyChar());
            RegisterProperty(new PropertyString());
            RegisterProperty(new PropertyColor());
            RegisterProperty(new PropertyFont());
            RegisterProperty(new PropertyFormat());
            RegisterProperty(new PropertyPoint());
            RegisterProperty(new PropertyArray());
            RegisterProperty(new PropertyEnum());
            RegisterProperty(new PropertyAlignment());
            RegisterProperty(new PropertyDashStyle());
            RegisterProperty(new PropertyHatchStyle());
            RegisterProperty(new PropertyWrapMode());
            RegisterProperty(new PropertyDateTime());
        }

        Hashtable items = new Hashtable();   // Тип : ссылка Property

        public static PropertyFactory Instance  
        {
            get 
            {
                if (_instance == null)  _instance = new PropertyFactory();
                return _instance;
            }
        }

        public void RegisterProperty(Property property)  
        {
            // The key is the string form of property.Type, and Create builds its key from the int
            // the same way, so a lookup matches only when Type prints as that number.
            items.Add(property.Type.ToString(), property);
        }

        public Property Create(int type)  
        {
            // An unregistered type gives null from the Hashtable, and the Clone call then throws
            // NullReferenceException.
            return ((Property)items[type.ToString()]).Clone();
        }
    }
}
