
/*
 * Reports whether two byte arrays differ, returning true at the first length or element mismatch
 * and false otherwise.
 */
namespace weldeMex
{
    internal class Helper
    {
        internal static bool differs(byte[] array1, byte[] array2)
        {
            if (array1.Length != array2.Length)
                return true;
            for (int i = 0; i < array1.Length; i++)
            {
                if (array1[i] != array2[i])
                    return true;
            }
            return false;
        }
    }
}
