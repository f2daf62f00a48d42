using System;
using PriroTec.Persistence;
using PriroTec.Persistence.BaseClasses;
using SYTEVIO.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Every test class shares one database and the working folder, so all run in this collection.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
    {
    }

    /// <summary>
    /// Makes the tables from the models, as the example does before the service runs.
    /// </summary>
    public class DatabaseFixture
    {
        public DatabaseFixture()
        {
            new DbModelChecker().CheckAllModelsInAssemblyAndNamespaceOfType(typeof(Order));
        }
    }

    /// <summary>
    /// Rows the tests build on; names carry a unique tag, as rows of earlier runs stay.
    /// </summary>
    public static class Make
    {
        public static string Tag(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 10).ToUpper();
        }

        public static T Saved<T>(T model)
        {
            ModelBaseFunctions.Add(model);
            return model;
        }

        public static TransportationUnit Unit(string name = null, decimal deposit = 0)
        {
            return Saved(new TransportationUnit { Name = name ?? Tag("U"), Size = "120x80", ShortCode = "EP", DepositValue = deposit });
        }

        public static OrderLine Line(decimal amount, decimal kgEach, decimal kgTotal = 0, decimal price = 0)
        {
            return new OrderLine { Amount = amount, KgEach = kgEach, KgTotal = kgTotal, Price = price, Description = "Kaas" };
        }

        public static OrderAction Action(OrderActionTypeEnum type, params OrderLine[] lines)
        {
            var action = new OrderAction { OrderActionType = type, Date = DateTime.Today, TimeStart = DateTime.Now, TimeEnd = DateTime.Now, OrderLines = new PersistenceList<OrderLine>() };
            foreach (var line in lines)
            {
                action.OrderLines.AddItem(line);
            }
            return action;
        }
    }
}
