/*
 * Records each entity's layer and index while removing it, so that Restore can put the entities
 * back where they were.
 */
using weldeMex.drasaVo;
using System.Collections.Generic;

namespace weldeMex.drasaVoEditor
{
    //данные удалённого объекта
    class Data
    {
        public Entity entity;
        public Layer layer;
        public int index;

        public static Data[] Remove(Entity[] entities)
        {
            List<Data> list = new List<Data>();
            foreach (Entity entity in entities)
            {
                // The index is read just before this entity is removed, after earlier ones in the
                // array are gone. Restore walks backwards so that each insert sees the layer as it
                // was when that entry was recorded.
                list.Add(new Data() { entity = entity, layer = entity.Layer, index = entity.Index });
                entity.Layer.RemoveAt(entity.Index);
            }
            return list.ToArray();
        }

        public static void Restore(Data[] list)
        {
            for (int i = list.Length - 1; i >= 0; i--)
            {
                Data data = list[i];
                data.layer.Insert(data.index, data.entity);
            }
        }
    }
}
