CREATE TABLE IF NOT EXISTS sh_scale (
	CODE varchar(20) NOT NULL,
	NAME varchar(60) NULL,
	TYPE varchar(40) NULL,
	IPADDRESS varchar(60) NULL,
	SERVERID varchar(20) NULL,
	MORESORT varchar(100) NULL,
	STATE varchar(10) NULL DEFAULT '正常',
	LASTDATE datetime NULL,
	PRIMARY KEY (CODE)
);
