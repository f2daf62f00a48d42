using System;
using System.Data;
using System.Reflection;
using System.Runtime.Serialization;

namespace PriroTec.Persistence.BaseClasses
{
    /// <summary>
    /// Base for mapped models. Id and Modified carry MappedProperty, so the factory reads and
    /// writes them. RowState is not mapped; it only decides which statement Update builds for the
    /// item.
    /// </summary>
    public class ModelBase : ModelBaseFunctions, ISerializable
    {
        //Properties
        [PriroTec.Persistence.Attributes.MappedProperty]
        public int Id { get; set; }

        private DateTime modified = DateTime.Now;

        [PriroTec.Persistence.Attributes.MappedProperty]
        public DateTime Modified
        {
            get { return modified; }
            set
            {
                modified = value;
            }
        }

        //Properties
        public DataRowState RowState { get; set; }

        /// <summary>
        /// New instances start Detached. Update has no case for that state, so no statement runs
        /// for them until SetAdded, SetModified or SetDeleted is called.
        /// </summary>
        public ModelBase()
        {
            RowState = DataRowState.Detached;
        }

        //Invokeable methods

        public virtual void BeforeSaving() { }

        public virtual void AfterSaving() { }

        public void SetModified()
        {
            RowState = DataRowState.Modified;

            // Modified is stamped with local time here, and again by the factory just before
            // saving.
            Modified = DateTime.Now;
        }

        public void SetAdded()
        {
            RowState = DataRowState.Added;
        }

        public void SetDeleted()
        {
            RowState = DataRowState.Deleted;
        }

        #region ISerializable

        //Deserializer
        public ModelBase(SerializationInfo info, StreamingContext context)
        {
            if (info != null)
            {
                //Automatic loop, so extended class do not have to set fields. The name of property blueprint is the same as for storage.
                foreach (PropertyInfo p in GetType().GetProperties())
                {
                    // Every public property, mapped or not and including RowState, must be present
                    // in info under its own name. SerializationInfo.GetValue throws if a name is
                    // missing.
                    p.SetValue(this, info.GetValue(p.Name, p.PropertyType), null);
                }
            }
        }

        //Serializer
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            //Automatic loop, so extended class do not have to set fields. The name in the next line is blueprint for storage.
            foreach (PropertyInfo p in this.GetType().GetProperties())
            {
                // Writes every public property under its own name, which is the set the
                // deserializing constructor reads back.
                info.AddValue(p.Name, p.GetValue(this, null), p.PropertyType);
            }
        }

        #endregion ISerializable
    }
}
