/*
 * Holds the name, full name, size, date and folder-or-file kind of one entry; each property reads
 * and writes its own private field with no checks or conversion, so any value, including null,
 * passes through unchanged.
 */
using System;

namespace BRIDAVAN_Entity
{
    public class Item_Info
    {
        #region Member
        private string m_Name;
        private string m_FullName;
        private double m_Size;
        private DateTime m_Date;
        /// <summary>
        /// Left unset, this holds Folder, because Folder is the enum's first member and has the
        /// value zero.
        /// </summary>
        private Type_Item m_Type;
        #endregion

        #region Property
        public string FullName
        {
            get { return m_FullName; }
            set { m_FullName = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public double Size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        public DateTime Date
        {
            get { return m_Date; }
            set { m_Date = value; }
        }

        public Type_Item Type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }
        #endregion
    }

    public enum Type_Item
    {
        Folder,
        File
    }
}
