/*
 * Four plain holder classes, identical except for the type of Value (bool, double, int or string),
 * each pairing an Index with that value and a free-text Description. None has a constructor or
 * logic, so Description and a string Value start as null, and numeric or bool values start as zero
 * or false.
 */
using System;

namespace SYRELIX.domain.CollectionPatterns
{
    public class EnumBoolPattern
    {
        /// <summary>
        /// Being a byte, Index can hold only 0 to 255.
        /// </summary>
        public byte Index
        {
            get;
            set;
        }

        public bool Value
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }

    public class EnumDoublePattern
    {
        public byte Index
        {
            get;
            set;
        }

        public double Value
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }

    public class EnumIntPattern
    {
        public byte Index
        {
            get;
            set;
        }

        public int Value
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }

    public class EnumStringPattern
    {
        public byte Index
        {
            get;
            set;
        }

        public string Value
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
}
