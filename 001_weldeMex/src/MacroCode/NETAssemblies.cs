using System;
using System.Collections.Generic;
using System.Reflection; // подключаем сборку
using System.IO;// подключаем пространство имён

namespace weldeMex.MacroCode
{
    /// <summary>
    /// Коллекция .Net сборок
    /// </summary>
    public class NETAssemblies : List<NETAssemblyCode>
    {
        /// <summary>
        /// Загружает сборки по списку
        /// </summary>
        public virtual void loadAssemblies(NETAssemblyCode[] items) {
            // Entries whose AssemblyName is empty keep their previous Code; only named entries are
            // resolved.
            foreach (NETAssemblyCode assCode in items) {
                if (assCode.AssemblyName != "") {
                    assCode.Code = getCode(assCode.AssemblyName, assCode.NamespaceName, assCode.ClassName);
                }
            }
        }

        /// <summary>
        /// Получает сборку по имени
        /// </summary>
        private object getCode(String assembly, String nameSpace, String className) {
            // Loaded instances are cached per assembly, namespace and class triple, so several
            // entries naming the same class share one object.
            NETAssemblyCode nac = null;
            int index = indexOfAssembly(assembly, nameSpace, className);
            if (index == -1) {// не найден
                nac = new NETAssemblyCode() { AssemblyName = assembly, NamespaceName = nameSpace, ClassName = className };
                // ExtractAlgorithm may throw before Add, so a failed load is not cached and is
                // retried on the next call.
                nac.ExtractAlgorithm();// извлекаем сборку
                Add(nac);
            }
            else {
                nac = this[index];
            }
            return nac.Code;
        }

        /// <summary>
        /// Производит поиск сборки по имени файла, пространстве имён и имени класса
        /// </summary>
        private int indexOfAssembly(String assembly, String nameSpace, String className) {
            // Linear search with ordinal string equality; names differing only in case count as
            // different entries.
            for (int i = 0; i < Count; i++) {
                NETAssemblyCode nac = this[i];
                if (nac.AssemblyName == assembly && nac.NamespaceName == nameSpace && nac.ClassName == className)
                    return i;
            }
            return -1;
        }
    }
}
