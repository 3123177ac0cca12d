/*
 * Fixed record of one table column's metadata: its position, name, declared type, not-null flag,
 * default value and primary-key flag. The internal constructor sets the values and the internal
 * getters read them back. ToString renders them in braces as key=value pairs, e.g. {position=0,
 * name=guid, type=TEXT, isNotNull=false, defaultValue=, isPrimaryKey=true} when the default is
 * null.
 */
using System;

namespace Resto.Front.Api.qualaTec.db
{
    public class ColumnInfo
    {
        private long position;
        private string name;
        private string type;
        private bool notNull;
        private object defaultValue;
        private bool primaryKey;

        internal ColumnInfo(long position, string name, string type, bool notNull, object defaultValue, bool primaryKey)
        {
            this.position = position;
            this.name = name;
            this.type = type;
            this.notNull = notNull;
            this.defaultValue = defaultValue;
            this.primaryKey = primaryKey;
        }

        internal long getPosition()
            => position;

        internal String getName()
            => name;

        internal String getType()
            => type;

        internal Boolean isNotNull()
            => notNull;

        internal object getDefaultValue()
            => defaultValue;

        internal Boolean isPrimaryKey()
            => primaryKey;

        public override string ToString()
            => "{position=" + position + ", name=" + name + ", type=" + type + ", isNotNull=" + notNull +
               ", defaultValue=" + defaultValue + ", isPrimaryKey=" + primaryKey + "}";
    }
}
