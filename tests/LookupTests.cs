/*
 * Tests the lookup lists and the service type SOAP calls against a running backend. Each test
 * writes rows with fixed ids straight into the database through Backend, calls the endpoint, and
 * checks the parsed JSON or XML or reads the database back. Tests delete their ids before
 * inserting, so they can run again on the same database. One table of routes drives the lookup
 * test, so a new row there covers a new lookup with no new code.
 */
using System.Text.Json;

namespace Tests;

/// <summary>lorraTix's Lookup actions and QuavaDex's service type web methods. Ids 51000-51999.</summary>
public class LookupTests
{
    /// <summary>
    /// Credentials sent ahead of each SOAP body that should be accepted; refused cases use
    /// Backend.WrongLogin instead.
    /// </summary>
    const string Login = "<username>u</username><password>p</password>";

    // route, table, id column, JSON id, text column, JSON text, column that names the parent row (or null)
    static readonly (string Route, string Table, string Id, string JsonId, string Text, string JsonText, string Parent)[] Lookups =
    {
        ("jobtype", "JobType", "JobTypeID", "JobTypeID", "JobTypeDesc", "JobTypeDesc", null),
        ("jobtypefield", "JobTypeField", "JobTypeFieldID", "JobTypeFieldID", "FieldName", "FieldName", "JobTypeID"),
        ("jobtypefieldvalue", "JobTypeFieldValue", "JobTypeFieldValueID", "JobTypeFieldValueID", "Value", "Value", "JobTypeFieldID"),
        ("assettypefrequency", "AssetTypeFrequency", "AssetTypeFrequencyID", "AssetTypeFrequencyID", "FrequencyName", "FrequencyName", "AssetTypeID"),
        ("assettypefrequencycheck", "AssetTypeFrequencyCheck", "AssetTypeFrequencyCheckID", "AssetTypeFrequencyCheckID", "Item", "Item", "AssetTypeFrequencyID"),
        ("assettypedefect", "AssetTypeJSA", "AssetTypeJSAID", "AssetTypeDefectID", "Name", "Name", "AssetTypeID"),
        ("servicetype", "ServiceType", "ServiceTypeID", "ServiceTypeID", "ServiceTypeDesc", "ServiceTypeDesc", null),
        ("jobstatus", "JobStatus", "JobStatusID", "JobStatusID", "JobStatusDescription", "JobStatusDescription", null),
        ("jobpriority", "JobPriority", "JobPriorityID", "JobPriorityID", "JobPriorityDesc", "JobPriorityDesc", null),
        ("assetsystem", "AssetSystem", "AssetSystemID", "AssetSystemID", "AssetSystemDesc", "AssetSystemDesc", null),
        ("assettype", "AssetType", "AssetTypeID", "AssetTypeID", "AssetTypeDesc", "AssetTypeDesc", null),
        ("assettypefield", "AssetTypeField", "AssetTypeFieldID", "AssetTypeFieldID", "FieldName", "FieldName", "AssetTypeID"),
        ("assettypefieldvalue", "AssetTypeFieldValue", "AssetTypeFieldValueID", "AssetTypeFieldValueID", "Value", "Value", "AssetTypeFieldID"),
        ("assetcondition", "AssetCondition", "AssetConditionID", "AssetConditionID", "AssetConditionDesc", "AssetConditionDesc", null),
        ("readingtype", "ReadingType", "ReadingTypeID", "ReadingTypeID", "ReadingTypeDesc", "ReadingTypeDesc", null),
        ("paymenttype", "PaymentType", "PaymentTypeID", "PaymentTypeID", "PaymentTypeDesc", "PaymentTypeDesc", null),
        ("unitofmeasure", "UnitOfMeasure", "UnitOfMeasureID", "UnitOfMeasureID", "UnitOfMeasureDesc", "UnitOfMeasureDesc", null),
        ("defectcategory", "DefectCategory", "DefectCategoryID", "DefectCategoryID", "DefectCategoryDesc", "DefectCategoryDesc", null),
        ("surveydefectcategory", "SurveyDefectCategory", "SurveyDefectCategoryID", "SurveyDefectCategoryID", "SurveyDefectCategoryDesc", "SurveyDefectCategoryDesc", "SurveyID"),
    };

    /// <summary>
    /// For each lookup, the route's version must filter to rows whose RecordVersion is greater than
    /// it: row 51001 sits at that version and is left out, and the newer row 51002 comes back once.
    /// </summary>
    [Fact]
    public async Task EachLookupGivesTheRowsChangedSinceAVersion()
    {
        foreach (var l in Lookups)
        {
            // Clearing both ids first lets a rerun insert the same fixed ids again.
            Backend.Exec($"DELETE FROM {l.Table} WHERE {l.Id} IN (51001, 51002)");
            // Lookups with a parent column get 51000 there on both rows; for a null Parent both
            // strings are empty, so jobtype inserts just (JobTypeID, JobTypeDesc) VALUES (51001,
            // 'old jobtype').
            string parentColumn = l.Parent == null ? "" : ", " + l.Parent, parentValue = l.Parent == null ? "" : ", 51000";
            Backend.Exec($"INSERT INTO {l.Table} ({l.Id}, {l.Text}{parentColumn}) VALUES (51001, 'old {l.Route}'{parentValue})");
            // The insert doesn't set RecordVersion, so this is the value the database gave row
            // 51001; it must be read before row 51002 is added.
            int version = Convert.ToInt32(Backend.Scalar($"SELECT RecordVersion FROM {l.Table} WHERE {l.Id} = 51001"));
            Backend.Exec($"INSERT INTO {l.Table} ({l.Id}, {l.Text}{parentColumn}) VALUES (51002, 'new {l.Route}'{parentValue})");

            var rows = (await Backend.GetJson($"/lorraTix/api/Lookup/{l.Route}/{version}")).EnumerateArray().ToList();
            // Rows are matched on JsonId, not Id, because the JSON name can differ from the
            // column, as for assettypedefect, whose rows come from AssetTypeJSA.
            Assert.DoesNotContain(rows, r => r.GetProperty(l.JsonId).GetInt32() == 51001);
            var row = Assert.Single(rows, r => r.GetProperty(l.JsonId).GetInt32() == 51002);
            Assert.Equal($"new {l.Route}", row.GetProperty(l.JsonText).GetString());
            // The route is the failure message, so a failure inside the loop names its lookup.
            Assert.True(row.GetProperty("RecordVersion").GetInt32() > version, l.Route);
        }
    }

    /// <summary>
    /// The inventory lookup takes no version and returns each item joined with its store position
    /// and the quantity on hand there.
    /// </summary>
    [Fact]
    public async Task InventoryIsListedWithItsStorePositions()
    {
        Backend.Exec("DELETE FROM Inventory WHERE InventoryID = 51001");
        Backend.Exec("DELETE FROM StorePosition WHERE StorePositionID = 51001");
        Backend.Exec("DELETE FROM StorePositionInventory WHERE InventoryID = 51001");
        Backend.Exec("INSERT INTO Inventory (InventoryID, InventoryName) VALUES (51001, 'Filter 51001')");
        Backend.Exec("INSERT INTO StorePosition (StorePositionID, PositionName) VALUES (51001, 'Van 51001')");
        // The link row ties item 51001 to position 51001, so the one expected row carries fields
        // from all three tables.
        Backend.Exec("INSERT INTO StorePositionInventory (StorePositionID, InventoryID, QtyOnHand) VALUES (51001, 51001, 7.5)");

        var rows = (await Backend.GetJson("/lorraTix/api/Lookup/inventory")).EnumerateArray();
        var item = Assert.Single(rows, r => r.GetProperty("InventoryID").GetInt32() == 51001);
        Assert.Equal("Filter 51001", item.GetProperty("InventoryName").GetString());
        Assert.Equal(51001, item.GetProperty("StorePositionID").GetInt32());
        Assert.Equal("Van 51001", item.GetProperty("PositionName").GetString());
        Assert.Equal(7.5m, item.GetProperty("QtyOnHand").GetDecimal());
    }

    /// <summary>
    /// Builds the service type fields of a SOAP body with fixed expense and revenue codes; inactive
    /// is written as lowercase true or false.
    /// </summary>
    static string ServiceType(string itemId, string desc, bool inactive = false) =>
        $"<itemID>{itemId}</itemID><serviceTypeDesc>{desc}</serviceTypeDesc><expenseCode>E-1</expenseCode><revenueCode>R-1</revenueCode><inactive>{(inactive ? "true" : "false")}</inactive>";

    [Fact]
    public async Task ServiceTypeIsCreatedListedAndUpdated()
    {
        // After the update a run leaves its row under IT51002, so both item ids are cleared.
        Backend.Exec("DELETE FROM ServiceType WHERE ItemID IN ('IT51001', 'IT51002')");

        await Backend.Refused("CreateServiceType", Backend.WrongLogin + ServiceType("IT51001", "Plumbing 51001"));
        var create = await Backend.Soap("CreateServiceType", Login + ServiceType("IT51001", "Plumbing 51001"));
        Assert.Equal("true", create.Value("CreateServiceTypeResult"));
        Assert.Equal("Service type created.", create.Value("message"));

        var list = await Backend.Soap("ListServiceType", Login);
        Assert.Equal("true", list.Value("ListServiceTypeResult"));
        // The new row is found by its item id, since its ServiceTypeID comes from the database;
        // list element names are lowercase.
        var created = list.Descendants("servicetype").Single(s => (string)s.Element("itemid") == "IT51001");
        Assert.Equal("Plumbing 51001", (string)created.Element("servicetypedescription"));
        string id = (string)created.Element("servicetypeid");

        // Update picks the row by the listed id and replaces every field, so it moves the row to
        // IT51002 and marks it inactive.
        var update = await Backend.Soap("UpdateServiceType", Login + $"<serviceTypeID>{id}</serviceTypeID>" + ServiceType("IT51002", "Gas 51002", inactive: true));
        Assert.Equal("true", update.Value("UpdateServiceTypeResult"));
        Assert.Equal("Service type updated.", update.Value("message"));
        Assert.Equal(1, Convert.ToInt32(Backend.Scalar("SELECT COUNT(*) FROM ServiceType WHERE ServiceTypeID = @p0 AND ItemID = 'IT51002' AND ServiceTypeDesc = 'Gas 51002' AND InActive = 1", id)));

        // An item id already on a row is refused even with a different description.
        var again = await Backend.Soap("CreateServiceType", Login + ServiceType("IT51002", "Other"));
        Assert.Equal("false", again.Value("CreateServiceTypeResult"));
        Assert.Contains("already used", again.Value("message"));
    }

    [Fact]
    public async Task ServiceTypeWithoutItsDetailsIsRefused()
    {
        // Whitespace-only values count as empty, and both problems appear in one message.
        var create = await Backend.Soap("CreateServiceType", Login + ServiceType(" ", " "));
        Assert.Equal("false", create.Value("CreateServiceTypeResult"));
        Assert.Contains("Item id is empty", create.Value("message"));
        Assert.Contains("Service type is empty", create.Value("message"));

        // On update an id of 0 counts as empty.
        var update = await Backend.Soap("UpdateServiceType", Login + "<serviceTypeID>0</serviceTypeID>" + ServiceType("IT51003", ""));
        Assert.Equal("false", update.Value("UpdateServiceTypeResult"));
        Assert.Contains("Service type id is empty", update.Value("message"));
        Assert.Contains("Service type is empty", update.Value("message"));
    }
}
