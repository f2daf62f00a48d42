/*
 * Builds and runs MySQL statements for model objects. Each model type maps to a table through
 * TableOptions and the pluralizing name rules in PersistenceHelper. Reads go through
 * PersistenceHelper.ExecuteReader, which turns rows into PersistenceList items marked Unchanged.
 * Writes go through Update or UpdateFast, which pick INSERT, UPDATE or DELETE from each item's
 * RowState, call BeforeSaving and AfterSaving around the write, stamp Modified and reset saved
 * rows to Unchanged. Commands are created on the one PersistanceConnection this factory holds, and
 * these methods do not open it themselves, except Query and DapperQuery, which connect and
 * disconnect around their own call.
 */
using PriroTec.Persistence.BaseClasses;
using Dapper;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace PriroTec.Persistence.Factory
{
    public class PersistenceFactory
    {
        //Fields
        private PersistanceConnection connection;
        /// <summary>
        /// Used for property filtering and row mapping; the helper keeps no state of its own, so
        /// one instance serves every call.
        /// </summary>
        private PersistenceHelper persistenceHelper = new PersistenceHelper();

        /// <summary>
        /// Each factory gets its own connection object; nothing here connects it.
        /// </summary>
        public PersistenceFactory()
        {
            connection = new PersistanceConnection();
        }

        //Properties
        public PersistanceConnection Connection
        {
            get { return connection; }
        }

        public T GetSingle<T>(T modelBase, int id)
        {
            Type type = modelBase.GetType();

            string tableName = type.Name;

            TableOptions[] tableOptions = (TableOptions[])type.GetCustomAttributes(typeof(PriroTec.Persistence.TableOptions), false);
            if (tableOptions != null && tableOptions.Length > 0)
            {
                // A TableOptions name replaces the class name before pluralizing, e.g. a
                // TableOptions name of Category becomes category and then categories.
                tableName = tableOptions[0].Name.ToLower(CultureInfo.InvariantCulture);
            }
            // Here the class name is passed without lowercasing; MakeNameDbFriendly lowercases
            // only after its suffix checks.
            tableName = PersistenceHelper.MakeNameDbFriendly(tableName);

            MySqlCommand command = connection.CreateCommand();
            command.CommandText = "SELECT " + tableName + ".*  FROM " + tableName + " WHERE id = @id";

            //Paramters
            command.Parameters.Add(new MySqlParameter("id", id));

            PriroTec.Persistence.Logger.WriteLine(command.CommandText);

            List<T> result = persistenceHelper.ExecuteReader(modelBase, type, command);

            return result.Count > 0 ? result[0] : default(T);
        }

        /// <summary>
        /// Selects every row of the model's table that satisfies whereString, which is inserted as
        /// raw SQL text, so it can name columns directly and may end with its own ORDER BY.
        /// </summary>
        public PersistenceList<T> Find<T>(T modelBase, string whereString)
        {
            Type type = modelBase.GetType();

            string tableName = type.Name;

            TableOptions[] tableOptions = (TableOptions[])type.GetCustomAttributes(typeof(PriroTec.Persistence.TableOptions), false);
            if (tableOptions != null && tableOptions.Length > 0)
            {
                tableName = tableOptions[0].Name.ToLower(CultureInfo.InvariantCulture);
            }
            tableName = PersistenceHelper.MakeNameDbFriendly(tableName);

            // Every single quote becomes a double quote, so name = 'x' is sent as name = "x",
            // which MySQL reads as a string literal under its default quoting mode.
            whereString = whereString.Replace("'", "\"");//String-encode

            MySqlCommand mySqlCommand = connection.CreateCommand();
            mySqlCommand.CommandText = "SELECT " + tableName + ".*  FROM " + tableName + " WHERE " + whereString;

            //OrderBy 
            PriroTec.Persistence.Attributes.OrderBy[] orderBy = (PriroTec.Persistence.Attributes.OrderBy[])type.GetCustomAttributes(typeof(PriroTec.Persistence.Attributes.OrderBy), false);
            // OrderBy columns from the type are appended only when the caller wrote no order by of
            // its own (checked case-insensitively); a where string ending in ORDER BY name keeps
            // that order and the attribute is ignored.
            if (!whereString.ToLower(CultureInfo.InvariantCulture).Contains("order by") && orderBy != null && orderBy.Length > 0 && orderBy[0].Columns.Length > 0)//Add order by if it is not in where string
            {
                mySqlCommand.CommandText += " ORDER BY " + orderBy[0].Columns;
            }

            if (PriroTec.Persistence.Logger.IsActive)
            {
                PriroTec.Persistence.Logger.WriteLine(mySqlCommand.CommandText);
            }

            return persistenceHelper.ExecuteReader(modelBase, type, mySqlCommand);
        }

        public PersistenceList<T> Find<T>(T modelBase, string whereString, MySqlParameter[] mysqlParameters)
        {
            Type type = modelBase.GetType();

            string tableName = type.Name;

            TableOptions[] tableOptions = (TableOptions[])type.GetCustomAttributes(typeof(PriroTec.Persistence.TableOptions), false);
            if (tableOptions != null && tableOptions.Length > 0)
            {
                tableName = tableOptions[0].Name.ToLower(CultureInfo.InvariantCulture);
            }
            tableName = PersistenceHelper.MakeNameDbFriendly(tableName);

            whereString = whereString.Replace("'", "\"");//String-encode

            MySqlCommand command = connection.CreateCommand();
            command.CommandText = "SELECT " + tableName + ".*  FROM " + tableName + " WHERE " + whereString;

            //Parameters
            command.Parameters.AddRange(mysqlParameters);

            //OrderBy 
            PriroTec.Persistence.Attributes.OrderBy[] orderBy = (PriroTec.Persistence.Attributes.OrderBy[])type.GetCustomAttributes(typeof(PriroTec.Persistence.Attributes.OrderBy), false);
            if (!whereString.ToLower(CultureInfo.InvariantCulture).Contains("order by") && orderBy != null && orderBy.Length > 0 && orderBy[0].Columns.Length > 0)//Add order by if it is not in where string
            {
                command.CommandText += " ORDER BY " + orderBy[0].Columns;
            }

            if (PriroTec.Persistence.Logger.IsActive)
            {
                PriroTec.Persistence.Logger.WriteLine(command.CommandText);
            }

            return persistenceHelper.ExecuteReader(modelBase, type, command);
        }

        /// <summary>
        /// Removes the single row whose Id matches. The table name comes from
        /// PersistenceHelper.TableName, which lowercases the class name before pluralizing. The
        /// item's RowState is not changed.
        /// </summary>
        public void Delete<T>(T t, int id)
        {
            string tableName = PersistenceHelper.TableName(t.GetType());

            MySqlCommand mySqlCommand = connection.CreateCommand();
            mySqlCommand.CommandText = "DELETE FROM " + tableName + " WHERE Id = " + id.ToString();

            if (PriroTec.Persistence.Logger.IsActive)
            {
                PriroTec.Persistence.Logger.WriteLine(mySqlCommand.CommandText);
            }

            mySqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes every row of t's table whose mapping column equals id, e.g. mapping OrderId with
        /// id 7 gives WHERE OrderId = 7; mapping is inserted as raw column text.
        /// </summary>
        public void DeleteChilds<T>(T t, string mapping, int id)
        {
            string tableName = PersistenceHelper.TableName(t.GetType());

            MySqlCommand mySqlCommand = connection.CreateCommand();
            mySqlCommand.CommandText = "DELETE FROM " + tableName + " WHERE " + mapping + " = " + id.ToString();

            PriroTec.Persistence.Logger.WriteLine(mySqlCommand.CommandText);

            mySqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the SQL without reading a result set and returns the affected-row count reported by
        /// the driver.
        /// </summary>
        public int ExecutePlainQuery(string sql)
        {
            DbCommand cmd = (DbCommand)connection.CreateCommand();
            cmd.CommandText = sql;

            if (PriroTec.Persistence.Logger.IsActive)
            {
                PriroTec.Persistence.Logger.WriteLine("Plain query: " + sql);
            }

            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Returns the first column of the first row converted to int, so sql is expected to be a
        /// COUNT or similar scalar query.
        /// </summary>
        public int NumRows(string sql)
        {
            DbCommand cmd = (DbCommand)connection.CreateCommand();
            cmd.CommandText = sql;

            if (PriroTec.Persistence.Logger.IsActive)
            {
                PriroTec.Persistence.Logger.WriteLine("NumRows query: " + sql);
            }

            return Convert.ToInt32(cmd.ExecuteScalar());
        }

        public decimal SumQuery(string sql)
        {
            DbCommand cmd = (DbCommand)connection.CreateCommand();
            cmd.CommandText = sql;

            if (PriroTec.Persistence.Logger.IsActive)
            {
                PriroTec.Persistence.Logger.WriteLine("Sum query: " + sql);
            }

            var result = cmd.ExecuteScalar();

            // SUM over no matching rows yields SQL NULL, which arrives as DBNull and is reported
            // as 0 instead of going through Convert.ToDecimal.
            if (result != null && result.GetType() != typeof(DBNull))
            {
                return Convert.ToDecimal(result);
            }
            else//System.DBNULL
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// This overload chain ends in the four-argument Update with accessOnQuery true,
        /// addWithCustomId false and no skipped properties.
        /// </summary>
        public void Update<T>(List<T> items)
        {
            Update<T>(items, false);
        }

        /// <summary>
        /// Keeps accessOnQuery on; only the id handling is chosen by the caller.
        /// </summary>
        public void Update<T>(List<T> items, bool addWithCustomId)
        {
            Update<T>(items, true, addWithCustomId);
        }

        /// <summary>
        /// Maps rows of a raw SELECT onto T with Dapper by column name. It runs on a fresh factory
        /// whose connection is opened for this call and closed in the finally block even when the
        /// query throws; this factory's own connection is not used.
        /// </summary>
        public List<T> Query<T>(string query) where T : ModelBase, new()
        {
            string sanitize = query.ToLower(CultureInfo.InvariantCulture);

            //DoS protection
            if (sanitize.Contains("/*") || sanitize.Contains("drop table") || sanitize.Contains("drop database") || sanitize.Contains("delete from") || sanitize.Contains("information_schema") || sanitize.Contains("--") || sanitize.Contains("/*") || sanitize.Trim().Contains("1=1"))
            {
                // Any query whose lowercased text contains one of the listed fragments is refused
                // before connecting, e.g. select * from t -- x throws here because of --.
                throw new Exception("Sukkel!");
            }

            PersistenceFactory pla = new PersistenceFactory();
            pla.Connection.Connect();
            try
            {
                IEnumerable<T> selectResult = SqlMapper.Query<T>(pla.Connection.GetConnection(), query);

                return new List<T>(selectResult);
            }
            finally
            {
                pla.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Like Query but without the ModelBase constraint, so any class with a parameterless
        /// constructor can receive rows; it connects and disconnects this factory's own connection
        /// rather than a new one.
        /// </summary>
        public List<T> DapperQuery<T>(string query) where T : new()
        {
            string sanitize = query.ToLower(CultureInfo.InvariantCulture);

            //DoS protection
            if (sanitize.Contains("/*") || sanitize.Contains("drop table") || sanitize.Contains("drop database") || sanitize.Contains("delete from") || sanitize.Contains("/*") || sanitize.Contains("--") || sanitize.Contains("information_schema") || sanitize.Contains("1=1") )
            {
                throw new Exception("Sukkel!");
            }

            // Disconnect runs in finally after the List constructor has enumerated every row, so
            // the result is complete before the connection closes.
            Connection.Connect();
            try
            {
                IEnumerable<T> selectResult = SqlMapper.Query<T>(Connection.GetConnection(), query);

                return new List<T>(selectResult);
            }
            finally
            {
                Connection.Disconnect();
            }
        }

        /// <summary>
        /// addWithCustomId true sends each item's own Id in INSERT statements; false inserts NULL
        /// for the id column and binds no id parameter.
        /// </summary>
        public void Update<T>(List<T> items, bool accessOnQuery, bool addWithCustomId) //addWithCustomId = true = expertmode
        {
            Update<T>(items, accessOnQuery, addWithCustomId, new string[] { });
        }

        /// <summary>
        /// Saves items in batches of 100, building one multi-statement command per batch instead of
        /// one command per item, and returns early on a null or empty list. Per-item parameter
        /// names are made unique by swapping the ##guid## marker for a fresh GUID. New ids come
        /// back as SELECT LAST_INSERT_ID() result sets read in statement order.
        /// </summary>
        public void UpdateFast<T>(List<T> items, bool accessOnQuery, bool addWithCustomId, string[] skipProperties)
        {            
            // Kept as a decimal so the count division below is not truncated: 250 items give 2.5,
            // rounded up to 3 batches of 100, 100 and 50.
            decimal takeAmount = 100;
            if (items == null || items.Count < 1)
            {
                return;
            }

            //Get T items
            T tableItem = items.FirstOrDefault();
            // The first item's runtime type decides the table and the columns for the whole list,
            // so all items are expected to share it.
            Type type = tableItem.GetType();

            //Get inf
            string tableName = type.Name;

            TableOptions[] tableOptions = (TableOptions[])type.GetCustomAttributes(typeof(PriroTec.Persistence.TableOptions), false);
            if (tableOptions != null && tableOptions.Length > 0)
            {
                tableName = tableOptions[0].Name.ToLower(CultureInfo.InvariantCulture);
            }
            tableName = PersistenceHelper.MakeNameDbFriendly(tableName);

            //Create insert string
            string insertStr = "INSERT INTO `" + tableName + "` (";
            string insertValues = "";
            string insertParams = "";

            // Only properties carrying MappedProperty become columns; ModelBase's Id and Modified
            // carry it, RowState does not.
            IEnumerable<System.Reflection.PropertyInfo> properties = type.GetProperties().Where(pi => persistenceHelper.IsPropertyDbValid(pi));

            foreach (System.Reflection.PropertyInfo pi in properties)
            {
                if (persistenceHelper.IsPropertyDbValid(pi))
                {
                    if (insertValues.Length > 0)
                    {
                        insertValues += ", ";
                        insertParams += ", ";
                    }

                    insertValues += "`" + pi.Name + "`";

                    // Without custom ids the id column gets a literal NULL, so the key comes from
                    // the database and no id parameter is bound for it below.
                    if (pi.Name.ToLower(CultureInfo.InvariantCulture) == "id" && !addWithCustomId)
                    {
                        insertParams += "null";
                    }
                    else
                    {
                        // ##guid## is a marker replaced per item, so @Name##guid## becomes @Name
                        // followed by that item's 32-character GUID, and several INSERTs in one
                        // command do not share a parameter name.
                        insertParams += "@" + pi.Name + "##guid##";
                    }
                }
            }

            insertStr = insertStr + insertValues + ") VALUES (" + insertParams + ")";

            //Create update string
            string updateStr = "UPDATE `" + tableName + "` SET ";

            foreach (System.Reflection.PropertyInfo pi in properties)
            {
                // Skipped properties are left out of the SET list but are still columns in the
                // INSERT.
                if (!skipProperties.Contains(pi.Name))
                {
                    string isNull = "@" + pi.Name + "##guid##";

                    updateStr += "`" + pi.Name + "` = " + isNull + ", ";
                }
            }

            // Drops the trailing comma and space left by the loop.
            updateStr = updateStr.Substring(0, updateStr.Length - 2);
            // The row is matched on ID, bound per item as @rowId plus the GUID.
            updateStr += " WHERE ID = @rowId##guid##";

            //Loop groups
            int cycles = (int)Math.Ceiling(items.Count / takeAmount);
            int takeAmountInt = (int)takeAmount;
            for (int j = 0; j < cycles; j++)
            {
                //Loop items
                MySqlCommand mySqlCommand = connection.CreateCommand();
                mySqlCommand.CommandText = "";
                foreach (T item in items.Skip(j * takeAmountInt).Take(Math.Min(takeAmountInt, items.Count - (j * takeAmountInt))))
                {
                    // RowState, Id, BeforeSaving and Modified are reached by name through
                    // reflection on the runtime type, so T itself needs no constraint.
                    System.Data.DataRowState state = (System.Data.DataRowState)type.GetProperty("RowState").GetValue(item, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                    int rowId = (int)type.GetProperty("Id").GetValue(item);

                    // BeforeSaving runs before any values are read into parameters, so changes it
                    // makes are saved; Modified is then stamped with the current time for every
                    // item, whatever its state.
                    type.GetMethod("BeforeSaving").Invoke(item, null);
                    type.GetProperty("Modified").SetValue(item, DateTime.Now, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);

                    //Unique string
                    string uniqueStr = Guid.NewGuid().ToString("N");

                    // States other than Added, Modified and Deleted add nothing to the batch, yet
                    // the item still gets BeforeSaving, the Modified stamp and later AfterSaving.
                    switch (state)
                    {
                        case System.Data.DataRowState.Added:
                            foreach (var pi in properties)
                            {
                                if (pi.Name.ToLower(CultureInfo.InvariantCulture) != "id" || addWithCustomId)
                                {
                                    object pValue = pi.GetValue(item, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);

                                    // A null string is inserted as an empty string; other null
                                    // values are passed to AddWithValue as they are.
                                    if (pi.PropertyType == typeof(string) && pValue == null)
                                    {
                                        pValue = "";
                                    }

                                    mySqlCommand.Parameters.AddWithValue("@" + pi.Name + uniqueStr, pValue);
                                }
                            }

                            mySqlCommand.CommandText += insertStr.Replace("##guid##", uniqueStr) + "; ";
                            // Only items without an id ask for LAST_INSERT_ID, one result set
                            // each, which keeps the queue below in the same order as those items.
                            if (rowId == 0)
                            {
                                //Read back the new id
                                mySqlCommand.CommandText += "SELECT LAST_INSERT_ID(); ";
                            }
                            break;
                        case System.Data.DataRowState.Modified:
                            foreach (var pi in properties)
                            {
                                if (!skipProperties.Contains(pi.Name))
                                {
                                    object pValue = pi.GetValue(item, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                                    string paramStr = "@" + pi.Name;

                                    // A null string is written as an empty string here, while a
                                    // null int? is written as NULL.
                                    if (pValue != null)
                                    {
                                        mySqlCommand.Parameters.AddWithValue(paramStr + uniqueStr, pValue);
                                    }
                                    else
                                    {
                                        mySqlCommand.Parameters.AddWithValue(paramStr + uniqueStr, Nullable.GetUnderlyingType(pi.PropertyType) != null ? DBNull.Value : (object)""); // Only a nullable property writes NULL
                                    }
                                }
                            }

                            mySqlCommand.CommandText += updateStr.Replace("##guid##", uniqueStr) + "; ";
                            mySqlCommand.Parameters.AddWithValue("@rowId" + uniqueStr, rowId);
                            break;
                        case System.Data.DataRowState.Deleted:
                            // Deletes carry the integer id inline and return no result set, so
                            // they add nothing to insertedIds.
                            mySqlCommand.CommandText += "DELETE FROM `" + tableName + "` WHERE Id = " + rowId.ToString() + "; ";
                            break;
                    }
                }

                //Execute
                Queue<int> insertedIds = new Queue<int>();
                // A batch holding only Unchanged or Detached items leaves the text empty and
                // nothing is sent.
                if (mySqlCommand.CommandText.Length > 0)
                {
                    if (Logger.IsActive)
                    {
                        Logger.WriteLine("QUERY: " + mySqlCommand.CommandText);
                    }

                    using (MySqlDataReader reader = mySqlCommand.ExecuteReader())
                    {
                        do
                        {
                            while (reader.Read())
                            {
                                // Every result set is drained; only the SELECT LAST_INSERT_ID()
                                // statements yield rows, one id each, queued in batch order.
                                insertedIds.Enqueue(Convert.ToInt32(reader[0]));
                            }
                        }
                        while (reader.NextResult());
                    }
                }

                //As in Update: new ids, saved rows unchanged, then call after save
                foreach (T item in items.Skip(j * takeAmountInt).Take(Math.Min(takeAmountInt, items.Count - (j * takeAmountInt))))
                {
                    System.Data.DataRowState state = (System.Data.DataRowState)type.GetProperty("RowState").GetValue(item);
                    // Ids are dequeued only for Added items whose Id is 0, in the order their
                    // SELECT statements were added, e.g. items A (Id 0), B (Id 5), C (Id 0) take
                    // the first and second queued ids for A and C.
                    if (state == System.Data.DataRowState.Added && (int)type.GetProperty("Id").GetValue(item) == 0)
                    {
                        type.GetProperty("Id").SetValue(item, insertedIds.Dequeue());
                    }
                    // Deleted items keep their Deleted state; AfterSaving runs for every item in
                    // the batch.
                    if (state == System.Data.DataRowState.Added || state == System.Data.DataRowState.Modified)
                    {
                        type.GetProperty("RowState").SetValue(item, DataRowState.Unchanged);
                    }
                    type.GetMethod("AfterSaving").Invoke(item, null);
                }
            }
        }

        /// <summary>
        /// Saves items one command at a time. RowState chooses INSERT, UPDATE or DELETE; after it
        /// runs, a new id is read back from the command and the item is marked Unchanged. When
        /// accessOnQuery is set, AccessOnQuery-marked child properties are then saved or deleted
        /// with this same factory. Only an empty list returns early; items itself must not be null.
        /// </summary>
        public void Update<T>(List<T> items, bool accessOnQuery, bool addWithCustomId, string[] skipProperties) //addWithCustomId = true = expertmode
        {
            if (items.Count == 0)
            {
                return;
            }

            T tableItem = items.FirstOrDefault();
            Type type = tableItem.GetType();

            string tableName = type.Name;

            TableOptions[] tableOptions = (TableOptions[])type.GetCustomAttributes(typeof(PriroTec.Persistence.TableOptions), false);
            if (tableOptions != null && tableOptions.Length > 0)
            {
                tableName = tableOptions[0].Name.ToLower(CultureInfo.InvariantCulture);
            }
            tableName = PersistenceHelper.MakeNameDbFriendly(tableName);

            // The INSERT and UPDATE texts are built once from the first item's type and reused
            // with each item's parameter values.
            string insertStr = "INSERT INTO `" + tableName + "` (";
            string insertValues = "";
            string insertParams = "";

            IEnumerable<System.Reflection.PropertyInfo> properties = type.GetProperties().Where(pi => persistenceHelper.IsPropertyDbValid(pi));

            foreach (var pi in properties)
            {
                if (persistenceHelper.IsPropertyDbValid(pi))
                {
                    if (insertValues.Length > 0)
                    {
                        insertValues += ", ";
                        insertParams += ", ";
                    }

                    insertValues += "`" + pi.Name + "`";

                    if (pi.Name.ToLower(CultureInfo.InvariantCulture) == "id" && !addWithCustomId)
                    {
                        insertParams += "null";
                    }
                    else
                    {
                        // Plain @Name parameters suffice here, since every item gets its own
                        // command.
                        insertParams += "@" + pi.Name;
                    }
                }
            }

            insertStr = insertStr + insertValues + ") VALUES (" + insertParams + ")";

            //Create update string
            string updateStr = "UPDATE `" + tableName + "` SET ";

            foreach (var pi in properties)
            {
                if (!skipProperties.Contains(pi.Name))
                {
                    string paramStr = "@" + pi.Name;
                    updateStr += "`" + pi.Name + "` = " + paramStr + ", ";
                }
            }

            updateStr = updateStr.Substring(0, updateStr.Length - 2);
            updateStr += " WHERE ID = @rowId";

            foreach (T item in items)
            {
                object objItem = item;

                System.Data.DataRowState state = (System.Data.DataRowState)type.GetProperty("RowState").GetValue(objItem, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                int rowId = (int)type.GetProperty("Id").GetValue(objItem);

                //Call before save
                type.GetMethod("BeforeSaving").Invoke(objItem, null);

                //Set modified (Could be overridden by extended method)
                type.GetProperty("Modified").SetValue(objItem, DateTime.Now, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);

                // A fresh command per item keeps parameter names from clashing between items.
                MySqlCommand cmd = connection.CreateCommand();

                switch (state)
                {
                    case System.Data.DataRowState.Added:
                        foreach (var pi in properties)
                        {
                            if (pi.Name.ToLower(CultureInfo.InvariantCulture) != "id" || addWithCustomId)
                            {
                                object pValue = pi.GetValue(objItem, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);

                                if (pi.PropertyType == typeof(string) && pValue == null)
                                {
                                    pValue = "";
                                }

                                cmd.Parameters.AddWithValue("@" + pi.Name, pValue);
                            }
                        }

                        cmd.CommandText = insertStr;
                        break;
                    case System.Data.DataRowState.Modified:
                        foreach (var pi in properties)
                        {
                            if (!skipProperties.Contains(pi.Name))
                            {
                                object pValue = pi.GetValue(objItem, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                                string paramStr = "@" + pi.Name;

                                if (pValue != null)
                                {
                                    cmd.Parameters.AddWithValue(paramStr, pValue);
                                }
                                else
                                {
                                    cmd.Parameters.AddWithValue(paramStr, Nullable.GetUnderlyingType(pi.PropertyType) != null ? DBNull.Value : (object)""); // Only a nullable property writes NULL
                                }
                            }
                        }

                        cmd.CommandText = updateStr;
                        cmd.Parameters.AddWithValue("@rowId", rowId);
                        break;
                    case System.Data.DataRowState.Deleted:
                        cmd.CommandText = "DELETE FROM `" + tableName + "` WHERE Id = " + rowId.ToString();
                        break;
                }

                // Unchanged or Detached items get no command text, so nothing runs for them, not
                // even the AccessOnQuery cascade; BeforeSaving, the Modified stamp and AfterSaving
                // still apply.
                if (cmd.CommandText.Length > 0)
                {
                    //Execute non query
                    if (Logger.IsActive)
                    {
                        Logger.WriteLine("QUERY: " + cmd.CommandText);
                    }

                    cmd.ExecuteNonQuery();

                    // rowId 0 means the database has just assigned the key, so an Added item with
                    // Id 0 gets LastInsertedId written back into Id; an item with an existing id
                    // keeps it.
                    if (rowId == 0 && state != System.Data.DataRowState.Deleted)
                    {
                        rowId = (int)cmd.LastInsertedId;

                        type.GetProperty("Id").SetValue(objItem, rowId);
                        type.GetProperty("RowState").SetValue(objItem, DataRowState.Unchanged, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);

                        Logger.WriteLine("Last inserted id for table " + tableName + " = " + rowId);
                    }
                    else if (rowId > 0 && state != System.Data.DataRowState.Deleted)
                    {
                        // Deleted items are not reset, so they keep Deleted after the row is gone.
                        type.GetProperty("RowState").SetValue(objItem, DataRowState.Unchanged, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                    }

                    //Access on query
                    if (accessOnQuery)
                    {
                        foreach (var pi in type.GetProperties())
                        {
                            PriroTec.Persistence.Attributes.AccessOnQuery[] accessOnQuery_ = (PriroTec.Persistence.Attributes.AccessOnQuery[])pi.GetCustomAttributes(typeof(PriroTec.Persistence.Attributes.AccessOnQuery), false);

                            // Child lists are recognised by their property type name containing
                            // PersistenceList.
                            if (accessOnQuery_.Length > 0 && pi.PropertyType.Name.Contains("PersistenceList"))
                            {
                                //PersistenceList
                                if (accessOnQuery_[0].AccessOnUpdate)
                                {
                                    object oiList = pi.GetValue(objItem, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                                    Type oiListType = oiList.GetType();

                                    // SetReferenceId receives the parent row id and the
                                    // MappedOnQuery value before the list is saved or deleted.
                                    oiListType.GetMethod("SetReferenceId").Invoke(oiList, new object[] { rowId, accessOnQuery_[0].MappedOnQuery });

                                    // For a deleted parent the child list's DeleteItems is called
                                    // instead of UpdateWithFactory.
                                    if (state != System.Data.DataRowState.Deleted)
                                    {
                                        if (Logger.IsActive)
                                        {
                                            Logger.WriteLine("AccessOnQuery update for " + pi.Name + " from " + type.Name);
                                        }

                                        oiListType.GetMethod("UpdateWithFactory").Invoke(oiList, new object[] { this });
                                    }
                                    else
                                    {
                                        if (Logger.IsActive)
                                        {
                                            Logger.WriteLine("AccessOnQuery delete for " + pi.Name + " from " + type.Name);
                                        }

                                        oiListType.GetMethod("DeleteItems").Invoke(oiList, new object[] { });
                                    }
                                }
                                else
                                {
                                    if (Logger.IsActive)
                                    {
                                        Logger.WriteLine("AccessOnQuery update for " + pi.Name + " from " + type.Name + " (Function is not called because it is turned off)");
                                    }
                                }
                            }
                            else if (accessOnQuery_.Length > 0 && pi.PropertyType.BaseType == typeof(ModelBase) && accessOnQuery_[0].AccessOnUpdate)
                            {
                                //Single Item

                                if (state != System.Data.DataRowState.Deleted)
                                {
                                    // Single child items are only ever saved; for a deleted parent
                                    // the else branch below only logs.
                                    if (Logger.IsActive)
                                    {
                                        Logger.WriteLine("AccessOnQuery update for " + pi.Name + " from " + type.Name);
                                    }

                                    // The condition above tests the property type's direct base
                                    // class, so only types deriving straight from ModelBase reach
                                    // this branch.
                                    ModelBase mbItem = (ModelBase)pi.GetValue(objItem, System.Reflection.BindingFlags.Default, null, null, CultureInfo.InvariantCulture);

                                    if (mbItem != null)
                                    {
                                        if (Logger.IsActive)
                                        {
                                            Logger.WriteLine("AccessOnQuery passtrough factory");
                                        }

                                        // A null child property is skipped; otherwise it is saved
                                        // through ModelBaseFunctions.Update with this factory.
                                        ModelBaseFunctions.Update<ModelBase>(mbItem, this);
                                    }
                                }
                                else
                                {
                                    if (Logger.IsActive)
                                    {
                                        Logger.WriteLine("AccessOnQuery delete for " + pi.Name + " from " + type.Name);
                                    }
                                }
                            }
                        }
                    }
                }

                //Call after save
                type.GetMethod("AfterSaving").Invoke(objItem, null);
            }//Next Object Item
        }
    }
}
