using PriroTec.Persistence.BaseClasses;

namespace PriroTec.Persistence.Factory
{
    /// <summary>
    /// Shortcuts on an id and on a where string that hand on to ModelBaseFunctions
    /// </summary>
    public static class PersistenceExtensions
    {
        /// <summary>
        /// Find T based on the Id
        /// </summary>
        public static T Get<T>(this int id) where T : ModelBase, new()
        {
            return ModelBaseFunctions.Get<T>(id);
        }

        /// <summary>
        /// Join T with the given where string and its parameters
        /// </summary>
        public static PersistenceList<T> Join<T>(this string whereString, object parameters) where T : ModelBase, new()
        {
            return ModelBaseFunctions.Join<T>(whereString, parameters);
        }
    }
}
