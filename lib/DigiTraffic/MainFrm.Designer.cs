namespace DigiTraffic
{
    partial class MainFrm
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.btn_del_dept = new System.Windows.Forms.Button();
            this.btn_del_mg = new System.Windows.Forms.Button();
            this.btn_del_plu = new System.Windows.Forms.Button();
            this.btn_send_dept = new System.Windows.Forms.Button();
            this.btn_send_mg = new System.Windows.Forms.Button();
            this.btn_send_plu = new System.Windows.Forms.Button();
            this.lbStatus = new System.Windows.Forms.Label();
            this.btn_receive_plutrans = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.btn_clear_plutrans = new System.Windows.Forms.Button();
            this.btn_receive_rpt = new System.Windows.Forms.Button();
            this.btn_clear_rpt = new System.Windows.Forms.Button();
            this.btn_recieve_total = new System.Windows.Forms.Button();
            this.btn_clear_total = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btn_receive_stock = new System.Windows.Forms.Button();
            this.btn_clear_stock = new System.Windows.Forms.Button();
            this.edt_ipaddr = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btn_psk = new System.Windows.Forms.Button();
            this.btn_pskdel = new System.Windows.Forms.Button();
            this.btn_scale_data = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btn_del_dept
            // 
            this.btn_del_dept.Location = new System.Drawing.Point(29, 12);
            this.btn_del_dept.Name = "btn_del_dept";
            this.btn_del_dept.Size = new System.Drawing.Size(95, 53);
            this.btn_del_dept.TabIndex = 0;
            this.btn_del_dept.Text = "清除部门";
            this.btn_del_dept.UseVisualStyleBackColor = true;
            this.btn_del_dept.Visible = false;
            this.btn_del_dept.Click += new System.EventHandler(this.btn_del_dept_Click);
            // 
            // btn_del_mg
            // 
            this.btn_del_mg.Location = new System.Drawing.Point(124, 12);
            this.btn_del_mg.Name = "btn_del_mg";
            this.btn_del_mg.Size = new System.Drawing.Size(95, 53);
            this.btn_del_mg.TabIndex = 1;
            this.btn_del_mg.Text = "清除主组";
            this.btn_del_mg.UseVisualStyleBackColor = true;
            this.btn_del_mg.Visible = false;
            this.btn_del_mg.Click += new System.EventHandler(this.btn_del_mg_Click);
            // 
            // btn_del_plu
            // 
            this.btn_del_plu.Location = new System.Drawing.Point(219, 12);
            this.btn_del_plu.Name = "btn_del_plu";
            this.btn_del_plu.Size = new System.Drawing.Size(95, 53);
            this.btn_del_plu.TabIndex = 2;
            this.btn_del_plu.Text = "清除品项";
            this.btn_del_plu.UseVisualStyleBackColor = true;
            this.btn_del_plu.Visible = false;
            this.btn_del_plu.Click += new System.EventHandler(this.btn_del_plu_Click);
            // 
            // btn_send_dept
            // 
            this.btn_send_dept.Location = new System.Drawing.Point(314, 12);
            this.btn_send_dept.Name = "btn_send_dept";
            this.btn_send_dept.Size = new System.Drawing.Size(95, 53);
            this.btn_send_dept.TabIndex = 3;
            this.btn_send_dept.Text = "发送部门";
            this.btn_send_dept.UseVisualStyleBackColor = true;
            this.btn_send_dept.Visible = false;
            this.btn_send_dept.Click += new System.EventHandler(this.btn_send_dept_Click);
            // 
            // btn_send_mg
            // 
            this.btn_send_mg.Location = new System.Drawing.Point(409, 12);
            this.btn_send_mg.Name = "btn_send_mg";
            this.btn_send_mg.Size = new System.Drawing.Size(95, 53);
            this.btn_send_mg.TabIndex = 4;
            this.btn_send_mg.Text = "发送主组";
            this.btn_send_mg.UseVisualStyleBackColor = true;
            this.btn_send_mg.Visible = false;
            this.btn_send_mg.Click += new System.EventHandler(this.btn_send_mg_Click);
            // 
            // btn_send_plu
            // 
            this.btn_send_plu.Location = new System.Drawing.Point(504, 12);
            this.btn_send_plu.Name = "btn_send_plu";
            this.btn_send_plu.Size = new System.Drawing.Size(95, 53);
            this.btn_send_plu.TabIndex = 5;
            this.btn_send_plu.Text = "发送品项";
            this.btn_send_plu.UseVisualStyleBackColor = true;
            this.btn_send_plu.Visible = false;
            this.btn_send_plu.Click += new System.EventHandler(this.btn_send_plu_Click);
            // 
            // lbStatus
            // 
            this.lbStatus.AutoSize = true;
            this.lbStatus.Font = new System.Drawing.Font("宋体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lbStatus.Location = new System.Drawing.Point(589, 156);
            this.lbStatus.Name = "lbStatus";
            this.lbStatus.Size = new System.Drawing.Size(130, 24);
            this.lbStatus.TabIndex = 6;
            this.lbStatus.Text = "Processing";
            this.lbStatus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lbStatus.Visible = false;
            // 
            // btn_receive_plutrans
            // 
            this.btn_receive_plutrans.Location = new System.Drawing.Point(29, 71);
            this.btn_receive_plutrans.Name = "btn_receive_plutrans";
            this.btn_receive_plutrans.Size = new System.Drawing.Size(95, 53);
            this.btn_receive_plutrans.TabIndex = 0;
            this.btn_receive_plutrans.Text = "接收标签交易记录";
            this.btn_receive_plutrans.UseVisualStyleBackColor = true;
            this.btn_receive_plutrans.Visible = false;
            this.btn_receive_plutrans.Click += new System.EventHandler(this.btn_receive_plutrans_Click);
            // 
            // listView1
            // 
            this.listView1.FullRowSelect = true;
            this.listView1.GridLines = true;
            this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listView1.Location = new System.Drawing.Point(1, 1);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(405, 139);
            this.listView1.TabIndex = 7;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // btn_clear_plutrans
            // 
            this.btn_clear_plutrans.Location = new System.Drawing.Point(124, 71);
            this.btn_clear_plutrans.Name = "btn_clear_plutrans";
            this.btn_clear_plutrans.Size = new System.Drawing.Size(95, 53);
            this.btn_clear_plutrans.TabIndex = 0;
            this.btn_clear_plutrans.Text = "清除表中的标签交易记录";
            this.btn_clear_plutrans.UseVisualStyleBackColor = true;
            this.btn_clear_plutrans.Visible = false;
            this.btn_clear_plutrans.Click += new System.EventHandler(this.btn_clearplutrans_Click);
            // 
            // btn_receive_rpt
            // 
            this.btn_receive_rpt.Location = new System.Drawing.Point(219, 71);
            this.btn_receive_rpt.Name = "btn_receive_rpt";
            this.btn_receive_rpt.Size = new System.Drawing.Size(95, 53);
            this.btn_receive_rpt.TabIndex = 0;
            this.btn_receive_rpt.Text = "接收收据交易明细记录";
            this.btn_receive_rpt.UseVisualStyleBackColor = true;
            this.btn_receive_rpt.Visible = false;
            this.btn_receive_rpt.Click += new System.EventHandler(this.btn_receive_rpt_Click);
            // 
            // btn_clear_rpt
            // 
            this.btn_clear_rpt.Location = new System.Drawing.Point(314, 71);
            this.btn_clear_rpt.Name = "btn_clear_rpt";
            this.btn_clear_rpt.Size = new System.Drawing.Size(95, 53);
            this.btn_clear_rpt.TabIndex = 0;
            this.btn_clear_rpt.Text = "清除表中的收据交易明细记录";
            this.btn_clear_rpt.UseVisualStyleBackColor = true;
            this.btn_clear_rpt.Visible = false;
            this.btn_clear_rpt.Click += new System.EventHandler(this.btn_clear_rpt_Click);
            // 
            // btn_recieve_total
            // 
            this.btn_recieve_total.Location = new System.Drawing.Point(409, 71);
            this.btn_recieve_total.Name = "btn_recieve_total";
            this.btn_recieve_total.Size = new System.Drawing.Size(95, 53);
            this.btn_recieve_total.TabIndex = 0;
            this.btn_recieve_total.Text = "接收收据交易合计记录";
            this.btn_recieve_total.UseVisualStyleBackColor = true;
            this.btn_recieve_total.Visible = false;
            this.btn_recieve_total.Click += new System.EventHandler(this.btn_recieve_total_Click);
            // 
            // btn_clear_total
            // 
            this.btn_clear_total.Location = new System.Drawing.Point(504, 71);
            this.btn_clear_total.Name = "btn_clear_total";
            this.btn_clear_total.Size = new System.Drawing.Size(95, 53);
            this.btn_clear_total.TabIndex = 0;
            this.btn_clear_total.Text = "清除表中的收据交易合计记录";
            this.btn_clear_total.UseVisualStyleBackColor = true;
            this.btn_clear_total.Visible = false;
            this.btn_clear_total.Click += new System.EventHandler(this.btn_clear_total_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(2, 161);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(299, 24);
            this.label1.TabIndex = 8;
            this.label1.Text = "收据模式ＳＰＥＣ请按如下配置:228 X0 277 X1 421 X0\r\n标签模式则相反";
            this.label1.Visible = false;
            // 
            // btn_receive_stock
            // 
            this.btn_receive_stock.Location = new System.Drawing.Point(598, 12);
            this.btn_receive_stock.Name = "btn_receive_stock";
            this.btn_receive_stock.Size = new System.Drawing.Size(95, 53);
            this.btn_receive_stock.TabIndex = 9;
            this.btn_receive_stock.Text = "接收盘点记录";
            this.btn_receive_stock.UseVisualStyleBackColor = true;
            this.btn_receive_stock.Visible = false;
            this.btn_receive_stock.Click += new System.EventHandler(this.btn_receive_stock_Click);
            // 
            // btn_clear_stock
            // 
            this.btn_clear_stock.Location = new System.Drawing.Point(598, 71);
            this.btn_clear_stock.Name = "btn_clear_stock";
            this.btn_clear_stock.Size = new System.Drawing.Size(95, 53);
            this.btn_clear_stock.TabIndex = 10;
            this.btn_clear_stock.Text = "清除盘点记录";
            this.btn_clear_stock.UseVisualStyleBackColor = true;
            this.btn_clear_stock.Visible = false;
            this.btn_clear_stock.Click += new System.EventHandler(this.btn_clear_stock_Click);
            // 
            // edt_ipaddr
            // 
            this.edt_ipaddr.Font = new System.Drawing.Font("宋体", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.edt_ipaddr.Location = new System.Drawing.Point(454, 147);
            this.edt_ipaddr.Name = "edt_ipaddr";
            this.edt_ipaddr.Size = new System.Drawing.Size(176, 29);
            this.edt_ipaddr.TabIndex = 11;
            this.edt_ipaddr.Text = "192.168.100.126";
            this.edt_ipaddr.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(380, 156);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(59, 12);
            this.label2.TabIndex = 12;
            this.label2.Text = "秤IP地址:";
            this.label2.Visible = false;
            // 
            // btn_psk
            // 
            this.btn_psk.Location = new System.Drawing.Point(29, 147);
            this.btn_psk.Name = "btn_psk";
            this.btn_psk.Size = new System.Drawing.Size(95, 53);
            this.btn_psk.TabIndex = 13;
            this.btn_psk.Text = "下发预设键";
            this.btn_psk.UseVisualStyleBackColor = true;
            this.btn_psk.Visible = false;
            this.btn_psk.Click += new System.EventHandler(this.btn_psk_Click);
            // 
            // btn_pskdel
            // 
            this.btn_pskdel.Location = new System.Drawing.Point(124, 147);
            this.btn_pskdel.Name = "btn_pskdel";
            this.btn_pskdel.Size = new System.Drawing.Size(95, 53);
            this.btn_pskdel.TabIndex = 14;
            this.btn_pskdel.Text = "删除预设键";
            this.btn_pskdel.UseVisualStyleBackColor = true;
            this.btn_pskdel.Visible = false;
            this.btn_pskdel.Click += new System.EventHandler(this.btn_pskdel_Click);
            // 
            // btn_scale_data
            // 
            this.btn_scale_data.Location = new System.Drawing.Point(219, 147);
            this.btn_scale_data.Name = "btn_scale_data";
            this.btn_scale_data.Size = new System.Drawing.Size(95, 53);
            this.btn_scale_data.TabIndex = 15;
            this.btn_scale_data.Text = "PLU数";
            this.btn_scale_data.UseVisualStyleBackColor = true;
            this.btn_scale_data.Visible = false;
            this.btn_scale_data.Click += new System.EventHandler(this.btn_scale_data_Click);
            // 
            // MainFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(407, 143);
            this.Controls.Add(this.btn_scale_data);
            this.Controls.Add(this.btn_pskdel);
            this.Controls.Add(this.btn_psk);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.edt_ipaddr);
            this.Controls.Add(this.btn_clear_stock);
            this.Controls.Add(this.btn_receive_stock);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.lbStatus);
            this.Controls.Add(this.btn_send_plu);
            this.Controls.Add(this.btn_send_mg);
            this.Controls.Add(this.btn_send_dept);
            this.Controls.Add(this.btn_del_plu);
            this.Controls.Add(this.btn_del_mg);
            this.Controls.Add(this.btn_clear_total);
            this.Controls.Add(this.btn_clear_rpt);
            this.Controls.Add(this.btn_recieve_total);
            this.Controls.Add(this.btn_clear_plutrans);
            this.Controls.Add(this.btn_receive_rpt);
            this.Controls.Add(this.btn_receive_plutrans);
            this.Controls.Add(this.btn_del_dept);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SMScaleAPI.dll 测试程序";
            this.Load += new System.EventHandler(this.MainFrm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btn_del_dept;
        private System.Windows.Forms.Button btn_del_mg;
        private System.Windows.Forms.Button btn_del_plu;
        private System.Windows.Forms.Button btn_send_dept;
        private System.Windows.Forms.Button btn_send_mg;
        private System.Windows.Forms.Button btn_send_plu;
        private System.Windows.Forms.Label lbStatus;
        private System.Windows.Forms.Button btn_receive_plutrans;
        public System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.Button btn_clear_plutrans;
        private System.Windows.Forms.Button btn_receive_rpt;
        private System.Windows.Forms.Button btn_clear_rpt;
        private System.Windows.Forms.Button btn_recieve_total;
        private System.Windows.Forms.Button btn_clear_total;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btn_receive_stock;
        private System.Windows.Forms.Button btn_clear_stock;
        private System.Windows.Forms.TextBox edt_ipaddr;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btn_psk;
        private System.Windows.Forms.Button btn_pskdel;
        private System.Windows.Forms.Button btn_scale_data;
    }
}
