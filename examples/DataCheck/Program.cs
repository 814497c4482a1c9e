// Example host for w_data_check, the Elritec data-check dialog: corp "chk1", store S01, March 2026.
// Elritec.ini beside the exe names the store's ([Main]) and head office's ([Remote]) Forest servers.
using System;
using Jalmevik.Forest;
using Jalmevik.Forest.Elritec;

static class DataCheck
{
    [STAThread]
    static void Main()
    {
        F.Init("数据检查");
        Program.ad_startdate = new DateTime(2026, 3, 1);
        Program.ad_enddate = new DateTime(2026, 3, 31);
        new w_data_check { is_corpid = "chk1", Organ = "S01" }.ShowDialog();
    }
}
