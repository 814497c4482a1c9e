-- Head office differs from the store on one key of each item.
update account set amount=7 where busdate='2026-03-02';
update cur_stock set sum_cost=140 where provider='P02';
update shop_repo set sum_price=170 where busdate='2026-03-02';
update billdata_chi set amount=5 where id='B002' and no=1;
update costadjust_chi set costprice=5 where id='C001';
update balance_chi set occur_sum=90 where id='J001' and no=2;
update shopsell_chi set sum_price=9 where id='L002';
delete from sell_waste_all where selldate='2026-03-01 18:30:00';
update receive_repo set sum_sell=20 where busdate='2026-03-01' and organ='S01';
