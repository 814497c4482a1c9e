CREATE OR REPLACE VIEW sysobjects AS
	select TABLE_NAME as name, TABLE_SCHEMA as dbname, TABLE_TYPE as xtype from information_schema.TABLES where TABLE_SCHEMA = database();
