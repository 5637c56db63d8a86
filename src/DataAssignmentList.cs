/*
 * Keeps an ordered list of DataAssignment entries found by key, stored in an untyped ArrayList
 * created in the constructor. Get, Remove and Update compare keys with string Equals and stop at
 * the first match. Add refuses a key that Get already finds. The DataAssignments property replaces
 * the whole content at once and reads it back as a typed array.
 */
using System;
using System.Collections;

namespace CalraVia.Foundation
{
    public class DataAssignmentList
    {
        private ArrayList dataAssignments;

        public DataAssignment[] DataAssignments
        {
            get
            {
                if (dataAssignments != null)
                    return (DataAssignment[])ArrayConvertor.ArrayListToArray(dataAssignments, typeof(DataAssignment));
                return null;
            }
            set
            {
                // A null array leaves the list unchanged. Otherwise entries are copied in order
                // without the null or duplicate-key checks that Add applies, so duplicates set
                // here make Get, Remove and Update act only on the first of them.
                if (value != null)
                {
                    dataAssignments.Clear();
                    foreach (DataAssignment dataAssignment in value)
                        dataAssignments.Add(dataAssignment);
                }
            }
        }
        #region Operators

        public DataAssignmentList()
        {
            dataAssignments = new ArrayList();
        }

        public DataAssignment Get(string Key)
        {
            if (dataAssignments != null)
            {
                // Linear scan; the first entry with an equal key wins, and a null Key argument
                // never matches, nor does a null entry or an entry with a null key.
                foreach (DataAssignment attr in dataAssignments)
                {
                    if (Key != null && Key.Equals(attr?.Key))
                        return attr;
                }
            }

            return null;
        }

        public bool Add(DataAssignment obj)
        {
            if (obj != null)
            {
                // An obj with a null Key passes this check, because Get never matches a null key.
                if ((dataAssignments != null) && (Get(obj.Key) == null))
                {
                    dataAssignments.Add(obj);

                    return true;
                }
            }

            return false;
        }

        public bool Remove(string Key)
        {
            if (dataAssignments != null)
            {
                for (int i = 0; i < dataAssignments.Count; i++)
                {
                    if (Key != null && Key.Equals(((DataAssignment)dataAssignments[i])?.Key))
                    {
                        // Returning right after RemoveAt means the index shift never affects the
                        // loop; any later entries with the same key stay.
                        dataAssignments.RemoveAt(i);

                        return true;
                    }
                }
            }

            return false;
        }

        public bool Update(DataAssignment obj)
        {
            if ((dataAssignments != null) && (obj != null))
            {
                for (int i = 0; i < dataAssignments.Count; i++)
                {
                    if (obj.Key != null && obj.Key.Equals(((DataAssignment)dataAssignments[i])?.Key))
                    {
                        // The new object takes the old one's position. A key that is not present
                        // is not added, and false is returned.
                        dataAssignments[i] = obj;

                        return true;
                    }
                }
            }

            return false;
        }

        public bool Clear()
        {
            if (dataAssignments != null)
            {
                dataAssignments.Clear();
                return true;
            }

            return false;
        }
        #endregion
    }

}
