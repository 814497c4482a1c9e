CREATE TABLE IF NOT EXISTS sys_depart (
	CORPID varchar(20) NOT NULL,
	ORGAN varchar(20) NOT NULL,
	CODE varchar(20) NOT NULL,
	NAME varchar(100) NULL,
	GRADE varchar(10) NULL,
	NATURE varchar(10) NULL,
	STATE varchar(10) NULL,
	BRANCH_ID varchar(20) NULL,
	ORGAN_CODE varchar(20) NULL,
	PRIMARY KEY (CORPID, CODE)
);
