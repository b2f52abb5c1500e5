using System.Drawing;
using System.IO;
using weldeMex.MacroCode;

namespace weldeMex.drasaVo
{
    /// <summary>
    /// Представляет спецификацию параметризированного блока
    /// </summary>
    public class ParameterizedBlockSpecification : BlockSpecification
    {
        #region Свойства

        /// <summary>
        /// Возвращает или задает код параметризованного блока
        /// </summary>
        public weldeMex.MacroCode.Code Code { get; set; }
        /// <summary>
        /// Возвращает или задает способ вставки
        /// </summary>
        public InsertAs InsertAs { get; set; }
        /// <summary>
        /// Возвращает или задает размер по умолчанию
        /// </summary>
        public SizeF DefaultSize { get; set; }
        /// <summary>
        /// Возвращает свойства блока
        /// </summary>
        public Properties Properties { get; set; }

        #endregion

        #region Конструкторы

        /// <summary>
        /// Создает новый ParameterizedBlockSpecification
        /// </summary>
        public ParameterizedBlockSpecification()
        {
            // Properties starts non-null so Read can fill it in place.
            InsertAs = InsertAs.block;
            Properties = new Properties();
        }

        #endregion

        #region Переопределенные методы

        /// <summary>
        /// Создает блок для чертежа
        /// </summary>
        /// <param name="draft">Чертеж, в котором будет создан блок</param>
        /// <returns>Созданный блок</returns>
        public override Block CreateBlock(Draft draft)
        {
            Block block = null;
            // InsertAs.block gives a plain parameterized block. Any other mode gives a rectangle
            // block sized to DefaultSize.
            if (InsertAs == InsertAs.block) block = new ParameterizedBlock(this, null);
            else
            {
                block = new RectangleParameterizedBlock(this, null);
                ((RectangleParameterizedBlock)block).Size = DefaultSize;
            }
            block.Draft = draft;
            return block;
        }

        /// <summary>
        /// Копирование ParameterizedBlockSpecification
        /// </summary>
        public override object Clone()
        {
            // As in the base Clone, internalID and Tag are not copied.
            var clone = new ParameterizedBlockSpecification();
            clone.ID = ID;
            clone.ExternalLibrary = ExternalLibrary;
            foreach (var entity in this) clone.Add(entity.Clone());
            if (Code == null)
                clone.Code = null;
            else
            {
                clone.Code = (weldeMex.MacroCode.Code)Code.Clone();
                // The cloned code is compiled or extracted again, the same as after Read.
                GetCode(clone.Code);
            }
            clone.InsertAs = InsertAs;
            clone.DefaultSize = new SizeF(DefaultSize.Width, DefaultSize.Height);
            if (Properties == null)
                clone.Properties = null;
            else
                clone.Properties = (Properties)Properties.Clone();
            return clone;
        }

        /// <summary>
        /// Производит запись в переданный BinaryWriter
        /// </summary>
        /// <param name="writer">BinaryWriter для записи</param>
        public override void Write(BinaryWriter writer)
        {
            // The extra fields follow the base data only for inline specifications. For external
            // ones they come from the library through Draft.CopyParameterizedProperties. The order
            // must match Read.
            base.Write(writer);
            if (ExternalLibrary == null)
            {
                Code.Write(writer);
                writer.Write((int)InsertAs);
                writer.Write(DefaultSize.Width);
                writer.Write(DefaultSize.Height);
                Properties.Write(writer);
            }
        }

        /// <summary>
        /// Производит чтение из переданного BinaryReader
        /// </summary>
        /// <param name="reader">BinaryReader для чтения</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            if (ExternalLibrary == null)
            {
                Code = weldeMex.MacroCode.Code.Read(reader);
                // The code is prepared right after reading, before Draft.Open runs Parameterize.
                GetCode(Code);
                InsertAs = (InsertAs)reader.ReadInt32();
                DefaultSize = new SizeF(reader.ReadSingle(), reader.ReadSingle());
                Properties.Read(reader);
            }
        }

        /// <summary>
        /// Определяет, является ли заданная спецификация эквивалентной текущей
        /// </summary>
        /// <param name="specification">Спецификация для сравнения</param>
        /// <returns>True, если спецификация эквивалентна текущей, иначе - False</returns>
        public override bool IsEqual(BlockSpecification specification)
        {
            var equal = base.IsEqual(specification);
            if (equal)
            {
                var paramSpec = specification as ParameterizedBlockSpecification;
                // A null code equals only a null code, and default sizes must match exactly.
                equal = paramSpec != null && (Code == null ? paramSpec.Code == null : Code.IsEqual(paramSpec.Code)) && InsertAs == paramSpec.InsertAs &&
                    DefaultSize == paramSpec.DefaultSize;
                if (equal)
                {
                    // Null Properties match only null Properties.
                    if (Properties == null)
                        equal = paramSpec.Properties == null;
                    else if (paramSpec.Properties == null)
                        equal = false;
                    else
                        equal = Properties.IsEqual(paramSpec.Properties);
                }
            }
            return equal;
        }

        #endregion

        #region Методы

        /// <summary>
        /// Получает алгоритм для спецификации параметризованного блока
        /// </summary>
        /// <param name="code">Код спецификации параметризованного блока</param>
        private void GetCode(weldeMex.MacroCode.Code code)
        {
            // Only CSCode and NETAssemblyCode are prepared, and other code types pass through
            // unchanged. Errors are swallowed, so a specification whose code cannot be prepared
            // still loads.
            try
            {
                if (code is CSCode)
                {
                    var csCode = code as CSCode;
                    csCode.Compile();
                }
                else if (code is NETAssemblyCode)
                {
                    var netAssemblyCode = code as NETAssemblyCode;
                    netAssemblyCode.ExtractAlgorithm();
                }
            }
            catch
            {

            }
        }

        #endregion
    }
}
