CREATE TABLE IF NOT EXISTS costadjust_fath (
	ID varchar(40) NOT NULL,
	ORGAN_CODE varchar(20) NULL,
	BUSDATE date NULL,
	VERIFIER varchar(40) NULL,
	MODITIME datetime NULL DEFAULT current_timestamp(),
	PRIMARY KEY (ID)
);
