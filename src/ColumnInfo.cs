using System;

namespace ZALRAVAN.Wheels.Sql
{
    /// <summary>
    /// Contains information about a column: its name, type, length, nullable, default-value and primary.
    /// </summary>
    public struct ColumnInfo
    {

        /// <summary>
        /// ColumnInfo is a struct, so reading it out of a Columns dictionary yields a copy. Changes
        /// must be stored back under the same key.
        /// </summary>
        public string Name;
        public string Type;
        public bool AutoIncrement;
        public long MaxLength;
        public bool Primary;
        public bool AllowNull;
        public bool Signed;
        public string Default;

    }
}
