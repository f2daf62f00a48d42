/*
 * Runs one pass against the configured database. The model checker must run before any write so
 * the tables exist. The transportation unit must be saved before the lines so its Id can be set on
 * them. The whole order tree is then written by a single Add and read back by Id.
 */
using System;
using PriroTec.Persistence;
using PriroTec.Persistence.BaseClasses;
using SYTEVIO.Models;

namespace Example
{
    /// <summary>
    /// Creates the tables from the models, saves an order with a load action and two lines, reads
    /// the order back and prints what the models compute for it.
    /// </summary>
    class Program
    {
        static void Main()
        {
            new DbModelChecker().CheckAllModelsInAssemblyAndNamespaceOfType(typeof(Order));

            var unit = new TransportationUnit { Name = "Europallet", Size = "120x80", ShortCode = "EP" };
            // Add fills unit.Id, which both order lines below reference through
            // TransportationUnit_Id.
            ModelBaseFunctions.Add(unit);

            var action = new OrderAction { OrderActionType = OrderActionTypeEnum.Load, Date = DateTime.Today, TimeStart = DateTime.Now, TimeEnd = DateTime.Now, OrderLines = new PersistenceList<OrderLine>() };
            action.OrderLines.AddItem(new OrderLine { Amount = 1, KgTotal = 120, Description = "Boter", TransportationUnit_Id = unit.Id, FreightType = FreightTypes.Frozen, Price = 15 });
            action.OrderLines.AddItem(new OrderLine { Amount = 4, KgEach = 25, Description = "Kaas", TransportationUnit_Id = unit.Id, FreightType = FreightTypes.Fresh, Price = 40 });
            var order = new Order { OrderDate = DateTime.Today, FuelPrice = 5, TollSurcharge = 2.5m, OrderActions = new PersistenceList<OrderAction>() };
            order.OrderActions.AddItem(action);
            // The action and its two lines go to the database with the order through its
            // OrderActions list, without an Add of their own.
            ModelBaseFunctions.Add(order);

            // Reading back by Id means the printed totals come from the stored rows rather than
            // the objects built above.
            var saved = ModelBaseFunctions.Get<Order>(order.Id);
            Console.WriteLine("Order " + saved.Id + ": TotalWeight " + saved.TotalWeight + " kg, TotalPrice " + saved.TotalPrice);
            Console.WriteLine("Load action " + saved.OrderActions[0].Id + ": " + saved.OrderActions[0].GetOrderLineString());
        }
    }
}
