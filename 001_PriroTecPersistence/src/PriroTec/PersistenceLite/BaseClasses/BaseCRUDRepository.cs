/*
 * Gives each model type static add, read and update calls that forward to ModelBaseFunctions.
 */
using PriroTec.Persistence.BaseClasses;

namespace PriroTec.PersistenceLite.BaseClasses
{
    public abstract class BaseCRUDRepository<T> where T : ModelBase, new()
    {
        public static void Add(T model)
        {
            ModelBaseFunctions.Add(model);
        }

        public static void Update(T model)
        {
            // Update and UpdateSelf call SetModified on the model before handing it on; Add does
            // not.
            model.SetModified();
            ModelBaseFunctions.Update(model);
        }

        public static void UpdateSelf(T model)
        {
            model.SetModified();
            ModelBaseFunctions.UpdateSelf(model);
        }

        public static Persistence.PersistenceList<T> All()
        {
            return ModelBaseFunctions.All<T>();
        }

        public static T Get(int id)
        {
            return ModelBaseFunctions.Get<T>(id);
        }
    }
}
