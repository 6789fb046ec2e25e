/*
 * Base types for building SQL text: DBQuery names a table and exposes the statement through an
 * abstract SQL property, and DBValueQuery collects column names with matching SQL literal values
 * for a derived class to assemble.
 */
using System;
using System.Collections;

using System.Globalization;

namespace Fenleza.Data
{
    public abstract class DBQuery
    {
        public string TableName;

        /// <summary>
        /// Must be overridden in a derived class
        /// </summary>
        public abstract string SQL{get;}
    }

    public abstract class DBValueQuery : DBQuery
    {
        /// <summary>
        /// Parallel lists: each Add appends to both, so index i of Columns matches index i of
        /// Values.
        /// </summary>
        protected ArrayList Columns;
        protected ArrayList Values;

        /// <summary>
        /// Must run before any Add, since both lists start null.
        /// </summary>
        protected void Create()
        {
            Columns = new ArrayList();
            Values = new ArrayList();
        }

        public void	Add(string AColumn, string AValue)
        {
            Columns.Add(AColumn);
            Values.Add(Quote(AValue));
        }
        public void	Add(string AColumn, double AValue)
        {
            Columns.Add(AColumn);
            // Invariant culture keeps the decimal point a dot, e.g. 1.5 stays 1.5 under a culture
            // that writes 1,5.
            Values.Add(AValue.ToString(CultureInfo.InvariantCulture.NumberFormat));
        }
        public void	Add(string AColumn, int AValue)
        {
            Columns.Add(AColumn);
            Values.Add(AValue.ToString());
        }
        // add time
        public void Add(string AColumn, DateTime ATime)
        {
            Columns.Add(AColumn);
            Values.Add("'" + DBMan.GetSQLTimeStr(ATime) + "'");
        }
        public void	Add(string AColumn, bool AValue)
        {
            // True is stored as -1 and false as 0.
            if( AValue )
                Add(AColumn, -1);
            else
                Add(AColumn, 0);
        }
        // add guid
        public void Add(string AColumn, Guid AGuid)
        {
            Columns.Add(AColumn);
            Values.Add("'{" + AGuid.ToString().ToUpper() + "}'");
        }

        // internal methods
        private string Quote(string str)
        {
            return DBMan.Quote(str);
        }
    }
}
