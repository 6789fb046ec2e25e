/*
 * Reads the Config table through an OleDb connection and compares one domain's Value1 with an
 * expected integer.
 */
using System;

using System.Data;
using System.Data.OleDb;

namespace Fenleza.Data
{
    /// <summary>
    /// Access to Config tables
    /// </summary>
    internal static class DBConfig
    {
		public static bool IsEquals(OleDbConnection AConnection, string ADomain, int AValue)
		{
            // OleDb binds the ? placeholder by position, so the parameter's name does not matter;
            // a null domain is sent as an empty string.
            OleDbDataAdapter adapter = new OleDbDataAdapter("SELECT Value1 FROM Config WHERE [Domain]=?", AConnection);
            adapter.SelectCommand.Parameters.AddWithValue("@Domain", ADomain ?? "");
			DataTable table = new DataTable();
            adapter.Fill(table);

            if (table.Rows.Count == 0)
                return false;

            DataRow row = table.Rows[0];
            if (row["Value1"] == DBNull.Value)
                return false;

			string str = row["Value1"].ToString();
			int val = 0;
			if (int.TryParse(str, out val))
				return val == AValue;

			return false;
		}
    }
}
