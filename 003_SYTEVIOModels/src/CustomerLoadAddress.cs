/*
 * Persisted link row joining a customer to a load address, so one customer can hold many load
 * addresses. LoadAddress is filled by the join on LoadAddress_Id, or else looked up lazily from
 * that id and cached.
 */
using PriroTec.Persistence;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;

namespace SYTEVIO.Models
{
    public class CustomerLoadAddress : ModelBase
    {
        [MappedProperty]
        public int Customer_Id { get; set; }

        [MappedProperty]
        [Join(MappedOnProperty = "Id", PutIntoProperty = "LoadAddress", Model = typeof(Models.LoadAddress))]
        public int LoadAddress_Id { get; set; }

        LoadAddress loadAddress;
        public LoadAddress LoadAddress
        {
            get
            {
                if (loadAddress == null)
                {
                    loadAddress = Get<Models.LoadAddress>(this.LoadAddress_Id);
                }
                return loadAddress;
            }
            set
            {
                this.loadAddress = value;
            }
        }

    }
}
