/*
 * A PickList groups order actions for a user and a date. PickListItem rows link it to each
 * OrderAction with an Indexer position, and OrderActions reads them back in that order with one
 * join query.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System;
using System.Collections.Generic;

namespace SYTEVIO.Models
{
    /// <summary>
    /// Highest Id first.
    /// </summary>
    [OrderBy(Columns = "Id DESC")]
    public class PickList : ModelBase
    {
        [MappedProperty]
        public DateTime PickDate { get; set; }

        [MappedProperty]
        public int User_Id { get; set; }

        private User user = null;
        public User User
        {
            get
            {
                if (user == null)
                {
                    user = Get<User>(User_Id);
                }

                return user;
            }
        }

        private List<OrderAction> orderActions = null;
        public List<OrderAction> OrderActions 
        {
            get
            {
                if (orderActions == null)
                {
                    // Joins picklistitems to orderactions on this list's Id and sorts by Indexer.
                    // For items (Indexer 2, action 7) and (Indexer 1, action 9) the result is
                    // action 9 and then action 7. Id is an int, so only its number enters the SQL
                    // text.
                    orderActions = Query<OrderAction>("select \n" +
                        "\t\t\t\t\t\torderactions.* \n" +
                        "\t\t\t\t\t\tfrom orderactions\n" +
                        "\t\t\t\t\t\tinner join \n" +
                        "\t\t\t\t\t\tpicklistitems on (picklistitems.OrderAction_Id = orderactions.Id)\n" +
                        "\t\t\t\t\t\twhere picklistitems.PickList_Id = " + base.Id.ToString() + 
                        " order by picklistitems.Indexer");
                }

                return orderActions;
            }
            set { orderActions = value; }
        }
    }

    public class PickListItem : ModelBase
    {
        [MappedProperty]
        public int PickList_Id { get; set; }

        [MappedProperty]
        public int OrderAction_Id { get; set; }

        [MappedProperty]
        public int Indexer { get; set; }
    }
}
