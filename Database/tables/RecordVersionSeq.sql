-- Shared counter for the RecordVersion columns that the sync (ByVersion) calls compare against:
-- each insert or update of a versioned row takes the next value (see the tables' triggers).
DROP SEQUENCE IF EXISTS RecordVersionSeq;
CREATE SEQUENCE RecordVersionSeq START WITH 1 INCREMENT BY 1 NOCACHE;
