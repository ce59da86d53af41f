/*
 * Stores printers as JSON text in a printer table with id and content columns. Insert writes one
 * row per printer through a bound parameter, while QueryAll does not read the table and returns
 * only the built-in printer.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using weltator.hardware.printer.model;
using weltator.util;
using Debug = System.Diagnostics.Debug;

namespace weltator.module.database.dbhelper
{
    public class PrinterDao : BaseDbHelper<Printer>
    {
        public override string TableName()
        {
            return "printer";
        }

        public override void CreateTableIfNoExists()
        {
            SQLiteConnection conn = GetConn();

            bool exist = Exists();

            String createSql = "CREATE TABLE IF NOT EXISTS " + TableName()
                       + "(id integer  primary key autoincrement,content text);";
            var command = new SQLiteCommand(createSql, conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns a one-element list holding Printer.getInnerPrinter(); rows added by Insert do
        /// not appear here.
        /// </summary>
        public List<Printer> QueryAll()
        {
            return new List<Printer>{Printer.getInnerPrinter()};
        }

        public override void Insert(params Printer[] printers)
        {
            var conn = GetConn();
            SQLiteCommand command = new SQLiteCommand(conn);
            // One command object is reused, so the parameters are cleared before each row to keep
            // a single @content value.
            foreach (var printer in printers)
            {
                command.CommandText = "INSERT INTO  " + TableName() + " (content)  VALUES(@content)";
                command.Parameters.Clear();
                command.Parameters.AddWithValue("@content", JsonUtils.toJson(printer));
                command.ExecuteNonQuery();
            }

        }

        public override string DbPath()
        {
            // Printers are kept in brabera_global.db under DATA_SOURCE.
            return DATA_SOURCE + "/brabera_global.db";
        }
    }
}
