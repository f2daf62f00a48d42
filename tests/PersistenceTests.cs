/*
 * Exercises the persistence layer against the shared MySQL database. It covers the model checker
 * building and repairing tables, the static ModelBaseFunctions CRUD and query calls, the
 * repository facade, joins and the extension shortcuts. It also drives a PersistenceFactory on its
 * own connection with transactions, the console Logger and PersistenceList writes. Several tests
 * rely on Make.Tag so LIKE and equality filters match only rows made in the same run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MySqlConnector;
using PriroTec.Persistence;
using PriroTec.Persistence.Attributes;
using PriroTec.Persistence.BaseClasses;
using PriroTec.Persistence.Factory;
using PriroTec.PersistenceLite.BaseClasses;
using SYTEVIO.Models;
using Xunit;

namespace Tests.CheckerModels
{
    /// <summary>
    /// The checker stores this model in a table named gadgets; Index is a MySQL reserved word,
    /// which is why the ALTER below quotes it.
    /// </summary>
    public class Gadget : ModelBase
    {
        [MappedProperty]
        public string Name { get; set; }

        [MappedProperty]
        public decimal Weight { get; set; }

        [MappedProperty]
        public int Index { get; set; }
    }

    /// <summary>
    /// TableOptions overrides the table name, so this model is stored in Widget.
    /// </summary>
    [TableOptions(Name = "Widget")]
    public class Labelled : ModelBase
    {
        [MappedProperty]
        public string Name { get; set; }
    }
}

namespace Tests
{
    /// <summary>
    /// The empty subclass suffices: the static Add, Update, Get, UpdateSelf and All used below come
    /// from BaseCRUDRepository for TransportationUnit.
    /// </summary>
    public class UnitRepository : BaseCRUDRepository<TransportationUnit>
    {
    }

    [Collection("Database")]
    public class PersistenceTests
    {
        /// <summary>
        /// Reads a table's column names in table order through MySQL SHOW COLUMNS, mapped via
        /// TableColumn.Field.
        /// </summary>
        private static List<string> Columns(string table)
        {
            return ModelBaseFunctions.Query<TableColumn>("SHOW COLUMNS FROM " + table, null).Select(x => x.Field).ToList();
        }

        [Fact]
        public void L1_CheckerCreatesTableAndAddsMissingColumn()
        {
            var f = new PersistenceFactory();
            // Dropping first makes the checker create the table from scratch, so the column order
            // can be asserted.
            f.ExecutePlainQuery("DROP TABLE IF EXISTS gadgets");
            new DbModelChecker().CheckAllModelsInNamespace("Tests.CheckerModels");
            // Id comes first and Modified last, around the mapped properties in declaration order.
            Assert.Equal(new[] { "Id", "Name", "Weight", "Index", "Modified" }, Columns("gadgets"));

            // Index needs backquotes because it is a MySQL reserved word.
            f.ExecutePlainQuery("ALTER TABLE gadgets DROP COLUMN Weight, DROP COLUMN `Index`");
            // Check on one model, using this factory, adds the two missing columns back.
            new DbModelChecker().Check(new CheckerModels.Gadget(), f);
            // The factory connection is closed before the helper reads columns through
            // ModelBaseFunctions.
            f.Connection.Disconnect();
            Assert.Contains("Weight", Columns("gadgets"));
            Assert.Contains("Index", Columns("gadgets"));
        }

        [Fact]
        public void L2_CrudSavesAndDeletesChildrenWithTheirParent()
        {
            var action = Make.Saved(Make.Action(OrderActionTypeEnum.Load, Make.Line(2, 10), Make.Line(1, 0, 50)));
            // Both lines were written with the parent and carry its Id in OrderAction_Id.
            Assert.Equal(new[] { action.Id, action.Id }, ModelBaseFunctions.GetChilds<OrderLine>("OrderAction_Id", action.Id).Select(x => x.OrderAction_Id));

            action.Comment = "updated";
            // The child is flagged with SetModified before Update; the new Amount 3 × KgEach 10
            // reads back as KgTotal 30.
            action.OrderLines[0].Amount = 3;
            action.OrderLines[0].SetModified();
            ModelBaseFunctions.Update(action);
            var read = ModelBaseFunctions.Get<OrderAction>(action.Id);
            Assert.Equal("updated", read.Comment);
            Assert.Equal(30m, read.OrderLines.Single(x => x.Id == action.OrderLines[0].Id).KgTotal);

            // UpdateSelf writes the parent alone.
            action.Comment = "self";
            action.OrderLines[0].Amount = 9;
            action.OrderLines[0].SetModified();
            ModelBaseFunctions.UpdateSelf(action);
            read = ModelBaseFunctions.Get<OrderAction>(action.Id);
            Assert.Equal("self", read.Comment);
            Assert.Equal(3m, read.OrderLines.Single(x => x.Id == action.OrderLines[0].Id).Amount);

            // Remove on the read copy deletes the action and its lines; Get then returns null.
            ModelBaseFunctions.Remove(read);
            Assert.Null(ModelBaseFunctions.Get<OrderAction>(action.Id));
            Assert.Empty(ModelBaseFunctions.GetChilds<OrderLine>("OrderAction_Id", action.Id));

            // NumRows returns the query's scalar, here the largest Id plus 1000, which no row
            // holds yet.
            int customId = ModelBaseFunctions.NumRows("SELECT IFNULL(MAX(Id), 0) + 1000 FROM transportationunits");
            var custom = new TransportationUnit { Id = customId, Name = Make.Tag("C"), Size = "", ShortCode = "" };
            // AddWithCustomId inserts with the Id already set rather than a generated one.
            ModelBaseFunctions.AddWithCustomId(custom);
            Assert.Equal(custom.Name, ModelBaseFunctions.Get<TransportationUnit>(customId).Name);
        }

        [Fact]
        public void L2_RepositoryFacadeWritesThroughSubclass()
        {
            var unit = new TransportationUnit { Name = Make.Tag("R"), Size = "", ShortCode = "" };
            UnitRepository.Add(unit);
            unit.Name = Make.Tag("R");
            UnitRepository.Update(unit);
            Assert.Equal(unit.Name, UnitRepository.Get(unit.Id).Name);
            // UpdateSelf on a model without child lists still writes its own fields.
            unit.ShortCode = "SELF";
            UnitRepository.UpdateSelf(unit);
            Assert.Equal("SELF", UnitRepository.All().Single(x => x.Id == unit.Id).ShortCode);
        }

        [Fact]
        public void L3_QueriesReturnWhatTheRowsHold()
        {
            string tag = Make.Tag("Q");
            // B is saved before A, yet All is expected to list A before B, so its order is not
            // save order.
            var b = Make.Unit("B" + tag, 2.5m);
            var a = Make.Unit("A" + tag, 4m);
            var all = ModelBaseFunctions.All<TransportationUnit>();
            Assert.True(all.FindIndex(x => x.Id == a.Id) < all.FindIndex(x => x.Id == b.Id));

            // Find accepts a literal where string or one with @ parameters from an anonymous
            // object; both must match exactly one row.
            Assert.Equal(a.Id, ModelBaseFunctions.Find<TransportationUnit>("Name = '" + a.Name + "'").Single().Id);
            Assert.Equal(b.Id, ModelBaseFunctions.Find<TransportationUnit>("Name = @name", new { name = b.Name }).Single().Id);
            // The shared tag suffix limits the raw queries to these two rows.
            string where = " FROM transportationunits WHERE Name LIKE '%" + tag + "'";
            Assert.Equal(2, ModelBaseFunctions.Query<TransportationUnit>("SELECT *" + where).Count);
            Assert.Equal(2, ModelBaseFunctions.NumRows("SELECT COUNT(*)" + where));
            // 2.5 + 4 = 6.5; with no matching rows SQL SUM yields NULL, which SumQuery is expected
            // to return as 0.
            Assert.Equal(6.5m, ModelBaseFunctions.SumQuery("SELECT SUM(DepositValue)" + where));
            Assert.Equal(0m, ModelBaseFunctions.SumQuery("SELECT SUM(DepositValue) FROM transportationunits WHERE Name = @name", new { name = tag }));

            // Assert.Throws demands exactly System.Exception, not a subclass; a where of 1=1 and a
            // query with an SQL comment are both expected to be refused.
            Assert.Throws<Exception>(() => ModelBaseFunctions.Find<TransportationUnit>("1=1"));
            Assert.Throws<Exception>(() => ModelBaseFunctions.NumRows("SELECT COUNT(*) FROM orders -- comment"));
        }

        [Fact]
        public void L4_JoinFillsJoinPropertiesAndShortcutsMatch()
        {
            var address = Make.Saved(new LoadAddress { Name = Make.Tag("J"), Address = "Kade 1", ZipCode = "1000AA", City = "Amsterdam" });
            var order = Make.Saved(new Order { OrderDate = DateTime.Today });
            var ride = Make.Saved(new Ride { StartRide = DateTime.Today });
            var action = Make.Action(OrderActionTypeEnum.Load);
            action.LoadAddress_Id = address.Id;
            action.Order_Id = order.Id;
            action.Ride_Id = ride.Id;
            Make.Saved(action);

            // The where applies to the joined query, so the column is qualified with its table
            // name.
            var joined = ModelBaseFunctions.Join<OrderAction>("orderactions.Id = @id", new { id = action.Id }).Single();
            // The joined address lands in the lowercase loadAddress member.
            Assert.NotNull(joined.loadAddress);
            Assert.Equal(address.Name, joined.loadAddress.Name);
            Assert.Equal(order.Id, joined.Order.Id);
            Assert.Equal(ride.Id, joined.Ride.Id);

            // The string and int extension shortcuts return the same rows as the full calls.
            var shortcut = "orderactions.Id = @id".Join<OrderAction>(new { id = action.Id }).Single();
            Assert.Equal(address.Name, shortcut.loadAddress.Name);
            Assert.Equal(action.Id, action.Id.Get<OrderAction>().Id);
            // A null where joins every order action.
            Assert.Contains(ModelBaseFunctions.Join<OrderAction>(null), x => x.Id == action.Id);
        }

        [Fact]
        public void L5_FactoryReadsAndWritesOnItsOwnConnection()
        {
            string tag = Make.Tag("F");
            var f = new PersistenceFactory();
            // Connect takes a named entry; an unknown name throws in the next test.
            f.Connection.Connect("ConnectionString");
            var units = new List<TransportationUnit>();
            foreach (string name in new[] { "A" + tag, "B" + tag })
            {
                var unit = new TransportationUnit { Name = name, Size = "", ShortCode = "", DepositValue = 1.5m };
                // SetAdded marks the units for insert; UpdateFast gives them the Ids that
                // GetSingle uses below.
                unit.SetAdded();
                units.Add(unit);
            }
            f.UpdateFast(units, false, false, new string[] { });
            // Only the first unit is marked modified before the second UpdateFast; the count of
            // two shows no duplicate insert.
            units[0].ShortCode = "FAST";
            units[0].SetModified();
            f.UpdateFast(units, false, false, new string[] { });
            string where = "Name LIKE '%" + tag + "'";
            Assert.Equal(2, f.NumRows("SELECT COUNT(*) FROM transportationunits WHERE " + where));
            Assert.Equal("FAST", f.GetSingle(new TransportationUnit(), units[0].Id).ShortCode);
            // 1.5 on each of the two units gives 3.
            Assert.Equal(3m, f.SumQuery("SELECT SUM(DepositValue) FROM transportationunits WHERE " + where));

            var found = f.Find(new TransportationUnit(), where);
            Assert.Equal(new[] { "A" + tag, "B" + tag }, found.Select(x => x.Name));
            var single = f.GetSingle(new TransportationUnit(), found[1].Id);
            Assert.Equal(1.5m, single.DepositValue);
            // Find also takes MySqlParameter objects for the @ names.
            Assert.Equal(found[0].Id, f.Find(new TransportationUnit(), "Name = @name", new[] { new MySqlParameter("name", "A" + tag) }).Single().Id);

            single.ShortCode = "UPD";
            single.SetModified();
            f.Update(new List<TransportationUnit> { single });
            Assert.Equal("UPD", f.Query<TransportationUnit>("SELECT * FROM transportationunits WHERE Id = " + single.Id).Single().ShortCode);

            // A row that cannot be read fails the read, and the connection goes on.
            f.ExecutePlainQuery("UPDATE transportationunits SET Modified = '0000-00-00' WHERE Id = " + found[0].Id);
            Assert.ThrowsAny<Exception>(() => f.GetSingle(new TransportationUnit(), found[0].Id));
            // Deleting by Id still works on the row that could not be read.
            f.Delete(new TransportationUnit(), found[0].Id);
            Assert.Equal(1, f.NumRows("SELECT COUNT(*) FROM transportationunits WHERE " + where));
            // Checking Labelled makes sure the Widget table exists before it is written.
            new DbModelChecker().Check(new CheckerModels.Labelled(), f);
            var labelled = new CheckerModels.Labelled { Name = tag };
            labelled.SetAdded();
            f.Update(new List<CheckerModels.Labelled> { labelled });
            f.Delete(labelled, labelled.Id);
            // Find on an Id that no longer exists gives an empty list.
            Assert.Empty(f.Find(new CheckerModels.Labelled(), "Id = " + labelled.Id));
            var line = Make.Line(1, 1);
            line.OrderAction_Id = single.Id;
            // The line's OrderAction_Id is the unit's Id, used only as a number to filter on.
            f.Update(new List<OrderLine> { line }, false);
            f.DeleteChilds(new OrderLine(), "OrderAction_Id", single.Id);
            Assert.Equal(0, f.NumRows("SELECT COUNT(*) FROM orderlines WHERE OrderAction_Id = " + single.Id));
            Assert.Single(f.DapperQuery<TransportationUnit>("SELECT * FROM transportationunits WHERE " + where));
            // Query refuses a where of 1=1 just as Find does.
            Assert.Throws<Exception>(() => f.Query<TransportationUnit>("SELECT * FROM transportationunits WHERE 1=1"));
        }

        [Fact]
        public void L5_ConnectionRunsCommandsAfterCommit()
        {
            string name = Make.Tag("T");
            var f = new PersistenceFactory();
            f.Connection.Connect();
            f.Connection.BeginTransaction();
            // The insert runs inside an explicit transaction and the count sees it after the
            // commit.
            f.ExecutePlainQuery("INSERT INTO transportationunits (Name, Modified) VALUES ('" + name + "', NOW())");
            f.Connection.CommitTransaction();
            Assert.Equal(1, f.NumRows("SELECT COUNT(*) FROM transportationunits WHERE Name = '" + name + "'"));
            // A transaction left open by Disconnect, then a failed connect to an unknown entry,
            // must not undo the committed row; a fresh Connect still counts one.
            f.Connection.BeginTransaction();
            f.Connection.Disconnect();
            Assert.ThrowsAny<Exception>(() => f.Connection.Connect("NoSuchEntry"));
            f.Connection.Connect();
            Assert.Equal(1, f.NumRows("SELECT COUNT(*) FROM transportationunits WHERE Name = '" + name + "'"));
            f.Connection.Disconnect();
        }

        [Fact]
        public void L5_LoggerWritesTimestampedLinesOnlyWhenActive()
        {
            // Console output is redirected to capture Logger; the finally block restores it and
            // the static IsActive that other tests share.
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Written while Logger is inactive, so it must not appear.
                Logger.WriteLine("hidden");
                Logger.IsActive = true;
                DateTime now = DateTime.Now;
                Logger.WriteLine("shown");
                string line = output.ToString();
                Assert.DoesNotContain("hidden", line);
                Assert.EndsWith("-> shown" + Environment.NewLine, line);
                // The first 12 characters are the time as HH:mm:ss.fff, which must lie within a
                // second of the moment before the write.
                Assert.Equal(now, DateTime.ParseExact(line.Substring(0, 12), "HH:mm:ss.fff", null), TimeSpan.FromSeconds(1));
            }
            finally
            {
                Logger.IsActive = false;
                Console.SetOut(console);
            }
        }

        [Fact]
        public void L6_ListWritesAddedItemsAndDeletesItems()
        {
            // The parent action is saved first so its Id can be handed to the lines.
            var action = Make.Saved(Make.Action(OrderActionTypeEnum.Load));
            var list = new PersistenceList<OrderLine>();
            list.AddItem(Make.Line(1, 5));
            list.AddItem(Make.Line(2, 5));
            // SetReferenceId puts the action's Id in the OrderAction_Id column of every item
            // before Update writes the added ones.
            list.SetReferenceId(action.Id, "OrderAction_Id");
            list.Update();
            // KgTotal comes out as 1 × 5 and 2 × 5.
            Assert.Equal(new[] { 5m, 10m }, ModelBaseFunctions.GetChilds<OrderLine>("OrderAction_Id", action.Id).Select(x => x.KgTotal));

            list[0].Amount = 4;
            list[0].SetModified();
            var f = new PersistenceFactory();
            f.Connection.Connect();
            // UpdateWithFactory writes the modified item over the caller's open connection; 4 × 5
            // reads back as 20.
            list.UpdateWithFactory(f);
            f.Connection.Disconnect();
            Assert.Equal(20m, ModelBaseFunctions.Get<OrderLine>(list[0].Id).KgTotal);

            // DeleteItems removes the rows of the listed items from the table.
            list.DeleteItems();
            Assert.Empty(ModelBaseFunctions.GetChilds<OrderLine>("OrderAction_Id", action.Id));
        }
    }
}
