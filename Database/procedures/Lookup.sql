-- Lookup lists the devices sync (rows changed since a version), inventory, and QuavaDex's service type web methods.
DELIMITER //

DROP PROCEDURE IF EXISTS WebService_List_JobType//
CREATE PROCEDURE WebService_List_JobType(IN Version INT)
BEGIN
    SELECT t.JobTypeID, t.JobTypeDesc, t.SafetyCheckID, t.RecordVersion
    FROM JobType t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_JobTypeField//
CREATE PROCEDURE WebService_List_JobTypeField(IN Version INT)
BEGIN
    SELECT t.JobTypeFieldID, t.JobTypeID, t.CategoryName, t.FieldName, t.FieldTypeID, t.OrderNo, t.RecordVersion
    FROM JobTypeField t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_JobTypeFieldValue//
CREATE PROCEDURE WebService_List_JobTypeFieldValue(IN Version INT)
BEGIN
    SELECT t.JobTypeFieldValueID, t.JobTypeFieldID, t.Value, t.ValueDescription, t.RecordVersion
    FROM JobTypeFieldValue t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_AssetTypeFrequency//
CREATE PROCEDURE WebService_List_AssetTypeFrequency(IN Version INT)
BEGIN
    SELECT t.AssetTypeFrequencyID, t.AssetTypeID, t.FrequencyName, t.`Interval`, t.IntervalID, t.RecordVersion
    FROM AssetTypeFrequency t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_AssetTypeFrequencyCheck//
CREATE PROCEDURE WebService_List_AssetTypeFrequencyCheck(IN Version INT)
BEGIN
    SELECT t.AssetTypeFrequencyCheckID, t.AssetTypeFrequencyID, t.Item, t.Description, t.RecordVersion
    FROM AssetTypeFrequencyCheck t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_AssetTypeDefect//
CREATE PROCEDURE WebService_List_AssetTypeDefect(IN Version INT)
BEGIN
    SELECT t.AssetTypeJSAID, t.AssetTypeID, t.Name, t.`Condition`, t.Control, t.RecordVersion
    FROM AssetTypeJSA t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_ServiceType//
CREATE PROCEDURE WebService_List_ServiceType(IN Version INT)
BEGIN
    SELECT t.ServiceTypeID, t.ServiceTypeDesc, t.IsExpense, t.RecordVersion
    FROM ServiceType t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_JobStatus//
CREATE PROCEDURE WebService_List_JobStatus(IN Version INT)
BEGIN
    SELECT t.JobStatusID, t.JobStatusDescription, t.OrderNo, t.BackgroundColor, t.FontColor, t.RecordVersion
    FROM JobStatus t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_JobPriority//
CREATE PROCEDURE WebService_List_JobPriority(IN Version INT)
BEGIN
    SELECT t.JobPriorityID, t.JobPriorityDesc, t.DaysOffset, t.RecordVersion
    FROM JobPriority t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_AssetSystem//
CREATE PROCEDURE WebService_List_AssetSystem(IN Version INT)
BEGIN
    SELECT t.AssetSystemID, t.AssetSystemDesc, t.RecordVersion
    FROM AssetSystem t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_AssetType//
CREATE PROCEDURE WebService_List_AssetType(IN Version INT)
BEGIN
    SELECT t.AssetTypeID, t.AssetTypeDesc, t.AssetSystemID, t.ExpectedLifeYears, t.RecordVersion
    FROM AssetType t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_AssetTypeField//
CREATE PROCEDURE WebService_List_AssetTypeField(IN Version INT)
BEGIN
    SELECT t.AssetTypeFieldID, t.AssetTypeID, t.CategoryName, t.FieldName, t.FieldTypeID, t.OrderNo, t.RecordVersion
    FROM AssetTypeField t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_AssetTypeFieldValue//
CREATE PROCEDURE WebService_List_AssetTypeFieldValue(IN Version INT)
BEGIN
    SELECT t.AssetTypeFieldValueID, t.AssetTypeFieldID, t.Value, t.ValueDescription, t.RecordVersion
    FROM AssetTypeFieldValue t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_AssetCondition//
CREATE PROCEDURE WebService_List_AssetCondition(IN Version INT)
BEGIN
    SELECT t.AssetConditionID, t.AssetConditionDesc, t.RecordVersion
    FROM AssetCondition t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_ReadingType//
CREATE PROCEDURE WebService_List_ReadingType(IN Version INT)
BEGIN
    SELECT t.ReadingTypeID, t.ReadingTypeDesc, t.RecordVersion
    FROM ReadingType t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_PaymentType//
CREATE PROCEDURE WebService_List_PaymentType(IN Version INT)
BEGIN
    SELECT t.PaymentTypeID, t.PaymentTypeDesc, t.RecordVersion
    FROM PaymentType t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_UnitOfMeasure//
CREATE PROCEDURE WebService_List_UnitOfMeasure(IN Version INT)
BEGIN
    SELECT t.UnitOfMeasureID, t.UnitOfMeasureDesc, t.RecordVersion
    FROM UnitOfMeasure t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_DefectCategory//
CREATE PROCEDURE WebService_List_DefectCategory(IN Version INT)
BEGIN
    SELECT t.DefectCategoryID, t.DefectCategoryDesc, t.RecordVersion
    FROM DefectCategory t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

DROP PROCEDURE IF EXISTS WebService_List_SurveyDefectCategory//
CREATE PROCEDURE WebService_List_SurveyDefectCategory(IN Version INT)
BEGIN
    SELECT t.SurveyDefectCategoryID, t.SurveyID, t.SurveyDefectCategoryDesc, t.RecordVersion
    FROM SurveyDefectCategory t
    WHERE t.RecordVersion > IFNULL(Version, 0)
    ORDER BY t.RecordVersion;
END//

-- Each inventory item with its store positions and the quantity on hand there.
DROP PROCEDURE IF EXISTS WebService_List_Inventory//
CREATE PROCEDURE WebService_List_Inventory()
BEGIN
    SELECT i.InventoryID, i.InventoryName, sp.StorePositionID, sp.PositionName, spi.QtyOnHand
    FROM Inventory i
    LEFT JOIN StorePositionInventory spi ON spi.InventoryID = i.InventoryID
    LEFT JOIN StorePosition sp ON sp.StorePositionID = spi.StorePositionID
    WHERE i.InActive = 0
    ORDER BY i.InventoryName, i.InventoryID, sp.PositionName;
END//

DROP PROCEDURE IF EXISTS WebService_ServiceType_ListAll//
CREATE PROCEDURE WebService_ServiceType_ListAll()
BEGIN
    SELECT s.ServiceTypeID, s.ServiceTypeDesc, s.ItemID, s.ExpenseCode, s.RevenueCode, s.IsExpense, s.InActive
    FROM ServiceType s
    ORDER BY s.ServiceTypeDesc, s.ServiceTypeID;
END//

-- Message stays empty on success; an item id already used by another service type is refused.
DROP PROCEDURE IF EXISTS WebService_ServiceType_Create//
CREATE PROCEDURE WebService_ServiceType_Create(IN ItemID VARCHAR(500), IN ServiceTypeDesc VARCHAR(200), IN ExpenseCode VARCHAR(500),
                                               IN RevenueCode VARCHAR(500), IN InActive TINYINT(1), OUT Message VARCHAR(4000))
BEGIN
    SET Message = '';
    IF EXISTS (SELECT 1 FROM ServiceType s WHERE s.ItemID = ItemID) THEN
        SET Message = CONCAT('Item id ', ItemID, ' is already used by another service type.');
    ELSE
        INSERT INTO ServiceType (ItemID, ServiceTypeDesc, ExpenseCode, RevenueCode, InActive)
        VALUES (ItemID, ServiceTypeDesc, ExpenseCode, RevenueCode, IFNULL(InActive, 0));
    END IF;
END//

DROP PROCEDURE IF EXISTS WebService_ServiceType_Update//
CREATE PROCEDURE WebService_ServiceType_Update(IN ServiceTypeID INT, IN ItemID VARCHAR(500), IN ServiceTypeDesc VARCHAR(200),
                                               IN ExpenseCode VARCHAR(500), IN RevenueCode VARCHAR(500), IN InActive TINYINT(1),
                                               OUT Message VARCHAR(4000))
BEGIN
    SET Message = '';
    IF NOT EXISTS (SELECT 1 FROM ServiceType s WHERE s.ServiceTypeID = ServiceTypeID) THEN
        SET Message = 'Service type does not exist.';
    ELSEIF EXISTS (SELECT 1 FROM ServiceType s WHERE s.ItemID = ItemID AND s.ServiceTypeID <> ServiceTypeID) THEN
        SET Message = CONCAT('Item id ', ItemID, ' is already used by another service type.');
    ELSE
        UPDATE ServiceType s
        SET s.ItemID = ItemID, s.ServiceTypeDesc = ServiceTypeDesc, s.ExpenseCode = ExpenseCode,
            s.RevenueCode = RevenueCode, s.InActive = IFNULL(InActive, 0)
        WHERE s.ServiceTypeID = ServiceTypeID;
    END IF;
END//

DELIMITER ;
