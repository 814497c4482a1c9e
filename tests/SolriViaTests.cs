using System.Collections.Generic;
using g;
using Jalmevik.Forest;
using Sybase.DataWindow;
using Xunit;

public class SolriViaTests
{
    [Fact]
    public void ScaleGridImportsCsvAndFindsRows()
    {
        var dw = new n_dwobject();
        dw.DataWindowObject = "dw_sh_scale";
        Assert.StartsWith("select code,name,type,ipaddress,lastdate", dw.Describe("DataWindow.Table.Select"));
        Assert.Equal(3, dw.ImportString("1,\"秤,一\",寺冈,127.0.0.2,2024-01-01 00:00:00,0,\r\n2,秤二,托利多,127.0.0.3,,0,1\r\n3,秤三,寺冈xx,127.0.0.4,,0,1\r\n", FileSaveAsType.Csv));
        Assert.Equal("秤,一", dw.GetItemString(1, "name"));
        Assert.True(dw.IsItemNull(1, "netstatus"));
        Assert.Equal(2, dw.FindRow("Ipaddress='127.0.0.3'", 1, dw.RowCount));
        Assert.Equal(0, dw.FindRow("code=3 and type not in ('寺冈xx','寺冈SM110xx','寺冈SM12xx0')", 1, dw.RowCount));
        Assert.Equal(0, dw.FindRow("code=1", 2, dw.RowCount));
        dw.SetItemDouble(2, "netstatus", 0);
        List<xdic> rows = dw.ExportJson(1, dw.RowCount, "", "");
        Assert.Equal("0", rows[1].GetString("netstatus"));
        Assert.Equal("2024-01-01 00:00:00", rows[0].GetString("lastdate"));
    }
}
