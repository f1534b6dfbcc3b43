/*
 * A fixed-size dialog for choosing the port, baud rate and parity, which are read back through
 * PortName, BaudRate and Parity. The constructor preselects the first port found, 9600 baud and no
 * parity, and stores these as the answers. Only btnOK_Click replaces them with the combo boxes'
 * values, so closing the dialog any other way keeps the defaults.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using MelviLio;

namespace CFLib
{
	/// <summary>
	/// ポート、通信速度、パリティを入力するダイアログ。
	/// OKで閉じた時だけ入力値を採用し、それ以外は初期値のまま。
	/// </summary>
	public class ComInit : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cmbPortName;
		private System.Windows.Forms.ComboBox cmbBaudRate;
		private System.Windows.Forms.ComboBox cmbParity;
		private System.Windows.Forms.Button btnOK;

		private string port_name = "";
		private uint baudrate = 9600;	// SerialCom の既定値
		private SerialCom.PARITY parity = SerialCom.PARITY.None;

		public ComInit()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			cmbPortName.Items.AddRange( SerialPort.GetPortNames() );
			// With no ports found, the list and port_name both stay empty.
			if( cmbPortName.Items.Count > 0 ){
				cmbPortName.SelectedIndex = 0;
				port_name = cmbPortName.Text;
			}
			// Selection matches by string, so the default must be one of the list's entries.
			cmbBaudRate.SelectedItem = baudrate.ToString();
			// Filled from the enum's names so that Enum.Parse in btnOK_Click turns the choice back
			// into a value.
			cmbParity.Items.AddRange( Enum.GetNames( typeof( SerialCom.PARITY ) ) );
			cmbParity.SelectedItem = parity.ToString();
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.cmbPortName = new System.Windows.Forms.ComboBox();
			this.cmbBaudRate = new System.Windows.Forms.ComboBox();
			this.cmbParity = new System.Windows.Forms.ComboBox();
			this.btnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 23);
			this.label1.Text = "port";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 23);
			this.label2.Text = "baud rate";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 80);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 23);
			this.label3.Text = "parity";
			// 
			// cmbPortName
			// 
			this.cmbPortName.Location = new System.Drawing.Point(96, 16);
			this.cmbPortName.Name = "cmbPortName";
			this.cmbPortName.Size = new System.Drawing.Size(176, 20);
			this.cmbPortName.TabIndex = 0;
			// 
			// cmbBaudRate
			// 
			this.cmbBaudRate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbBaudRate.Items.AddRange(new object[] {
				"1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200"});
			this.cmbBaudRate.Location = new System.Drawing.Point(96, 48);
			this.cmbBaudRate.Name = "cmbBaudRate";
			this.cmbBaudRate.Size = new System.Drawing.Size(176, 20);
			this.cmbBaudRate.TabIndex = 1;
			// 
			// cmbParity
			// 
			this.cmbParity.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbParity.Location = new System.Drawing.Point(96, 80);
			this.cmbParity.Name = "cmbParity";
			this.cmbParity.Size = new System.Drawing.Size(176, 20);
			this.cmbParity.TabIndex = 2;
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(197, 120);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// ComInit
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(288, 160);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.cmbPortName);
			this.Controls.Add(this.cmbBaudRate);
			this.Controls.Add(this.cmbParity);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ComInit";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ComInit";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// btnOK のクリック時に入力値を採用して閉じる。
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// This combo box allows typing, so the name may not be in the list.
			port_name = cmbPortName.Text;
			baudrate = uint.Parse( (string)cmbBaudRate.SelectedItem );
			parity = (SerialCom.PARITY)Enum.Parse( typeof( SerialCom.PARITY ), (string)cmbParity.SelectedItem );
			// Setting DialogResult closes the dialog when it is shown modally.
			this.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// ポート名
		/// </summary>
		public string PortName
		{
			get { return port_name; }
		}

		/// <summary>
		/// 通信速度
		/// </summary>
		public uint BaudRate
		{
			get { return baudrate; }
		}

		/// <summary>
		/// パリティ
		/// </summary>
		public SerialCom.PARITY Parity
		{
			get { return parity; }
		}
	}
}
