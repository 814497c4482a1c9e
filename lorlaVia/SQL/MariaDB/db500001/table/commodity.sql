CREATE TABLE IF NOT EXISTS commodity (
	CORPID varchar(20) NOT NULL,
	CODE varchar(20) NOT NULL,
	NAME varchar(100) NULL,
	SPEC varchar(40) NULL,
	UNIT varchar(10) NULL,
	SPELL varchar(40) NULL,
	SORT varchar(20) NULL,
	PROVIDER varchar(20) NULL,
	PRODUCER varchar(100) NULL,
	JJFS int NULL DEFAULT 0,
	PRICE decimal(18,2) NULL DEFAULT 0,
	MEMPRICE decimal(18,2) NULL DEFAULT 0,
	KEEPDAY int NULL,
	STATE varchar(10) NULL,
	MODITIME datetime NULL DEFAULT current_timestamp(),
	PRIMARY KEY (CODE)
);
