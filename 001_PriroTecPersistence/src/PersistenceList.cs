using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Factory;

namespace PriroTec.Persistence
{
    /// <summary>
    /// List of Object of type T
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PersistenceList<T> : List<T>
    {
        public PersistenceList()
        {
        }

        public PersistenceList(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>
        /// Set the value for a property in a list with an certain Id 
        /// </summary>
        /// <param name="id">New Id</param>
        /// <param name="mappedOnProperty">Property name</param>
        public void SetReferenceId(object id, string mappedOnProperty)
        {
            // Sets the named property on every item; items lacking it are only logged, never
            // failed.
            ForEach(t =>
            {
                Type thisType1 = t.GetType();
                // The inner loop repeats the same assignment once per property, so the log line
                // also repeats that many times.
                foreach (PropertyInfo prop in thisType1.GetProperties())
                {
                    if (thisType1.GetProperty(mappedOnProperty) != null)
                    {
                        thisType1.GetProperty(mappedOnProperty).SetValue(t, id);
                    }
                    else
                    {
                        Logger.WriteLine("Mapped property " + mappedOnProperty + " on " + thisType1.Name + " is not found!");
                    }
                }
            });
        }

        /// <summary>
        /// Set the list items states to deleted, then update the complete list in the database
        /// </summary>
        public void DeleteItems()
        {
            Logger.WriteLine("Invoke DeleteItems function");
            ForEach(t =>
            {
                // Every item must expose a settable RowState property, or GetProperty returns null
                // and this throws.
                t.GetType().GetProperty("RowState").SetValue(t, DataRowState.Deleted);
            });
            // Opens its own connection, so deleted rows are written immediately rather than on a
            // later save.
            Update();
        }

        /// <summary>
        /// Add Item to list and set it's state to added
        /// </summary>
        /// <param name="t">The object to add</param>
        public void AddItem(T t)
        {
            Add(t);
            // RowState is set after adding, so T must also have a RowState property here.
            t.GetType().GetProperty("RowState").SetValue(t, DataRowState.Added);
        }

        /// <summary>
        /// Update all items in list in the database. This means that will also execute all Added and Deleted items related to there states
        /// </summary>
        public void Update()
        {
            // The cast throws if T does not derive from ModelBase.
            List<ModelBase> actual = this.Cast<ModelBase>().ToList();
            var monitor = new PersistenceFactory();
            // A connection is opened and closed per call; for many lists share one through
            // UpdateWithFactory.
            monitor.Connection.Connect();
            try
            {
                monitor.Update(actual, false);
            }
            finally
            {
                monitor.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Update the list with an existing factory
        /// </summary>
        /// <param name="factory">The persistence object</param>
        public void UpdateWithFactory(PersistenceFactory factory)
        {
            // An empty list skips the factory call entirely; the caller owns the factory's
            // connection.
            if (Count > 0)
            {
                List<ModelBase> actual = this.Cast<ModelBase>().ToList();
                factory.Update(actual, false);
            }
        }
    }
}
