/*
 * Supplies the mapping rules that PersistenceFactory relies on: which properties are columns, how
 * a model type becomes a lowercase plural table name, the default ORDER BY clause, and how reader
 * rows become model objects. Rows are built by creating the model type and copying each
 * MappedProperty column by property name. NULL, bool, 64-bit integer and byte-array values get
 * adjusted on the way. Each object is then marked Unchanged so it is not written back until it
 * changes.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace PriroTec.Persistence.Factory
{
    public class PersistenceHelper
    {
        /// <summary>
        /// True when the property carries an attribute of exactly type MappedProperty; a subclass
        /// of that attribute does not count.
        /// </summary>
        public bool IsPropertyDbValid(PropertyInfo pi)
        {
            bool result = false;
            object[] properties = pi.GetCustomAttributes(false);

            foreach (object p in properties)
            {
                if (p.GetType() == typeof(MappedProperty))
                {
                    result = true;
                }
            }

            return result;
        }

        public static string TableName<T>() where T : ModelBase
        {
            return TableName(typeof(T));
        }

        /// <summary>
        /// The class name is lowercased first, a TableOptions name overrides it, and the result is
        /// pluralized, e.g. Category gives categories and Address gives addresses.
        /// </summary>
        public static string TableName(Type modelBaseType)
        {
            string tableName = modelBaseType.Name.ToLower(CultureInfo.InvariantCulture);

            TableOptions[] tableOptions = (TableOptions[])modelBaseType.GetCustomAttributes(typeof(PriroTec.Persistence.TableOptions), false);
            if (tableOptions != null && tableOptions.Length > 0)
            {
                tableName = tableOptions[0].Name.ToLower(CultureInfo.InvariantCulture);
            }

            return MakeNameDbFriendly(tableName);
        }

        /// <summary>
        /// Returns an ORDER BY with the table name prefixed, e.g. OrderBy columns name on Category
        /// give " ORDER BY categories.name", or an empty string when no OrderBy columns are set.
        /// </summary>
        public static string OrderClause<T>() where T : ModelBase
        {
            string tableName = TableName<T>();

            OrderBy[] orderBy = (OrderBy[])typeof(T).GetCustomAttributes(typeof(PriroTec.Persistence.Attributes.OrderBy), false);
            if (orderBy != null && orderBy.Length > 0 && orderBy[0].Columns.Length > 0)
            {
                return " ORDER BY " + tableName + "." + orderBy[0].Columns;
            }

            return string.Empty;
        }

        /// <summary>
        /// The suffix tests run in order and the first match wins. They compare lowercase letters
        /// on the name as passed, and only the result is lowercased. A name already ending in a
        /// single s, such as status, is left unchanged. Names need at least two characters unless
        /// they end in y or x, because the later tests take a two-character substring.
        /// </summary>
        public static string MakeNameDbFriendly(string tableName)
        {
            //Rules for pluralization
            if (tableName.Substring(tableName.Length - 1, 1).Contains("y"))//Category --> categories
            {
                tableName = tableName.Substring(0, tableName.Length - 1) + "ies";
            }
            else if (tableName.Substring(tableName.Length - 1, 1).Contains("x"))//Box --> Boxes
            {
                tableName += "es";
            }
            else if (tableName.Substring(tableName.Length - 2, 2).Contains("ch"))//Sandwich -> sandwiches
            {
                tableName = tableName.Substring(0, tableName.Length) + "es";
            }
            else if (!tableName.Substring(tableName.Length - 1, 1).Contains("s"))
            {
                tableName += "s";
            }
            else if (tableName.Substring(tableName.Length - 2, 2).Contains("ss"))//Address -> Addresses
            {
                tableName += "es";
            }

            return tableName.ToLower(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Runs the command and builds one new object of modelBaseType per row; t only fixes T.
        /// Every MappedProperty needs a result column of the same name, since each value is read as
        /// reader[p.Name].
        /// </summary>
        public PersistenceList<T> ExecuteReader<T>(T t, Type modelBaseType, MySqlCommand command)
        {
            MySqlDataReader reader = command.ExecuteReader();

            PersistenceList<T> result = new PersistenceList<T>();

            try
            {
                while (reader.Read())
                {
                    object modelObject = Activator.CreateInstance(modelBaseType);

                    IEnumerable<System.Reflection.PropertyInfo> properties = modelBaseType.GetProperties();
                    foreach (System.Reflection.PropertyInfo p in properties)
                    {
                        if (IsPropertyDbValid(p))
                        {
                            try
                            {
                                //Dirty storage value assignment fix!
                                if (reader[p.Name].GetType() == typeof(System.DBNull))
                                {
                                    if (modelBaseType.GetProperty(p.Name).PropertyType == typeof(string))
                                    {
                                        modelBaseType.GetProperty(p.Name).SetValue(modelObject, "", BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                                    }
                                }
                                else if (p.PropertyType == typeof(bool))
                                {
                                    // bool properties are filled through GetBoolean, which
                                    // converts the stored column value.
                                    modelBaseType.GetProperty(p.Name).SetValue(modelObject, reader.GetBoolean(p.Name), BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                                }
                                else if (reader[p.Name].GetType() == typeof(System.Int64) && p.PropertyType != typeof(long))
                                {
                                    // A 64-bit value, e.g. from a COUNT or BIGINT column, is
                                    // narrowed with GetInt32 for any property that is not a long.
                                    modelBaseType.GetProperty(p.Name).SetValue(modelObject, reader.GetInt32(p.Name), BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                                }
                                else if (reader[p.Name].GetType() == typeof(byte[]))
                                {
                                    // Binary values are read as text with GetString.
                                    modelBaseType.GetProperty(p.Name).SetValue(modelObject, reader.GetString(p.Name), BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                                }
                                else//Details errors DO NOT REMOVE THEST LINES.
                                {
                                    modelBaseType.GetProperty(p.Name).SetValue(modelObject, reader[p.Name], BindingFlags.Default, null, null, CultureInfo.InvariantCulture);
                                }
                            }
                            catch (Exception e)
                            {
                                // Logs the column name and both the database and model types, then
                                // rethrows so the whole read fails.
                                Logger.WriteLine("ERROR! " + p.Name + "-->" + e.Message + " --> DB Type: " + reader[p.Name].GetType().ToString() + " ModelType:" + modelBaseType.GetProperty(p.Name).PropertyType.ToString());
                                throw;
                            }

                            //Access on query
                            PriroTec.Persistence.Attributes.AccessOnQuery[] accessOnQuery = (PriroTec.Persistence.Attributes.AccessOnQuery[])p.GetCustomAttributes(typeof(PriroTec.Persistence.Attributes.AccessOnQuery), false);

                            if (accessOnQuery.Length > 0 && accessOnQuery[0].AccessOnSelect)
                            {
                                Logger.WriteLine("AccessOnQuery for select " + p.Name);

                                Type propertyType = p.GetValue(modelObject, null)?.GetType();
                            }
                        }
                    }

                    if (modelBaseType.GetProperty("RowState") != null)
                    {
                        // Loaded objects are marked Unchanged, so a later Update skips them until
                        // SetModified or SetDeleted is called.
                        modelBaseType.GetProperty("RowState").SetValue(modelObject, DataRowState.Unchanged);
                    }

                    result.Add((T)modelObject);
                }

                Logger.WriteLine("Query returned " + result.Count + " rows");
            }
            finally
            {
                // The reader is closed even when mapping a row throws.
                reader.Close();
            }

            return result;
        }
    }
}
