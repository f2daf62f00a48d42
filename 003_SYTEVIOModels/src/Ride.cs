/*
 * Models a planned ride that ties a car, trailer, driver and charter to an ordered set of order
 * actions and ride actions. Each related object or list is fetched on first read and kept in a
 * private field, and the single objects are fetched only when their id is above zero.
 * ActionsViewModel merges the ride actions with the order actions into one list sorted by
 * OrderIndex; the order actions come either from the flat SQL rows of RideOrderActionsViewModel or
 * from the OrderAction records. RideOrderActionsViewModel builds that SQL and turns its
 * freight-type codes into labels as rows are read.
 */
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using PriroTec.Persistence;

namespace SYTEVIO.Models
{
    /// <summary>
    /// Rides sort by start time, and rides that start at the same moment sort by Id, which keeps
    /// their order fixed.
    /// </summary>
    [OrderBy(Columns = "StartRide, Id")]
    public class Ride : ModelBase
    {
        [MappedProperty]
        public int Car_Id { get; set; }

        [MappedProperty]
        public int Trailer_Id { get; set; }

        [MappedProperty]
        public int Driver_Id { get; set; }

        [MappedProperty]
        public int Charter_Id { get; set; }

        [MappedProperty]
        public decimal OutSourcePrice { get; set; }

        [MappedProperty]
        public string OutSourcePriceType { get; set; }

        [MappedProperty]
        public bool IsDone { get; set; }

        [MappedProperty]
        public bool UsingFleet { get; set; }

        [MappedProperty]
        public bool SendToFleet { get; set; }

        [MappedProperty]
        public string Directions { get; set; }

        [MappedProperty]
        public string TempComp1 { get; set; }

        [MappedProperty]
        public string TempComp2 { get; set; }

        [MappedProperty]
        [Required]
        public DateTime StartRide { get; set; }

        [MappedProperty]
        public string Company { get; set; }

        /// <summary>
        /// Left null when Driver_Id is 0 or less, so a ride without a driver returns null without a
        /// query. Car, Trailer and Charter below follow the same pattern.
        /// </summary>
        private Driver driver = null;
        [AccessOnQuery("Driver_Id", false, false)]
        public Driver Driver
        {
            get
            {
                if (driver == null)
                {
                    if (Driver_Id > 0)
                    {
                        driver = Get<Driver>(Driver_Id);
                    }
                }

                return driver;
            }
            // Assigning fills the cache only and leaves Driver_Id unchanged.
            set { driver = value; }
        }

        private Car car = null;
        [AccessOnQuery("Car_Id", false, false)]
        public Car Car
        {
            get
            {
                if (car == null)
                {
                    if (Car_Id > 0)
                    {
                        car = Get<Car>(Car_Id);
                    }
                }

                return car;
            }
            set { car = value; }
        }

        
        private Trailer trailer = null;
        [AccessOnQuery("Trailer_Id", false, false)]
        public Trailer Trailer
        {
            get
            {
                if (trailer == null)
                {
                    if (Trailer_Id > 0)
                    {
                        trailer = Get<Trailer>(Trailer_Id);
                    }
                }

                return trailer;
            }
            set { trailer = value; }
        }

        private Charter charter = null;
        [AccessOnQuery("Charter_Id", false, false)]
        public Charter Charter
        {
            get
            {
                if (charter == null)
                {
                    if (Charter_Id > 0)
                    {
                        charter = Get<Charter>(Charter_Id);
                    }
                }

                return charter;
            }
            set { charter = value; }
        }

        /// <summary>
        /// Loaded once with a where-fragment on Ride_Id and ordered by OrderIndex; Id is an int, so
        /// only its number enters the text. Assigning a list replaces the cache, and assigning null
        /// makes the next read query again.
        /// </summary>
        private PersistenceList<OrderAction> orderActions;
        [AccessOnQuery("Ride_Id", false, true)]
        public PersistenceList<OrderAction> OrderActions
        {
            get
            {
                if (orderActions == null)
                {
                    orderActions = Find<OrderAction>("Ride_Id = " + Id.ToString() + " ORDER BY OrderIndex");
                }

                return orderActions;
            }
            set { orderActions = value; }
        }

        /// <summary>
        /// Loaded and cached like OrderActions. ActionsViewModel reads its OrderIndex to place each
        /// ride action among the order actions.
        /// </summary>
        private PersistenceList<RideAction> rideActions;
        [AccessOnQuery("Ride_Id", false, true)]
        public PersistenceList<RideAction> RideActions
        {
            get { 
                if (rideActions == null)
                {
                    rideActions = Find<RideAction>("Ride_Id = " + Id.ToString() + " ORDER BY OrderIndex");
                }

                return rideActions; 
            }
            set { rideActions = value; }
        }

        /// <summary>
        /// Lists each order action's load-address city in OrderIndex order, separated by ", " and
        /// keeping repeats: cities Antwerp, Gent, Antwerp give "Antwerp, Gent, Antwerp". A ride
        /// with no order actions gives an empty string.
        /// </summary>
        public string Cities()
        {
            string returnValue = string.Empty;
            
            foreach (OrderAction orderAction in OrderActions)
            {
                // The separator goes before every city but the first, so no trailing comma is
                // left.
                if (returnValue.Length > 0)
                {
                    returnValue += ", ";
                }

                returnValue += orderAction.LoadAddress.City;
            }

            return returnValue;
        }

        /// <summary>
        /// Turns a null TempComp1 or TempComp2 into an empty string, so these two values are
        /// written as "" rather than null.
        /// </summary>
        public override void BeforeSaving()
        {
            if (TempComp1 == null)
                TempComp1 = "";
            if (TempComp2 == null)
                TempComp2 = "";
        }

        /// <summary>
        /// Flat rows from the single SQL query of RideOrderActionsViewModel, run on first read and
        /// kept. There is no setter, so the rows stay as first read.
        /// </summary>
        private List<RideOrderActionsViewModel> viewOrderActions;
        public List<RideOrderActionsViewModel> ViewOrderActions
        {
            get
            {
                if (viewOrderActions == null)
                {
                    viewOrderActions = Query<RideOrderActionsViewModel>(RideOrderActionsViewModel.VIEW_ORDER_ACTIONS_BY_RIDE(this.Id));
                }

                return viewOrderActions;
            }
        }

        /// <summary>
        /// Merges order actions and ride actions into one list ordered by index. With original
        /// false the rows come from ViewOrderActions, which holds every row of the query whatever
        /// its IsVisible, and showall has no effect. With original true they come from
        /// OrderActions, and only visible ones are kept unless showall is true. LINQ orderby is
        /// stable, so at an equal index order actions stay ahead of ride actions: order actions at
        /// 1 and 3 with a ride action at 2 give order 1, ride 2, order 3.
        /// </summary>
        public List<RideOrderIndexModel> ActionsViewModel(bool original = false, bool showall = false)
        {
            List<RideOrderIndexModel> result = new List<RideOrderIndexModel>();
            
            if (!original)
            {
                foreach (RideOrderActionsViewModel rideOrderActionsViewModel in ViewOrderActions)
                {
                    result.Add(new RideOrderIndexModel()
                    {
                        Index = rideOrderActionsViewModel.OrderIndex,
                        OrderAction = rideOrderActionsViewModel
                    });
                }
            }
            else
            {
                foreach (OrderAction orderAction in OrderActions.FindAll(x => showall || x.IsVisible == true))
                {
                    result.Add(new RideOrderIndexModel()
                    {
                        Index = orderAction.OrderIndex,
                        OrderActionOriginal = orderAction
                    });
                }

            }

            // Ride actions are added after the order actions and are never filtered by visibility
            // or showall.
            foreach (RideAction rideAction in RideActions)
            {
                result.Add(new RideOrderIndexModel()
                {
                    Index = rideAction.OrderIndex,
                    RideAction = rideAction
                });
            }

            result = (from x in result 
                          orderby x.Index 
                          select x
                    ).ToList();

            return result;
        }
    }

    /// <summary>
    /// One entry of ActionsViewModel. Each instance built there has exactly one of OrderAction,
    /// OrderActionOriginal and RideAction set, and Index copies that item's OrderIndex.
    /// </summary>
    public class RideOrderIndexModel
    {
        public int Index { get; set; }
        public RideOrderActionsViewModel OrderAction { get; set; }
        public OrderAction OrderActionOriginal { get; set; }
        public RideAction RideAction { get; set; }
    }

    /// <summary>
    /// Row type for the query below. Each column alias matches a property name exactly, such as
    /// LoadAddresAddress, so renaming either side breaks the match for that value.
    /// </summary>
    public class RideOrderActionsViewModel : ModelBase
    {
        /// <summary>
        /// Builds the SQL for one ride, with one row per order action of that ride, ordered by
        /// OrderIndex. The inner joins drop an action whose order, customer or load address is
        /// missing, while the left joins on countries keep the row with a null country. For each
        /// action, subqueries add the order lines joined by group_concat into one text with each
        /// line ending in &lt;br&gt;, the sums of KgTotal and Amount, and the joined file names;
        /// with no order lines these come back NULL. rideId is an int, so only its number enters
        /// the SQL.
        /// </summary>
        public static string VIEW_ORDER_ACTIONS_BY_RIDE(int rideId)
        {
            string query = @"SELECT
			orderactions.Id,
			orderactions.Modified,
			orders.Id AS Order_Id,
			orders.OrderState as OrderState,
			orderactions.OrderActionType,
			customers.CompanyName,
			customers.City AS CustomerCity,
			customers.Id AS Customer_Id,
			customercountries.CountryCode AS CustomerCountryCode,
			loadaddresses.Memo AS LoadAddressMemo,
			loadaddresses.Id AS LoadAddress_Id,
			loadaddresses.Name AS LoadAddressName,
			loadaddresses.Address AS LoadAddresAddress,
			loadaddresses.ZipCode AS LoadAddressZipCode,
			loadaddresses.City AS LoadAddressCity,
			addresscountries.Name AS LoadAddressCountry,
			loadaddresses.Latitude AS Latitude,
			loadaddresses.Longitude,
			orderactions.Date,
			orderactions.Memo,
            orderactions.PlanningSend,
			orderactions.TimeStart,
			orderactions.TimeEnd,
			orderactions.OrderIndex,
			orderactions.Cmr,
			orderactions.LastFleetState,
			orderactions.InDepot,
			orderactions.IsDone,
			orderactions.IsVisible,
			orderactions.PlannerComment, 
            loadaddresses.Email As Email,
			
			(SELECT group_concat(Amount, ' ', transportationunits.ShortCode ,' colli: ', Colli ,'  FT-', FreightType, ' ',description, ' ' , KgTotal, 'Kg ref: ',LoadReference,'<br>') FROM orderlines 
				INNER JOIN transportationunits ON (orderlines.TransportationUnit_Id = transportationunits.Id) WHERE orderlines.OrderAction_Id = orderactions.Id ) AS OrderLines,
				
			(SELECT sum(KgTotal) FROM orderlines WHERE orderlines.OrderAction_Id = orderactions.Id ) AS TotalBruto,

            (SELECT sum(Amount) FROM orderlines WHERE orderlines.OrderAction_Id = orderactions.Id ) AS LoadAmount,
			
			(SELECT group_concat(FileName) FROM actionfiles WHERE actionfiles.OrderAction_Id = orderactions.Id) AS FileNames
			
			FROM orderactions
			INNER JOIN orders ON (orders.Id = orderactions.Order_Id)
			INNER JOIN customers ON (customers.Id = orders.Customer_Id)
			LEFT JOIN countries AS customercountries ON (customercountries.Id = customers.Country_Id)
			INNER JOIN loadaddresses ON (loadaddresses.Id = orderactions.LoadAddress_Id)
			LEFT JOIN countries AS addresscountries ON (addresscountries.Id = loadaddresses.Country_Id)
			WHERE orderactions.Ride_Id = " + rideId.ToString() + @"
			ORDER BY orderactions.OrderIndex";


            return query;
        }

        [MappedProperty]
        public int Order_Id { get; set; }

        [MappedProperty]
        public OrderActionTypeEnum OrderActionType { get; set; }

        [MappedProperty]
        public string Email { get; set; }

        [MappedProperty]
        public int OrderIndex { get; set; }

        [MappedProperty]
        public string CompanyName { get; set; }

        [MappedProperty]
        public OrderStateEnum OrderState { get; set; }

        /// <summary>
        /// Sum of KgTotal over the action's order lines.
        /// </summary>
        [MappedProperty]
        public decimal TotalBruto { get; set; }

        /// <summary>
        /// Sum of Amount over the action's order lines.
        /// </summary>
        [MappedProperty]
        public decimal LoadAmount { get; set; }

        [MappedProperty]
        public string CustomerCity { get; set; }

        [MappedProperty]
        public int Customer_Id { get; set; }

        [MappedProperty]
        public string CustomerCountryCode { get; set; }

        [MappedProperty]
        public int LoadAddress_Id { get; set; }

        [MappedProperty]
        public string LoadAddressName { get; set; }

        [MappedProperty]
        public bool IsDone { get; set; }

        [MappedProperty]
        public string LoadAddressMemo { get; set; }

        [MappedProperty]
        public string LoadAddresAddress { get; set; }

        [MappedProperty]
        public string LoadAddressZipCode { get; set; }

        [MappedProperty]
        public string LoadAddressCity { get; set; }

        [MappedProperty]
        public string LoadAddressCountry { get; set; }

        [MappedProperty]
        public string Latitude { get; set; }

        [MappedProperty]
        public string Longitude { get; set; }

        [MappedProperty]
        public string Memo { get; set; }

        [MappedProperty]
        public DateTime Date { get; set; }

        [MappedProperty]
        public DateTime TimeStart { get; set; }

        [MappedProperty]
        public DateTime TimeEnd { get; set; }

        [MappedProperty]
        public string Cmr { get; set; }

        [MappedProperty]
        public string LastFleetState { get; set; }

        [MappedProperty]
        public bool InDepot { get; set; }

        [MappedProperty]
        public bool IsVisible { get; set; }

        [MappedProperty]
        public bool PlanningSend { get; set; }

        private string orderLines = null;
        [MappedProperty]
        public string OrderLines 
        {
            get
            {
                return orderLines;
            }
            // The query sets a coded marker "FT-" plus the freight type in each line, and this
            // setter swaps it for a label; type 0 gives no label. An action with no lines leaves
            // the field null, as Dapper does not call the setter for a NULL column.
            set
            {
                orderLines = value;
                orderLines = orderLines.Replace("FT-0", "");
                orderLines = orderLines.Replace("FT-1", "BEVROREN");
                orderLines = orderLines.Replace("FT-2", "VERS");
                orderLines = orderLines.Replace("FT-3", "BULK");
                orderLines = orderLines.Replace("FT-4", "Embal");
                // Runs after the freight-type swaps and strips every ".00", so "12.00 EP" becomes
                // "12 EP" and "1500.00Kg" becomes "1500Kg".
                orderLines = orderLines.Replace(".00", "");
            }
        }

        [MappedProperty]
        public string PlannerComment { get; set; }

        [MappedProperty]
        public string FileNames { get; set; }
    }
}
