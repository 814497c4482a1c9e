CREATE TABLE IF NOT EXISTS poslist (
	CORPID varchar(20) NOT NULL,
	POSID varchar(40) NOT NULL,
	IPADDRESS varchar(60) NULL,
	MAC varchar(40) NULL,
	GUID varchar(60) NULL,
	CODE varchar(20) NULL,
	SERVERID varchar(20) NULL,
	TYPE varchar(20) NULL,
	PRIMARY KEY (CORPID, POSID)
);
