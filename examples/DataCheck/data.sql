-- Sample data of corp chk1 for the data-check example, loaded into both the store and head office:
-- store S01 (parent code MS) with departments D01 (S01) and D02 (S02), March 2026.
insert into system_config(corpid,code,message) values('chk1','MS','S01');
insert into sys_organ(corpid,code,name) values('chk1','S01','一店'),('chk1','S02','二店');
insert into sys_depart(corpid,organ,code,name,organ_code) values('chk1','S01','D01','食品','S01'),('chk1','S02','D02','百货','S01');
insert into account(busdate,organ,code,amount,sum_cost,sum_price,moditime) values
 ('2026-03-01','S01','A01',10,50,80,'2020-01-01'),('2026-03-01','S02','A01',4,20,32,'2020-01-01'),
 ('2026-03-02','S01','A01',8,40,64,'2020-01-01'),('2026-03-03','S01','A02',5,15,25,'2020-01-01');
insert into cur_stock(organ,code,provider,amount,sum_cost,sum_price,moditime) values
 ('S01','A01','P01',30,150,240,'2020-01-01'),('S01','A02','P02',12,36,60,'2020-01-01'),('S02','A01','P01',6,30,48,'2020-01-01');
insert into shop_repo(busdate,organ,depart,cover,sum_cost,sum_price,moditime) values
 ('2026-03-01','S01','D01',2,100,150,'2020-01-01'),('2026-03-01','S02','D02',1,60,90,'2020-01-01'),
 ('2026-03-02','S01','D01',3,120,180,'2020-01-01');
insert into billdata_fath(id,organ_code,busdate,verifier,moditime) values
 ('B001','S01','2026-03-01','admin','2020-01-01'),('B002','S01','2026-03-02','admin','2020-01-01'),('B003','S01','2026-03-02',null,'2020-01-01');
insert into billdata_chi(id,no,code,amount,costprice,price) values
 ('B001',1,'A01',10,5,8),('B002',1,'A01',6,5,8),('B002',2,'A02',2,3,5),('B003',1,'A01',1,5,8);
insert into costadjust_fath(id,organ_code,busdate,verifier,moditime) values
 ('C001','S01','2026-03-05','admin','2020-01-01'),('C002','S01','2026-03-06','admin','2020-01-01');
insert into costadjust_chi(id,no,code,amount,costprice,price) values ('C001',1,'A01',10,5.2,8),('C002',1,'A02',4,3.1,5);
insert into balance_fath(id,organ_code,busdate,verifier,moditime) values
 ('J001','S01','2026-03-10','admin','2020-01-01'),('J002','S01','2026-03-20','admin','2020-01-01');
insert into balance_chi(id,no,occur_sum,sum_price) values ('J001',1,500,800),('J001',2,100,150),('J002',1,300,420);
insert into shopsell_fath(id,organ_code,busdate,verifier,moditime) values
 ('L001','S01','2026-03-15','admin','2020-01-01'),('L002','S01','2026-03-16','admin','2020-01-01');
insert into shopsell_chi(id,no,code,amount,sum_cost,sum_price) values ('L001',1,'A01',3,15,24),('L002',1,'A02',2,6,10);
insert into sell_waste_all(selldate,depart,code,amount,sum_sell,moditime) values
 ('2026-03-01 09:10:00','D01','A01',2,16,'2020-01-01'),('2026-03-01 18:30:00','D01','A02',1,5,'2020-01-01'),
 ('2026-03-02 10:00:00','D01','A01',3,24,'2020-01-01'),('2026-03-31 23:59:00','D01','A01',1,8,'2020-01-01');
insert into receive_repo(busdate,organ,operator,sum_sell,moditime) values
 ('2026-03-01','S01','001',21,'2020-01-01'),('2026-03-01','S02','002',32,'2020-01-01'),('2026-03-02','S01','001',24,'2020-01-01');
