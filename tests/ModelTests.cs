/*
 * Checks what the SYTEVIO models compute once saved and read back. Each test builds a model tree,
 * writes it with Make.Saved or ModelBaseFunctions.Add, reloads it by Id and asserts derived
 * totals, texts, orderings and related objects. Names made with Make.Tag keep rows apart from
 * those of earlier runs. The Database collection runs these tests one at a time on the shared
 * tables.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using PriroTec.Persistence;
using PriroTec.Persistence.BaseClasses;
using SYTEVIO.Models;
using Xunit;

namespace Tests
{
    [Collection("Database")]
    public class ModelTests
    {
        [Fact]
        public void M1_OrderTotalsComeFromItsLines()
        {
            var unit = Make.Unit();
            // The load lines give KgTotal 4 × 25 = 100 and the given 120; the unload line has
            // neither kg value, so the expected order weight is 100 + 120 = 220.
            var load = Make.Action(OrderActionTypeEnum.Load, Make.Line(4, 25, 0, 40), Make.Line(1, 0, 120, 15));
            var unload = Make.Action(OrderActionTypeEnum.Unload, Make.Line(3, 0, 0, 5));
            // Only the first load line gets a freight type; the second keeps its default, which
            // the short-code check at the end relies on.
            load.OrderLines[0].FreightType = FreightTypes.Fresh;
            // ForEach touches the load lines only, so the unload line keeps TransportationUnit_Id
            // 0.
            load.OrderLines.ForEach(x => x.TransportationUnit_Id = unit.Id);
            var order = new Order { FuelPrice = 5, TollSurcharge = 2.5m, QuantityDiscountType = QuantityDiscountType.Netto, OrderActions = new PersistenceList<OrderAction>() };
            order.OrderActions.AddItem(load);
            order.OrderActions.AddItem(unload);
            Make.Saved(order);

            var read = ModelBaseFunctions.Get<Order>(order.Id);
            Assert.Equal(220m, read.TotalWeight);
            // The expected 67.5 equals the three line prices 40 + 15 + 5 plus FuelPrice 5 and
            // TollSurcharge 2.5.
            Assert.Equal(67.5m, read.TotalPrice);
            // Setting FixedPrice on the read object changes TotalPrice in memory, without any
            // save.
            read.FixedPrice = 500;
            Assert.Equal(505m, read.TotalPrice);
            Assert.Equal("Netto gewicht", read.GetDiscountTypeString());

            var readLoad = read.OrderActions[0];
            // An action that never got a fleet state reads back with the text None.
            Assert.Equal("None", readLoad.LastFleetState);
            // KgTotal was given as 0 but reads back as Amount 4 × KgEach 25.
            Assert.Equal(100m, readLoad.OrderLines[0].KgTotal);
            Assert.Equal(220m, readLoad.GetTotalBrutoWeight());
            // Amounts split by action type: the load action counts 4 + 1 = 5 and no unload, the
            // unload action 3 and no load.
            Assert.Equal(5m, readLoad.GetTotalLoadAmount());
            Assert.Equal(0m, readLoad.GetTotalUnLoadAmount());
            Assert.Equal(3m, read.OrderActions[1].GetTotalUnLoadAmount());
            Assert.Equal(0m, read.OrderActions[1].GetTotalLoadAmount());
            // Only the start of the HTML is fixed; the 4 is the line amount and EP the short code
            // of the unit made by Make.Unit.
            Assert.StartsWith("<div style=\"margin-top: 5px\"><span>4EP</span><span> colli:0.0</span><span> Kaas 100KG</span>", readLoad.GetOrderLineString());
            Assert.Equal(new[] { "V", "D" }, readLoad.OrderLines.Select(x => OrderLine.GetFreightTypeShortCode(x.FreightType)));
        }

        [Fact]
        public void M2_InvoiceTaxesGroupByRate()
        {
            var customer = Make.Saved(new Customer { CompanyName = Make.Tag("I"), Address = "", ZipCode = "", City = "", DebtorNumber = "D-42" });
            var invoice = new Invoice { Customer_Id = customer.Id, InvoiceLines = new PersistenceList<InvoiceLine>() };
            // Two lines share rate 21, so GetTaxes should fold them into one entry: 21% of 100 +
            // 50 = 31.5, and 9% of 200 = 18, together 49.5.
            invoice.InvoiceLines.AddItem(new InvoiceLine { Total = 100, Tax = 21 });
            invoice.InvoiceLines.AddItem(new InvoiceLine { Total = 200, Tax = 9 });
            invoice.InvoiceLines.AddItem(new InvoiceLine { Total = 50, Tax = 21 });
            Make.Saved(invoice);
            // The log saved first has the later timestamp, so the expected order new, old fits
            // both save order and newest first.
            Make.Saved(new InvoiceLog { Invoice_Id = invoice.Id, Memo = "new", TimeStamp = DateTime.Now });
            Make.Saved(new InvoiceLog { Invoice_Id = invoice.Id, Memo = "old", TimeStamp = DateTime.Now.AddDays(-1) });

            var read = ModelBaseFunctions.Get<Invoice>(invoice.Id);
            var taxes = read.GetTaxes();
            // Keys are the tax rates, so two distinct rates give exactly two entries.
            Assert.Equal(2, taxes.Count);
            Assert.Equal(31.5m, taxes[21m]);
            Assert.Equal(18m, taxes[9m]);
            Assert.Equal(49.5m, read.GetTotalTax());
            Assert.Equal(new[] { "new", "old" }, read.InvoiceLogs.Select(x => x.Memo));
            Assert.Equal("D-42", read.DebtorNumber);
        }

        [Fact]
        public void M3_DiscountPicksHighestTierNotAboveAmount()
        {
            var discount = new QuantityDiscount { Prices = new PersistenceList<DiscountPrice>() };
            // Tiers are added out of quantity order.
            discount.Prices.AddItem(new DiscountPrice { Quantity = 20, Price = 8 });
            discount.Prices.AddItem(new DiscountPrice { Quantity = 10, Price = 10 });
            Make.Saved(discount);

            var read = ModelBaseFunctions.Get<QuantityDiscount>(discount.Id);
            // 15 lies between tiers 10 and 20, so tier 10's price applies; 25 is past both and
            // takes tier 20's price 8; 5 is below every tier and gives 0 rather than an error.
            Assert.Equal(10m, read.GetPrice(15));
            Assert.Equal(8m, read.GetPrice(25));
            Assert.Equal(0m, read.GetPrice(5));
            Assert.Equal("Emballage", read.QuantityDiscountTypeString(QuantityDiscountType.TransportationUnit));
        }

        [Fact]
        public void M4_RideOverviewMergesActionsByIndex()
        {
            // The country code is saved in lower case; the overview later expects it upper case.
            var country = Make.Saved(new Country { Name = Make.Tag("N"), CountryCode = "nl", TelephoneCountryCode = "31" });
            var customer = Make.Saved(new Customer { CompanyName = Make.Tag("C"), Address = "", ZipCode = "", City = "Utrecht", Country_Id = country.Id });
            var order = Make.Saved(new Order { Customer_Id = customer.Id });
            var ride = Make.Saved(new Ride { StartRide = DateTime.Today });
            var unit = Make.Unit();
            var actions = new List<OrderAction>();
            // Each pass makes a load action to another city with one line of 2 × 10 kg, all tied
            // to the same ride, order and unit.
            foreach (var city in new[] { "Amsterdam", "Rotterdam" })
            {
                var address = Make.Saved(new LoadAddress { Name = Make.Tag("A"), Address = "", ZipCode = "", City = city, Country_Id = country.Id });
                var action = Make.Action(OrderActionTypeEnum.Load, Make.Line(2, 10));
                action.OrderLines[0].TransportationUnit_Id = unit.Id;
                action.Ride_Id = ride.Id;
                action.Order_Id = order.Id;
                action.LoadAddress_Id = address.Id;
                actions.Add(action);
            }
            // Only the Amsterdam action gets OrderIndex 2 and IsVisible; the Rotterdam one keeps
            // its defaults, which the view-model variants below tell apart.
            actions[0].OrderIndex = 2;
            actions[0].IsVisible = true;
            actions[0].OrderLines[0].FreightType = FreightTypes.Frozen;
            actions[1].OrderLines[0].FreightType = FreightTypes.Fresh;
            actions.ForEach(x => Make.Saved(x));
            // A ride action at index 1 sits between the two order actions in the merged overview.
            Make.Saved(new RideAction { Ride_Id = ride.Id, OrderIndex = 1, Memo = "Pauze" });

            var read = ModelBaseFunctions.Get<Ride>(ride.Id);
            var overview = read.ActionsViewModel();
            // Entries come out by index: the Rotterdam action at its default 0, the pause at 1,
            // Amsterdam at 2.
            Assert.Equal(new[] { 0, 1, 2 }, overview.Select(x => x.Index));
            Assert.Equal(actions[1].Id, overview[0].OrderAction.Id);
            Assert.Equal("Pauze", overview[1].RideAction.Memo);
            // The flattened line text of the Rotterdam action: amount 2, short code EP, colli 0,
            // VERS for the fresh line, the description and 2 × 10 = 20 kg.
            Assert.Equal("2 EP colli: 0  VERS Kaas 20Kg ref: <br>", overview[0].OrderAction.OrderLines);
            // The frozen line of the Amsterdam action shows BEVROREN instead.
            Assert.Contains("BEVROREN", overview[2].OrderAction.OrderLines);
            Assert.Equal("NL", overview[2].OrderAction.CustomerCountryCode);

            // With the first argument true the entry at index 0 drops out, leaving the pause and
            // the Amsterdam action, the one with IsVisible set.
            Assert.Equal(new[] { 1, 2 }, read.ActionsViewModel(true).Select(x => x.Index));
            // In this variant the Amsterdam entry also carries the loaded OrderAction as
            // OrderActionOriginal.
            Assert.Equal(actions[0].Id, read.ActionsViewModel(true)[1].OrderActionOriginal.Id);
            // Passing true twice gives all three entries again.
            Assert.Equal(3, read.ActionsViewModel(true, true).Count);
            // The cities follow overview order, Rotterdam at index 0 before Amsterdam at 2.
            Assert.Equal("Rotterdam, Amsterdam", read.Cities());
        }

        [Fact]
        public void M5_LeavesOfTheYearWithTheirDriver()
        {
            var driver = Make.Saved(new Driver { FirstName = "Jan", MiddleName = "van", LastName = "Smit" });
            // AvailableDays is expected as MaxLeaveDays minus UsedDays: 25 − 27.5 = −2.5, so
            // overuse shows as a negative value.
            Make.Saved(new DriverLeaveHours { Driver_Id = driver.Id, Year = 2026, MaxLeaveDays = 25, UsedDays = 27.5m });
            // Of the four leaves, Leaves(2026) should keep the one inside the year and the one
            // starting late in it and running into the next. The one that starts in the year
            // before and the deleted one are left out.
            var inYear = Make.Saved(new DriverLeave { Driver_Id = driver.Id, StartTime = new DateTime(2026, 3, 2), EndTime = new DateTime(2026, 3, 6) });
            var overNewYear = Make.Saved(new DriverLeave { Driver_Id = driver.Id, StartTime = new DateTime(2026, 12, 30), EndTime = new DateTime(2027, 1, 2) });
            Make.Saved(new DriverLeave { Driver_Id = driver.Id, StartTime = new DateTime(2025, 12, 30), EndTime = new DateTime(2026, 1, 2) });
            Make.Saved(new DriverLeave { Driver_Id = driver.Id, StartTime = new DateTime(2026, 5, 1), EndTime = new DateTime(2026, 5, 1), Deleted = true });

            // LeaveDays holds one entry, the hours row saved above, reached through the driver.
            var hours = ModelBaseFunctions.Get<Driver>(driver.Id).LeaveDays.Single();
            Assert.Equal(-2.5m, hours.AvailableDays);
            Assert.Equal("Jan van Smit", hours.Driver.Name);
            var leaves = hours.Leaves(2026);
            Assert.Equal(new[] { inYear.Id, overNewYear.Id }, leaves.Select(x => x.Id));
            // The driver is also filled on each leave that Leaves returns.
            Assert.Equal("Jan van Smit", leaves[1].Driver.Name);
            // A null MiddleName leaves a single space between first and last name.
            Assert.Equal("Jan Smit", new Driver { FirstName = "Jan", MiddleName = null, LastName = "Smit" }.Name);
        }

        [Fact]
        public void M6_VehicleWarningsWithinFourteenDays()
        {
            // The plate is tagged in lower case; the read value is expected upper case.
            string plate = Make.Tag("ab-");
            var charter = Make.Saved(new Charter { Name = Make.Tag("H") });
            var car = Make.Saved(new Car { CarLicense = plate, DateAPK = DateTime.Now.AddDays(10), Charter_Id = charter.Id });
            // Find takes a where string whose @plate is filled from the anonymous object.
            var read = ModelBaseFunctions.Find<Car>("CarLicense = @plate", new { plate = plate }).Single();
            Assert.Equal(plate.ToUpper(), read.CarLicense);
            // Charter stays null while IsCharter is false, even with Charter_Id set.
            Assert.Null(read.Charter);
            // With Charter_Id set, ApkCheck is false although APK is 10 days away. Resetting
            // Charter_Id to 0 turns it true, and moving APK to 20 days turns it off again, outside
            // the fourteen days.
            Assert.False(read.ApkCheck);
            read.IsCharter = true;
            Assert.Equal(charter.Name, read.Charter.Name);
            read.Charter_Id = 0;
            Assert.True(read.ApkCheck);
            read.DateAPK = DateTime.Now.AddDays(20);
            Assert.False(read.ApkCheck);

            // Trailer is checked without saving: the licence is upper-cased on assignment, and the
            // checks compare each date to now.
            var trailer = new Trailer { LicenceNumber = "or-01-tr", Inspection = DateTime.Now.AddDays(10), CfkDate = DateTime.Now.AddDays(20) };
            Assert.Equal("OR-01-TR", trailer.LicenceNumber);
            Assert.True(trailer.InspectionCheck);
            Assert.False(trailer.CfkCheck);
            // A CFK date in the past still warns, while an inspection at DateTime.MinValue is
            // expected to give no warning.
            trailer.CfkDate = DateTime.Now.AddDays(-1);
            trailer.Inspection = DateTime.MinValue;
            Assert.True(trailer.CfkCheck);
            Assert.False(trailer.InspectionCheck);
        }

        [Fact]
        public void M7_CustomerFallbacksAndLoadAddresses()
        {
            // No mailing fields or planning email are set. The asserts expect them to fall back to
            // the visiting address, country and Email, while EmailAdministration keeps its own
            // value.
            var customer = new Customer { CompanyName = Make.Tag("K"), Address = "Kade 1", ZipCode = "1000AA", City = "Amsterdam", Country_Id = 3, Email = "info@kaas.nl", EmailAdministration = "admin@kaas.nl" };
            customer.CustomerContacts = new PersistenceList<CustomerContact>();
            customer.CustomerContacts.AddItem(new CustomerContact { Name = "Piet" });
            customer.CustomerLoadAddresses = new PersistenceList<CustomerLoadAddress>();
            string tag = Make.Tag("");
            // Addresses are saved B before A; the read-back list is expected sorted by
            // load-address name, A first.
            foreach (string name in new[] { "B" + tag, "A" + tag })
            {
                var address = Make.Saved(new LoadAddress { Name = name });
                customer.CustomerLoadAddresses.AddItem(new CustomerLoadAddress { LoadAddress_Id = address.Id });
            }
            Make.Saved(customer);

            var read = ModelBaseFunctions.Get<Customer>(customer.Id);
            Assert.Equal(new[] { "Kade 1", "1000AA", "Amsterdam" }, new[] { read.MailingAddress, read.MailingZipCode, read.MailingCity });
            Assert.Equal(3, read.Mailing_Country_Id);
            Assert.Equal("info@kaas.nl", read.EmailPlanning);
            Assert.Equal("admin@kaas.nl", read.EmailAdministration);
            Assert.Equal("Piet", read.CustomerContacts.Single().Name);
            Assert.Equal(new[] { "A" + tag, "B" + tag }, read.CustomerLoadAddresses.Select(x => x.LoadAddress.Name));
        }

        [Fact]
        public void M8_PickListActionsInIndexerOrder()
        {
            var actions = Enumerable.Range(0, 3).Select(x => Make.Saved(Make.Action(OrderActionTypeEnum.Load))).ToList();
            var pickList = Make.Saved(new PickList { PickDate = DateTime.Today });
            // Action i gets indexer indexers[i], so sorting by indexer yields actions 1, 2, 0.
            int[] indexers = { 2, 0, 1 };
            for (int i = 0; i < 3; i++)
            {
                Make.Saved(new PickListItem { PickList_Id = pickList.Id, OrderAction_Id = actions[i].Id, Indexer = indexers[i] });
            }

            var read = ModelBaseFunctions.Get<PickList>(pickList.Id);
            Assert.Equal(new[] { actions[1].Id, actions[2].Id, actions[0].Id }, read.OrderActions.Select(x => x.Id));
        }

        [Fact]
        public void M9_FavouriteActionKeepsItsLines()
        {
            // The favourite's lines are written with it and read back; All is expected to include
            // the new favourite among rows of earlier runs.
            var favourite = new FavoriteOrderAction { Name = Make.Tag("F"), OrderLines = new PersistenceList<FavoriteOrderLine>() };
            favourite.OrderLines.AddItem(new FavoriteOrderLine { Amount = 2, Description = "Kaas", KgTotal = 50 });
            Make.Saved(favourite);

            Assert.Equal(50m, ModelBaseFunctions.Get<FavoriteOrderAction>(favourite.Id).OrderLines.Single().KgTotal);
            Assert.Contains(ModelBaseFunctions.All<FavoriteOrderAction>(), x => x.Name == favourite.Name);
        }

        [Fact]
        public void M10_UserRolesReadBack()
        {
            // The user's Roles list holds link rows, and each link resolves its UserRole through
            // Role.
            var role = Make.Saved(new UserRole { Name = "Planner" });
            var user = new User { Name = Make.Tag("U"), Roles = new PersistenceList<UserInRole>() };
            user.Roles.AddItem(new UserInRole { UserRole_Id = role.Id });
            Make.Saved(user);

            Assert.Equal("Planner", ModelBaseFunctions.Get<User>(user.Id).Roles.Single().Role.Name);
        }

        [Fact]
        public void M11_AddressAndPackingRelations()
        {
            // The country code is given in lower case and is expected back as BE.
            var country = Make.Saved(new Country { Name = Make.Tag("B"), CountryCode = "be", TelephoneCountryCode = "32" });
            var region = Make.Saved(new Region { Name = "Vlaanderen", Code = "VL", Country_Id = country.Id });
            var address = new LoadAddress { Name = Make.Tag("L"), Country_Id = country.Id, Region_Id = region.Id, LoadAddressContacts = new PersistenceList<LoadAddressContact>(), LoadAddressTimes = new PersistenceList<LoadAddressTime>() };
            address.LoadAddressContacts.AddItem(new LoadAddressContact { Name = "Els" });
            address.LoadAddressTimes.AddItem(new LoadAddressTime { DayOfWeek = 1, CanLoad = true });
            // The address is saved together with its contacts and times in one call.
            Make.Saved(address);

            var read = ModelBaseFunctions.Get<LoadAddress>(address.Id);
            Assert.Equal("BE", read.Country.CountryCode);
            Assert.Equal("Vlaanderen", read.Region.Name);
            // The relation is walked both ways: region to country by GetCountry, and country to
            // its Regions, which holds just this region because the country is new.
            Assert.Equal(country.Id, read.Region.GetCountry().Id);
            Assert.Equal(region.Id, read.Country.Regions.Single().Id);
            Assert.Equal("Els", read.LoadAddressContacts.Single().Name);
            Assert.True(read.LoadAddressTimes.Single().CanLoad);

            var unit = Make.Unit();
            // Packing and mutation point at the same address and unit; reading the packing fills
            // Mutations and each mutation's LoadAddress.
            var packing = Make.Saved(new Packing { TransportationUnit_Id = unit.Id, LoadAddress_Id = address.Id, TotalCount = 5 });
            Make.Saved(new PackingMutation { Packing_Id = packing.Id, LoadAddress_Id = address.Id, TransportationUnit_Id = unit.Id, Loaded = 5 });
            var readPacking = ModelBaseFunctions.Get<Packing>(packing.Id);
            Assert.Equal(5m, readPacking.Mutations.Single().Loaded);
            Assert.Equal(address.Name, readPacking.Mutations[0].LoadAddress.Name);
            Assert.Equal(unit.Name, readPacking.TransportationUnit.Name);
        }

        /// <summary>
        /// With validateAllProperties true, TryValidateObject checks every validation attribute,
        /// not only Required; the result list is dropped since only pass or fail is asserted.
        /// </summary>
        private static bool Valid(object model)
        {
            return Validator.TryValidateObject(model, new ValidationContext(model), new List<ValidationResult>(), true);
        }

        [Fact]
        public void M12_PasswordFormsValidate()
        {
            // For each form, a too-short password and a mismatched confirmation each fail, and
            // only a matching longer pair passes.
            Assert.False(Valid(new ChangeLoginDetailsViewModel { UserName = "jan", NewPassword = "kort", ConfirmPassword = "kort" }));
            Assert.False(Valid(new ChangeLoginDetailsViewModel { UserName = "jan", NewPassword = "geheim123", ConfirmPassword = "geheim124" }));
            Assert.True(Valid(new ChangeLoginDetailsViewModel { UserName = "jan", NewPassword = "geheim123", ConfirmPassword = "geheim123" }));
            Assert.False(Valid(new ResetPasswordViewModel { Password = "kort", ConfirmPassword = "kort" }));
            Assert.False(Valid(new ResetPasswordViewModel { Password = "geheim123", ConfirmPassword = "geheim124" }));
            Assert.True(Valid(new ResetPasswordViewModel { Password = "geheim123", ConfirmPassword = "geheim123" }));
        }
    }
}
