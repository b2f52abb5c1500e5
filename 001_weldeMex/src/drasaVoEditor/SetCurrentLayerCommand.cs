// weldeMex.ViewsEditors.cs.drasaVoEditor.SetCurrentLayerCommand
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using weldeMex.drasaVo;


namespace weldeMex.drasaVoEditor {
    /// <summary>
    /// Класс команды назначения текущего слоя
    /// </summary>
    public class SetCurrentLayerCommand : EditCommand {
        // Поля

        /// <summary>
        /// Исходные слои для объектов
        /// </summary>
        private Layer[] _layers;

        /// <summary>
        /// Индексы объектов в исходном слое
        /// </summary>
        private int[] _index;

        /// <summary>
        /// Целевой слой
        /// </summary>
        private Layer _layer;

        // Свойства

        /// <summary>
        /// Требуется обновление меток
        /// </summary>
        public override bool NeedRefreshMarks {
            // Moving entities between layers changes only which layer they are on, not their
            // geometry, so the selection marks stay valid.
            get { return false; }
        }

        // Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="draftEdit">Редактор чертежа</param>
        public SetCurrentLayerCommand(DraftEdit draftEdit)
            : base(draftEdit, Command.ID_SET_CURRENT_LAYER) {
            // текущий слой для записи
            _layer = DraftEdit.CurrentLayer;
        }

        // Методы

        /// <summary>
        /// Выполнить операцию
        /// </summary>
        protected override void OnCommit() {
            // первоначальная обработка операции
            Do();
            // базовый метод
            base.OnCommit();
        }

        /// <summary>
        /// Отменить изменения
        /// </summary>
        protected override void OnUndo() {
            // перебор всех объектов, чей слой был задействован
            for (int i = Entities.Length - 1; i >= 0; i--)
                // если слой существует
                if (_layers[i] != null) {
                    // объект
                    Entity entity = Entities[i];
                    // удаление из текущего слоя
                    _layer.RemoveAt(entity.Index);
                    // занесение в прежний слой
                    _layers[i].Insert(_index[i], entity);
                }
            // базовый метод
            base.OnUndo();
        }

        /// <summary>
        /// Повторно выполнить операцию
        /// </summary>
        protected override void OnRedo() {
            // повторная обработка операции
            Do();
            // базовый метод
            base.OnRedo();
        }

        /// <summary>
        /// Обработать операцию
        /// </summary>
        private void Do() {
            // создание массива слоев и индексов
            _layers = new Layer[Entities.Length];
            // Both arrays are rebuilt on every Do, so a redo records where each entity was at that
            // moment.
            _index = new int[Entities.Length];
            // перебор объектов
            int n = 0;
            // Position n always matches the position in Entities. An entry stays null when the
            // entity was already on the target layer, and OnUndo skips null entries.
            foreach (Entity entity in Entities) {
                // если слой объекта задействован
                if (entity.Layer != _layer) {
                    // запоминание слоя и индекса первоначального слоя
                    _layers[n] = entity.Layer;
                    // The index is read before removal. OnUndo reinserts at this exact index and
                    // walks in reverse order, so the later removals, which shifted earlier ones,
                    // are undone first.
                    _index[n] = entity.Index;
                    // удаление объекта из слоя
                    entity.Layer.RemoveAt(entity.Index);
                    // занесение объекта в текущий слой
                    _layer.Add(entity);
                }
                // n advances for skipped entities too, so the arrays stay aligned with Entities.
                n++;
            }
        }

        /// <summary>
        /// Получить коллекцию слоев
        /// </summary>
        protected override void GetLayers() {
            // базовый метод
            base.GetLayers();
            // перебор уже зарегистрированных слоев
            foreach (Layer layer in Layers)
                // если среди них найден текущий слой
                if (layer == DraftEdit.CurrentLayer)
                    // выход
                    return;
            // создание нового массива добавкой текущего
            // слоя
            Layer[] newLayers = new Layer[Layers.Length + 1];
            // The current layer is appended only when it was not already present, so each layer
            // appears once in Layers.
            Layers.CopyTo(newLayers, 0);
            // The target layer is taken from DraftEdit at this point. It is assumed to be the same
            // layer captured in the constructor.
            newLayers[newLayers.Length - 1] = DraftEdit.CurrentLayer;
            // The whole Layers array is replaced, not resized in place, so code holding the old
            // array still sees the old set of layers.
            Layers = newLayers;
        }
    }

}
