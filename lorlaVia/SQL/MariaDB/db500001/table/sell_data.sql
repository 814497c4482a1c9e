CREATE TABLE IF NOT EXISTS sell_data (
	CORPID varchar(20) NOT NULL,
	ORGAN varchar(20) NOT NULL,
	DEPART varchar(20) NOT NULL,
	CODE varchar(20) NOT NULL,
	KD varchar(40) NULL,
	PRICE decimal(18,2) NULL DEFAULT 0,
	MEMPRICE decimal(18,2) NULL DEFAULT 0,
	STATE varchar(10) NULL DEFAULT '正常',
	MODITIME datetime NULL DEFAULT current_timestamp(),
	PRIMARY KEY (ORGAN, DEPART, CODE)
);
