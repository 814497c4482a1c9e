CREATE OR REPLACE VIEW sysdatabases AS
	select SCHEMA_NAME as name from information_schema.SCHEMATA;
