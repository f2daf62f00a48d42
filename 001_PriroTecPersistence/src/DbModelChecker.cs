/*
 * Creates or extends MySQL tables so they match model classes found by reflection. Both check-all
 * methods gather model types and open one connection through a PersistenceFactory. They build an
 * instance of each type and pass it, with that same factory, to Check, then disconnect in a
 * finally block even when a check throws. Check creates a missing table from the model's
 * properties, and adds a column for each property that has no column of that name. Existing
 * columns are never changed or removed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Factory;
using Dapper;
// ReSharper disable All

namespace PriroTec.Persistence
{
    /// <summary>
    /// Represent a table name in the database
    /// </summary>
    public class Table
    {
        /// <summary>
        /// Get/Set table name
        /// </summary>
        public string table_name { get; set; }
    }
    /// <summary>
    /// Represent a table column in the database
    /// </summary>
    public class TableColumn
    {
        /// <summary>
        /// Get/Set column name
        /// </summary>
        public string Field { get; set; }
    }

    /// <summary>
    /// Class checking the database model at startup
    /// </summary>
    public class DbModelChecker
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DbModelChecker()
        {
        }

        /// <summary>
        /// Check all models in the assembly and namespace of the given type
        /// </summary>
        /// <param name="modelType">the object type with all its properties</param>
        public void CheckAllModelsInAssemblyAndNamespaceOfType(Type modelType)
        {
            var theType = typeof(ModelBase);
            // Only exported classes in exactly modelType's namespace are taken, and only when
            // ModelBase is their base, grandparent or great-grandparent; a model four levels below
            // ModelBase is skipped.
            var types = modelType.Assembly.GetExportedTypes().Where(t =>
                    t.IsClass && ((t.BaseType== theType)||(t.BaseType?.BaseType == theType) || (t.BaseType?.BaseType?.BaseType == theType)) &&
                    t.Namespace == modelType.Namespace
                );

            var connection = new PersistenceFactory();
            connection.Connection.Connect();
            try
            {
                foreach (Type type in types)
                {
                    // Each type needs a public parameterless constructor; without one
                    // CreateInstance throws, the loop stops, and the finally block still
                    // disconnects.
                    object obj = Activator.CreateInstance(type.UnderlyingSystemType);
                    Console.WriteLine("checking " + type.Name);
                    this.Check(obj, connection);
                }
            }
            finally
            {
                connection.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Check all models in the given namespace
        /// </summary>
        /// <param name="name">the namespace name</param>
        public void CheckAllModelsInNamespace(String name)
        {
            // This scans every loaded assembly, including non-public types, and filters on
            // namespace alone; the ModelBase test follows below.
            var types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(t => t.GetTypes()).Where(t => t.IsClass && t.Namespace == name);

            var connection = new PersistenceFactory();
            connection.Connection.Connect();
            try
            {
                foreach (Type type in types)
                {
                    // Only the direct base type's name is tested, as a substring, so a class
                    // deriving from ModelBase through another model is skipped, while a base
                    // named, say, OtherModelBase passes.
                    if (type.BaseType.Name.Contains("ModelBase"))
                    {
                        object obj = Activator.CreateInstance(type.UnderlyingSystemType);
                        Console.WriteLine("checking " + type.Name);
                        this.Check(obj, connection);
                    }
                }
            }
            finally
            {
                connection.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Check if a table exists and his columns
        /// </summary>
        /// <param name="model">The Object witch mapped the database</param>
        /// <param name="f">The Object connected to database</param>
        public void Check(Object model, PersistenceFactory f)
        {
            // All queries below run on the factory's connection, which the two methods above open
            // before calling Check.
            var con = f.Connection.GetConnection();
            PersistenceHelper helper = new PersistenceHelper();

            Type t = model.GetType();
            string tableName = PersistenceHelper.TableName(t);

            // DATABASE() limits the list to the schema the connection is using; Dapper fills
            // Table.table_name from the aliased column, and the lookup below compares names
            // exactly, case included.
            List<Table> results = con.Query<Table>("SELECT table_name AS table_name FROM   information_schema.tables WHERE   table_schema = DATABASE()").ToList();

            if (results.Find(x => x.table_name == tableName) == null)
            {
                //**********add table
                string query = "CREATE TABLE `" + tableName + "` (";
                // Id is moved to the front so the auto-increment key is the first column; the rest
                // keep the order GetProperties returns.
                var pishList = t.GetProperties().ToList().FindAll(x => x.Name == "Id");
                pishList.AddRange(t.GetProperties().ToList().FindAll(x => x.Name != "Id"));
                foreach (var pi in pishList)
                {
                    if (helper.IsPropertyDbValid(pi))
                    {
                        Console.WriteLine("Checking property: " + pi.Name + " type:" + pi.PropertyType + "...OK");
                        query += "`" + pi.Name + "` ";

                        // The test ignores case, so a property named ID, which sits among the
                        // later properties, also becomes an auto-increment column.
                        if (pi.Name.ToLower() != "id")
                        {
                            if (pi.PropertyType == typeof(Int32))
                            {
                                query += "int(11) NOT NULL DEFAULT 0";
                            }
                            else if (pi.PropertyType == typeof(String))
                            {
                                query += "varchar(100) NOT NULL DEFAULT ''";
                            }
                            else if (pi.PropertyType == typeof(DateTime))
                            {
                                query += "datetime NOT NULL";
                            }
                            else if (pi.PropertyType == typeof(decimal))
                            {
                                query += "decimal(10,2) NOT NULL DEFAULT 0";
                            }
                            else if (pi.PropertyType == typeof(bool))
                            {
                                query += "tinyint(1) NOT NULL DEFAULT 0";
                            }
                            else if (pi.PropertyType.BaseType == typeof(Enum))
                            {
                                query += "int NOT NULL DEFAULT 0";
                            }
                            else if (pi.PropertyType == typeof(byte[]))
                            {
                                query += "blob NOT NULL";
                            }
                        }
                        else
                        {
                            query += "int(11) NOT NULL AUTO_INCREMENT";
                        }

                        // Every column ends with a comma that the key clause follows; a model with
                        // Id and a string Name yields CREATE TABLE `T` (`Id` int(11) NOT NULL
                        // AUTO_INCREMENT, `Name` varchar(100) NOT NULL DEFAULT '', PRIMARY KEY
                        // (`Id`) ).
                        query += ", ";
                    }
                }

                query += "PRIMARY KEY (`Id`) ) ";

                Console.WriteLine("Adding table "+tableName);
                Console.Write(query);
                f.ExecutePlainQuery(query);
            }
            else
            {
                // SHOW columns returns one row per column, and Dapper maps its Field column onto
                // TableColumn.Field.
                List<TableColumn> results2 = con.Query<TableColumn>("SHOW columns FROM `" + tableName + "`").ToList();

                foreach (var pi in t.GetProperties())
                {
                    // A column is added only when the property passes IsPropertyDbValid and no
                    // existing column has exactly its name, case included.
                    if (results2.Find(x => x.Field == pi.Name) == null && helper.IsPropertyDbValid(pi))
                    {
                        Console.WriteLine("Adding property: " + pi.Name + " type:" + pi.PropertyType + " " + tableName);

                        string query2 = "";
                        if (pi.PropertyType == typeof(Int32))
                        {
                            query2 += "int(11) NOT NULL DEFAULT 0";
                        }
                        else if (pi.PropertyType == typeof(String))
                        {
                            query2 += "varchar(100) NOT NULL DEFAULT ''";
                        }
                        else if (pi.PropertyType == typeof(DateTime))
                        {
                            // Added columns differ from created ones: datetime and tinyint here
                            // allow NULL but carry defaults, and blob is nullable, so existing
                            // rows get the default or NULL.
                            query2 += "datetime DEFAULT '0001-01-01'";
                        }
                        else if (pi.PropertyType == typeof(decimal))
                        {
                            query2 += "decimal(10,2)  NOT NULL DEFAULT 0";
                        }
                        else if (pi.PropertyType == typeof(bool))
                        {
                            query2 += "tinyint(1) DEFAULT 0";
                        }
                        else if (pi.PropertyType.BaseType == typeof(Enum))
                        {
                            query2 += "int NOT NULL DEFAULT 0";
                        }
                        else if (pi.PropertyType == typeof(byte[]))
                        {
                            query2 += "blob";
                        }

                        // Each missing column runs as its own statement at once, e.g. ALTER TABLE
                        // `T` ADD `Price` decimal(10,2)  NOT NULL DEFAULT 0.
                        string query = "ALTER TABLE `" + tableName + "` ADD `" + pi.Name + "` " + query2;
                        f.ExecutePlainQuery(query);
                    }
                }
            }
        }
    }
}
