using System;
using System.Collections;

namespace CalraVia.Foundation
{
    public class ArrayConvertor
    {
        /// <summary>
        /// Returns the items of the list as an array of the given element type.
        /// </summary>
        public static Array ArrayListToArray(ArrayList list, Type elementType)
        {
            return list.ToArray(elementType);
        }
    }
}
