/*
 * Static helpers that read model objects from the database through Dapper and return them as
 * PersistenceList or List collections, and that write single items by setting their RowState
 * before handing them to PersistenceFactory.Update. Most methods create their own
 * PersistenceFactory, connect, and disconnect in a finally block. Overloads that take a factory
 * use the caller's connection and leave it open. Most read methods build SQL text from
 * PersistenceHelper's table name and order clause, pass it through checkQuery, and log it when
 * Logger is active. Join methods reflect over properties marked with the Join attribute to build
 * joined SELECTs, then use Dapper multi-mapping to put each joined object into a property of the
 * main model.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.Factory;
using Dapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;


namespace PriroTec.Persistence.BaseClasses
{
    /// <summary>
    /// Has no fields or instance members, so calls share no state except the connection of a
    /// factory the caller passes in.
    /// </summary>
    public class ModelBaseFunctions
    {
        #region Base queries

        /// <summary>
        /// Queries the database and returns a List of Type T. Will create it's own PersistenceFactory() and will disconnect immediately when done.
        /// When an existing factory is specified, it will NOT disconnect after the query.
        /// </summary>
        /// <param name="f">existing connection</param>
        public static List<T> Query<T>(string query, object parameters, PersistenceFactory f = null) where T : class
        {
            // Records whether this call opened the connection, so only a factory created here is
            // disconnected; a caller's factory stays connected for further work.
            bool f_created = false;
            // Runs before any connection is made, so a rejected query never opens one.
            checkQuery(query);

            if (f == null)
            {
                f = new PersistenceFactory();
                f.Connection.Connect();
                f_created = true;
            }

            try
            {
                // ToList reads every row before the connection may be closed below. The properties
                // of the parameters object become named parameters; for example, new { Id = 5 }
                // binds @Id. Because T only has to be a class, any type whose properties match the
                // column names can be filled.
                var ret = f.Connection.GetConnection().Query<T>(query, parameters).ToList();
                if (f_created)
                {
                    f.Connection.Disconnect();
                }
                return ret;
            }
            catch (Exception ex)
            {
                // A connection opened here is also closed on failure before the exception leaves
                // the method.
                if (f_created)
                {
                    f.Connection.Disconnect();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Selects every column of the model's table, e.g. table Orders gives "SELECT Orders.* FROM
        /// Orders " followed by the model's order clause. No caller text is involved, so checkQuery
        /// is not called.
        /// </summary>
        public static PersistenceList<T> All<T>() where T : ModelBase, new()
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                var cn = f.Connection.GetConnection();
                string tableName = PersistenceHelper.TableName<T>();
                string orderClause = PersistenceHelper.OrderClause<T>();

                string query = "SELECT " + tableName + ".* FROM " + tableName + " " + orderClause;
                if (Logger.IsActive)
                {
                    Logger.WriteLine(query);
                }
                // Dapper buffers by default, so all rows are in memory before the finally block
                // disconnects, and Count() only counts that list.
                IEnumerable<T> objects = cn.Query<T>(query);
                if (Logger.IsActive)
                {
                    Logger.WriteLine(string.Format("returned {0} rows", objects.Count()));
                }
                return new PersistenceList<T>(objects);
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }
        /// <summary>
        /// The where text is appended after WHERE as given, e.g. "Price &gt; 10" on Products gives
        /// "SELECT Products.* FROM Products WHERE Price &gt; 10". The whole query then goes through
        /// checkQuery.
        /// </summary>
        public static PersistenceList<T> Find<T>(string whereString) where T : ModelBase, new()
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                var cn = f.Connection.GetConnection();

                string tableName = PersistenceHelper.TableName<T>();
                string query = "SELECT " + tableName + ".* FROM " + tableName + " WHERE " + whereString;
                checkQuery(query);

                if (Logger.IsActive)
                {
                    Logger.WriteLine(query);
                }

                // buffered: true loads all rows now, so the Count() and the PersistenceList built
                // below still work after the connection is closed.
                var objects = cn.Query<T>(query, buffered: true);

                if (Logger.IsActive)
                {
                    Logger.WriteLine(string.Format("returned {0} rows", objects.Count()));
                }
                return new PersistenceList<T>(objects);
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }
        public static PersistenceList<T> Find<T>(string whereString, object parameters) where T : ModelBase, new()
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                var cn = f.Connection.GetConnection();

                string tableName = PersistenceHelper.TableName<T>();
                string query = "SELECT " + tableName + ".* FROM " + tableName + " WHERE " + whereString;
                checkQuery(query);

                if (Logger.IsActive)
                {
                    Logger.WriteLine(query);
                }

                var objects = cn.Query<T>(query, parameters, buffered: true);

                if (Logger.IsActive)
                {
                    Logger.WriteLine(string.Format("returned {0} rows", objects.Count()));
                }
                return new PersistenceList<T>(objects);
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Connects through the named connection string instead of the default one; the rest
        /// matches the two-argument Find.
        /// </summary>
        public static PersistenceList<T> Find<T>(string whereString, object parameters, string connectionStringName) where T : ModelBase, new()
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect(connectionStringName);
            try
            {
                var cn = f.Connection.GetConnection();

                string tableName = PersistenceHelper.TableName<T>();
                string query = "SELECT " + tableName + ".* FROM " + tableName + " WHERE " + whereString;
                checkQuery(query);

                if (Logger.IsActive)
                {
                    Logger.WriteLine(query);
                }

                var objects = cn.Query<T>(query, parameters, buffered: true);

                if (Logger.IsActive)
                {
                    Logger.WriteLine(string.Format("returned {0} rows", objects.Count()));
                }
                return new PersistenceList<T>(objects);
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Runs the caller's full query as given, without logging. Unlike the overload with
        /// parameters, it needs a ModelBase type and returns a PersistenceList.
        /// </summary>
        public static PersistenceList<T> Query<T>(string query) where T : ModelBase, new()
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                var cn = f.Connection.GetConnection();

                checkQuery(query);

                var objects = cn.Query<T>(query);

                return new PersistenceList<T>(objects);
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        /// <summary>
        /// ExecuteScalar returns the first column of the first row, e.g. the count from "SELECT
        /// COUNT(*) FROM Orders". Convert.ToInt32 turns a null result (no rows) into 0.
        /// </summary>
        public static int NumRows(string query)
        {
            checkQuery(query);
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                var y = f.Connection.GetConnection().ExecuteScalar(query);
                return Convert.ToInt32(y);
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        public static decimal SumQuery(string query)
        {
            // Passes null parameters, so the query text must contain no parameter placeholders.
            return SumQuery(query, null);
        }

        public static decimal SumQuery(string query, object parameters)
        {
            checkQuery(query);
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                var cn = f.Connection.GetConnection();
                if (Logger.IsActive)
                {
                    Logger.WriteLine(query);
                }
                var totalValue = cn.ExecuteScalar(query, parameters);
                // Convert.ToDecimal throws on DBNull, so both null and DBNull return zero. For
                // example, SUM(Amount) over zero matching rows yields DBNull and this method
                // returns 0.
                if (totalValue == null || totalValue.GetType() == typeof(DBNull))
                {
                    return Decimal.Zero;
                }
                else
                {
                    return Convert.ToDecimal(totalValue);
                }
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        #endregion Base queries

        #region Join Queries

        /// <summary>
        /// Query and will not add a where started or anything to it besides what the Join attribute is.
        /// </summary>
        public static PersistenceList<T> Join<T>() where T : ModelBase, new()
        {
            // With an empty join and where string, the query holds only the base select, the
            // Join-attribute joins and the model's order clause.
            return Join<T>(string.Empty, string.Empty, null);
        }

        public static PersistenceList<T> Join<T>(string whereString, PersistenceFactory factory = null) where T : ModelBase, new()
        {
            return Join<T>(string.Empty, whereString, factory);
        }

        public static PersistenceList<T> Join<T>(string whereString, object parameters, PersistenceFactory factory = null) where T : ModelBase, new()
        {
            return Join<T>(string.Empty, whereString, parameters, factory);
        }

        /// <summary>
        /// Both Join and JoinWithCustomQuery filter typeof(T).GetProperties() with this predicate.
        /// The join clauses, the selected column groups and the mapped types are matched to each
        /// other through that enumeration order.
        /// </summary>
        private static bool HasJoinAttribute(PropertyInfo propertyInfo)
        {
            return propertyInfo.GetCustomAttributes<Join>().Any();
        }

        /// <summary>
        /// If you want to add additional Joins, specify them first in the join string, then group having / where rules etc afterwards.
        /// </summary>
        public static PersistenceList<T> Join<T>(string join, string whereString, PersistenceFactory factory = null) where T : ModelBase, new()
        {
            return Join<T>(join, whereString, null, factory);
        }

        public static PersistenceList<T> Join<T>(string join, string whereString, object parameters, PersistenceFactory factory = null) where T : ModelBase, new()
        {
            string tableName = PersistenceHelper.TableName<T>();
            string orderClause = PersistenceHelper.OrderClause<T>();

            // Each property carrying a Join attribute adds one joined table and one object to the
            // mapping later.
            var joinProperties = typeof(T).GetProperties().Where(HasJoinAttribute);

            StringBuilder queryBuilder = new StringBuilder();
            string selectQuery = "SELECT " + tableName + ".* ";
            //query 
            queryBuilder.AppendLine("SELECT * FROM " + tableName);

            bool useCustomJoin = false;
            //join on every table
            foreach (var joinProperty in joinProperties)
            {
                Join joinAttr = (Join)joinProperty.GetCustomAttribute<Join>();
                string joinTableName = PersistenceHelper.TableName(joinAttr.Model);
                // A CustomJoin text is appended as given instead of a generated INNER JOIN. If any
                // property has one, the whole query keeps SELECT *.
                if (!string.IsNullOrEmpty(joinAttr.CustomJoin))
                {
                    useCustomJoin = true;

                    var joinQuery = joinAttr.CustomJoin;
                    queryBuilder.AppendLine(joinQuery);
                }
                else
                {
                    // For example, property CustomerId with Model Customer (table Customers) and
                    // MappedOnProperty Id on table Orders gives "INNER JOIN Customers ON
                    // Orders.CustomerId = Customers.Id".
                    queryBuilder.AppendLine("INNER JOIN " + joinTableName + " ON " + tableName + "." + joinProperty.Name + " = " + joinTableName + "." + joinAttr.MappedOnProperty);
                }

                // Column groups are added in the same order as the joins, e.g. "SELECT Orders.* ,
                // Customers.*" after one join.
                selectQuery += ", " + joinTableName + ".*";
            }

            selectQuery += " FROM";
            // Extra join text goes after the attribute joins and before any WHERE, so it can still
            // reference the joined tables.
            if (!string.IsNullOrWhiteSpace(join))
            {
                queryBuilder.AppendLine(join);
            }
            if (!string.IsNullOrWhiteSpace(whereString))
            {
                // Where text that starts with "order by" in any case gets no WHERE keyword, e.g.
                // "ORDER BY Date DESC" is appended alone.
                if (!whereString.ToLower(CultureInfo.InvariantCulture).StartsWith("order by"))
                    queryBuilder.Append("WHERE ");
                queryBuilder.AppendLine(whereString);
            }

            // The model's default order clause is added only when the caller's text has no "order
            // by" anywhere, so the query never gets two ORDER BY clauses. A null where string also
            // gets the default clause.
            if (whereString == null || !whereString.ToLower(CultureInfo.InvariantCulture).Contains("order by"))
            {
                queryBuilder.AppendLine(orderClause);
            }

            string query = queryBuilder.ToString();
            if (useCustomJoin == false)
            {
                // Continuing the example: the query becomes "SELECT Orders.* , Customers.* FROM
                // Orders", then the INNER JOIN line, then any WHERE and the order clause.
                query = query.Replace("SELECT * FROM", selectQuery);
            }
            // JoinWithCustomQuery runs checkQuery on the finished text and does the multi-mapping.
            return JoinWithCustomQuery<T>(query, parameters, factory);
        }

        public static PersistenceList<T> JoinWithCustomQuery<T>(string query, PersistenceFactory factory = null) where T : ModelBase, new()
        {
            return JoinWithCustomQuery<T>(query, null, factory);
        }

        /// <summary>
        /// The query must select the main table's columns first, then each joined table's columns
        /// in Join-property order. Dapper's multi-mapping splits each row into objects at columns
        /// named Id by default, so each table in the select needs an Id column.
        /// </summary>
        public static PersistenceList<T> JoinWithCustomQuery<T>(string query, object parameters, PersistenceFactory factory = null) where T : ModelBase, new()
        {
            checkQuery(query);
            var joinProperties = typeof(T).GetProperties().Where(HasJoinAttribute);
            var joins = joinProperties.Select(jp => jp.GetCustomAttribute<Join>());

            bool createdFactory = factory == null ? true : false;

            // Index 0 is the returned model; indexes 1 and up follow the join attributes in
            // property order.
            List<Type> types = new List<Type>();
            //first add the main model to the list, that is what want to return (it is the base object it seems)
            types.Add(typeof(T));
            //then add all the other models from the join attributes
            types.AddRange(joins.Select(j => j.Model));

            // Called once per row. objs[0] is the main model, and objs[i] is stored in the
            // property named by the (i-1)th join's PutIntoProperty, e.g. [order, customer] sets
            // order.Customer = customer. A PutIntoProperty name the type lacks makes GetProperty
            // return null, which throws.
            Func<object[], T> map = objs =>
            {
                //start from 1, the 0 is the base model, we don't want to store it in itself, will form a circular reference
                for (int i = 1; i < objs.Length; i++)
                {
                    var property = joins.ElementAt(i - 1).PutIntoProperty;
                    objs[0].GetType().GetProperty(property).SetValue(objs[0], objs[i]);
                }
                return objs[0] as T;
            };


            // Only a factory created here is connected here and disconnected in the finally block.
            if (createdFactory)
            {
                factory = new PersistenceFactory();
                factory.Connection.Connect();
            }
            try
            {
                var cn = factory.Connection.GetConnection();
                if (Logger.IsActive)
                {
                    Logger.WriteLine("join query: " + query);
                }

                // The Dapper overload taking a Type array builds one object per type from each row
                // and passes them to map. The result is buffered, so it stays readable after any
                // disconnect.
                var objects = cn.Query<T>(query, types.ToArray(), map, parameters);

                if (Logger.IsActive)
                {
                    Logger.WriteLine(string.Format("returned {0} rows", objects.Count()));
                }

                return new PersistenceList<T>(objects);
            }
            finally
            {
                if (createdFactory)
                {
                    //we as a function will disconnect.
                    factory.Connection.Disconnect();
                }
            }
        }

        #endregion Join Queries

        #region ShortCuts

        public static PersistenceList<T> GetChilds<T>(string mappedOnProperty, object bindingValue_Id) where T : ModelBase, new()
        {
            if (Logger.IsActive)
            {
                Logger.WriteLine("Get childs for mapping " + mappedOnProperty);
            }
            return Find<T>(string.Format("{0} = @BindingValue", mappedOnProperty) + PersistenceHelper.OrderClause<T>(), new { BindingValue = bindingValue_Id });
        }

        /// <summary>
        /// Find T based on the Id
        /// </summary>
        public static T Get<T>(int id) where T : ModelBase, new()
        {
            // Expects the table to have an Id column. The query is not passed to checkQuery.
            string tableName = PersistenceHelper.TableName<T>();
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                var cn = f.Connection.GetConnection();
                string query = "SELECT " + tableName + ".* FROM " + tableName + " WHERE Id = @Id";
                if (Logger.IsActive)
                {
                    Logger.WriteLine(query);
                }
                var objects = cn.Query<T>(query, new { Id = id });
                // Returns null when no row matches. SingleOrDefault throws
                // InvalidOperationException when more than one row has that Id.
                return objects.SingleOrDefault();
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }
        #endregion ShortCuts

        #region CRUD operations

        /// <summary>
        /// Add a new item to the database.
        /// </summary>
        public static void Add<T>(T item)
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                // RowState is looked up on the item's runtime type. Activator.CreateInstance
                // requires that type to have a parameterless constructor. If the type has no
                // RowState property, GetProperty returns null and the call throws.
                var type = Activator.CreateInstance(item.GetType()).GetType();
                type.GetProperty("RowState").SetValue(item, DataRowState.Added, null);
                // The item goes into a one-element PersistenceList. Only its RowState, here Added,
                // sets this call apart from Update and Remove, which hand the factory the same
                // kind of list.
                f.Update(new PersistenceList<T> { item });
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Add a new item to the database and will also update the custom Id column in the model if it is different then an Identity.
        /// </summary>
        public static void AddWithCustomId<T>(T item)
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                var type = Activator.CreateInstance(item.GetType()).GetType();
                type.GetProperty("RowState").SetValue(item, DataRowState.Added, null);
                // The extra true argument is the only difference from Add.
                f.Update(new PersistenceList<T> { item }, true);
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Add a new item to the specified factory, does not disconnect afterwards.
        /// </summary>
        public static void AddWithCustomId<T>(T item, PersistenceFactory f)
        {
            // Uses the caller's factory, whose connection must already be open, and leaves it
            // connected.
            var type = Activator.CreateInstance(item.GetType()).GetType();
            type.GetProperty("RowState").SetValue(item, DataRowState.Added, null);
            f.Update(new PersistenceList<T> { item }, true);
        }

        /// <summary>
        /// Updates an existing item in the database
        /// </summary>
        public static void Update<T>(T item)
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                var type = Activator.CreateInstance(item.GetType()).GetType();
                // Only Unchanged becomes Modified. An item already marked Added or Deleted keeps
                // that state, so it reaches the factory as Added or Deleted.
                if ((DataRowState)type.GetProperty("RowState").GetValue(item, null) == DataRowState.Unchanged)
                {
                    type.GetProperty("RowState").SetValue(item, DataRowState.Modified, null);
                }
                f.Update(new PersistenceList<T> { item });
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        public static void UpdateSelf<T>(T item)
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                var type = Activator.CreateInstance(item.GetType()).GetType();
                if ((DataRowState)type.GetProperty("RowState").GetValue(item, null) == DataRowState.Unchanged)
                {
                    type.GetProperty("RowState").SetValue(item, DataRowState.Modified, null);
                }
                // Same RowState steps as Update, but passes false, false as extra arguments to
                // factory.Update.
                f.Update(new PersistenceList<T> { item }, false, false);
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        public static void UpdateSelf<T>(T item, PersistenceFactory factory)
        {
            var type = Activator.CreateInstance(item.GetType()).GetType();
            if ((DataRowState)type.GetProperty("RowState").GetValue(item, null) == DataRowState.Unchanged)
            {
                type.GetProperty("RowState").SetValue(item, DataRowState.Modified, null);
            }
            // Works on the caller's factory and does not connect or disconnect it.
            factory.Update(new PersistenceList<T> { item }, false, false);
        }

        /// <summary>
        /// Updates an existing item in the database. Only use when connection is open already
        /// </summary>
        public static void Update<T>(T item, PersistenceFactory factory)
        {
            var type = Activator.CreateInstance(item.GetType()).GetType();
            if ((DataRowState)type.GetProperty("RowState").GetValue(item, null) == DataRowState.Unchanged)
            {
                type.GetProperty("RowState").SetValue(item, DataRowState.Modified, null);
            }
            // The caller must have connected the factory; this method never disconnects it.
            factory.Update(new PersistenceList<T> { item });
        }

        /// <summary>
        /// Updates an existing item in the database. Only use when connection is open already. Will skip properties contained in the skipProperties string[]
        /// </summary>
        public static void Update<T>(T item, PersistenceFactory factory, string[] skipProperties)
        {
            // Uses the static type T instead of the runtime type. No instance is created, but
            // RowState must be reachable from T itself.
            var type = typeof(T);
            if ((DataRowState)type.GetProperty("RowState").GetValue(item, null) == DataRowState.Unchanged)
            {
                type.GetProperty("RowState").SetValue(item, DataRowState.Modified, null);
            }
            // skipProperties is passed on as the fourth argument after the same two false flags as
            // UpdateSelf.
            factory.Update(new PersistenceList<T> { item }, false, false, skipProperties);
        }

        /// <summary>
        /// Deletes an item from the database
        /// </summary>
        public static void Remove<T>(T item)
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                var type = Activator.CreateInstance(item.GetType()).GetType();
                // Deleted is set unconditionally, whatever the item's previous RowState.
                type.GetProperty("RowState").SetValue(item, DataRowState.Deleted, null);
                f.Update(new PersistenceList<T> { item });
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Leaves RowState alone and passes the item and id straight to the factory's Delete.
        /// </summary>
        public static void Remove<T>(T item, int id)
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                f.Delete(item, id);
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Delete any child object based on the mapping and id.
        /// </summary>
        public static void RemoveChilds<T>(T item, string mapping, int id)
        {
            PersistenceFactory f = new PersistenceFactory();
            f.Connection.Connect();
            try
            {
                // The item, mapping name and id are passed unchanged to the factory's DeleteChilds
                // on a connection opened just for this call.
                f.DeleteChilds(item, mapping, id);
            }
            finally
            {
                f.Connection.Disconnect();
            }
        }

        #endregion CRUD operations

        /// <summary>
        /// Lowercases with the invariant culture, so "DROP TABLE" and "Drop Table" match alike. Any
        /// listed substring anywhere in the text throws a plain Exception, including inside quoted
        /// literals: a value containing "--" is rejected too. A null query throws at ToLower.
        /// </summary>
        private static void checkQuery(string query)
        {
            string q = query.ToLower(CultureInfo.InvariantCulture);
            if (q.Contains("/*") || q.Contains("drop table") || q.Contains("drop database") || q.Contains("delete from") || q.Contains("/*") || q.Contains("--")
                || q.Contains("information_schema") || q.Contains("1=1"))
            {
                throw new Exception("Sukkel!");
            }
        }
    }
}
