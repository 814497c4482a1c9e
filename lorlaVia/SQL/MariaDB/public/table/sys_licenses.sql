CREATE TABLE IF NOT EXISTS sys_licenses (
	MAC varchar(40) NOT NULL,
	CORPID varchar(20) NOT NULL,
	NAME varchar(100) NULL,
	PRIMARY KEY (MAC)
);
