/*
 * A serial-link test form asks for port settings when it loads, builds a CFLink and a CFCommand
 * bound to it, and registers handlers for the link's result, timeout and sent-data events. Each
 * button sends one card command through cfCommand. Get Data replies appear in txtGetData and can
 * also be copied byte by byte into a local save file. Put Data sends either the next chunk of an
 * opened local file or text typed into the console box. Every sent and received line is logged at
 * the top of txtStatus, which is capped at maxLength characters. Link events reach the controls
 * through Invoke.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.ComponentModel;
using System.IO;
using CFLib;
using CFCommandLib;

namespace CFCommand_File
{
	public class frmCFCommand : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.GroupBox groupBox6;

		private System.Windows.Forms.GroupBox groupBox7;

		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.Label label1;

		private System.Windows.Forms.TextBox txtSendReadFileName;
		private System.Windows.Forms.Button btnSendReadOpen;
		private System.Windows.Forms.Button btnSendWriteOpen;
		private System.Windows.Forms.TextBox txtSendWriteFileName;

		private System.Windows.Forms.Button btnSendGetData;
		private System.Windows.Forms.TextBox txtGetDataSize;
		private System.Windows.Forms.Button btnGetFileClose;
		private System.Windows.Forms.Button btnGetFileSelect;
		private System.Windows.Forms.TextBox txtGetFileName;
		private System.Windows.Forms.TextBox txtGetData;

		private System.Windows.Forms.Button btnSendPutData;
		private System.Windows.Forms.TextBox txtPutDataSize;
		private System.Windows.Forms.Button btnPutFileClose;
		private System.Windows.Forms.Button btnPutFileSelect;
		private System.Windows.Forms.TextBox txtPutFileName;
		private System.Windows.Forms.TextBox txtPutConsole;

		/// <summary>
		/// Opened by the Get "Select" button and closed by Get "Close" or form disposal. Null means
		/// received data is not saved.
		/// </summary>
		private System.IO.FileStream write_file_stream = null; //Getファイルストリーム
		/// <summary>
		/// Opened by the Put "Select" button. Its position advances with each Put Data, so repeated
		/// clicks send the file in consecutive chunks.
		/// </summary>
		private System.IO.FileStream read_file_stream = null; //Putファイルストリーム
		private System.IO.BinaryWriter binary_writer = null; //バイナリライター
		/// <summary>
		/// Created in the designer's component container and passed to CFLink in the Load handler,
		/// which configures it with the chosen settings.
		/// </summary>
		private System.IO.Ports.SerialPort serialPort;//　シリアルポート
		private System.IO.BinaryReader binary_reader = null; //バイナリリーダー

		/// <summary>
		/// Both objects stay null until the Load handler succeeds. The button handlers use them
		/// without a null check.
		/// </summary>
		private CFLink cfLink; //リンクオブジェクト
		private CFCommand cfCommand; //コマンドオブジェクト

		private System.Windows.Forms.Button btnSendCloseReadFile;
		private System.Windows.Forms.Button btnSendCloseWriteFile;
		private System.Windows.Forms.Button btnSendErase;
		private System.Windows.Forms.TextBox txtStatus;
		private System.Windows.Forms.Button btnSendAppendOpen;

		private System.Windows.Forms.CheckBox chkFileSave;
		private System.Windows.Forms.RadioButton rdbFromFile;
		private System.Windows.Forms.RadioButton rdbFromConsole;
	
		private System.Windows.Forms.Button btnEnable;
		private System.Windows.Forms.Button btnDisable;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Upper bound in characters for the status log text.
		/// </summary>
		private const int maxLength = 10000;


		/// <summary>
		/// Handles a parsed reply from the link. It logs the result code first, then shows any data
		/// bytes and optionally saves them.
		/// </summary>
		private void ResultCreated(object sender, CFLink.ResultCreatedInfo info)
		{

			//ステータス出力
			string resultString = MelviLio.Utility.Signed12bitToString( info.result_code);
			// "R/" marks received lines, and "S/" marks sent lines in DataSent. The log is trimmed
			// after every entry.
			AppendTopTextTxtStatus("R/" + resultString + "\r\n");
			TrimTextTxtStatus(maxLength);
			//受信したデータをストリングに加える
			if (info.data_length > 0)
			{
				// 512 is only the starting capacity. The builder grows for longer replies.
				System.Text.StringBuilder result = new StringBuilder("",512);

				for (int count = 0; count < info.data_length; count++)
				{
					byte m_byte = info.binary [count]; 
					// Each received byte becomes one char with the same code, with no text
					// decoding, so the display matches the raw bytes one to one.
					result.Append((char)m_byte);

					//ファイル保存
					if  (chkFileSave.Checked)
					{
						// Received bytes reach the file only when "file save" is checked and a
						// save file is open. They are written straight to the stream, not through
						// the binary writer.
						if (binary_writer != null && write_file_stream != null)
						{
							write_file_stream.WriteByte(m_byte);
						}
					}
				}
				//テキストボックスに追加
				SetTextTxtGetData(result.ToString());

			}
		}

		/// <summary>
		/// Only a warning is shown. No file or form state is changed on a timeout.
		/// </summary>
		private void TimeOut(object sender, EventArgs info)
		{
			MessageBox.Show("受信がタイムアウトしました。","CFCommand",MessageBoxButtons.OK,MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Logs each frame the link reports as sent, mapping each byte to the char with the same
		/// code, as ResultCreated does for replies.
		/// </summary>
		private void DataSent(object sender, CFLink.DataSentInfo info)
		{
			string sentString = "";
			foreach (byte m_byte in info.data)
			{
				// The sent-data log stops at the first LF byte (10), so only the first line of a
				// command is shown.
				if (m_byte == 10) break;
				sentString = sentString + (char)m_byte;
			}

			AppendTopTextTxtStatus("S/" + sentString + "\r\n");
			TrimTextTxtStatus(maxLength);
	
		}

		/// <summary>
		/// Only the controls are built here. The link is created later in the Load handler, after
		/// the port dialog.
		/// </summary>
		public frmCFCommand()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

		}
		/// <summary>
		/// The finalizer closes any local files still open, so the handles are released even
		/// without pressing Close.
		/// </summary>
		~frmCFCommand()
		{
			PutFileClose();
			GetFileClose();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Designer components and local files are released only on the explicit dispose path.
			if( disposing )
			{
				if ( components != null ) 
				{
					components.Dispose();
				}
				PutFileClose();
				GetFileClose();
			}
			// The link is disposed whether or not disposing is true, so the serial link is
			// released on both paths.
			if (cfLink != null)
				cfLink.Dispose();

			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.btnSendReadOpen = new System.Windows.Forms.Button();
			this.txtSendReadFileName = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.btnSendWriteOpen = new System.Windows.Forms.Button();
			this.txtSendWriteFileName = new System.Windows.Forms.TextBox();
			this.btnSendAppendOpen = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.chkFileSave = new System.Windows.Forms.CheckBox();
			this.btnSendGetData = new System.Windows.Forms.Button();
			this.txtGetDataSize = new System.Windows.Forms.TextBox();
			this.btnGetFileClose = new System.Windows.Forms.Button();
			this.btnGetFileSelect = new System.Windows.Forms.Button();
			this.txtGetFileName = new System.Windows.Forms.TextBox();
			this.txtGetData = new System.Windows.Forms.TextBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.rdbFromFile = new System.Windows.Forms.RadioButton();
			this.btnSendPutData = new System.Windows.Forms.Button();
			this.txtPutDataSize = new System.Windows.Forms.TextBox();
			this.btnPutFileClose = new System.Windows.Forms.Button();
			this.btnPutFileSelect = new System.Windows.Forms.Button();
			this.txtPutFileName = new System.Windows.Forms.TextBox();
			this.txtPutConsole = new System.Windows.Forms.TextBox();
			this.rdbFromConsole = new System.Windows.Forms.RadioButton();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.btnSendCloseReadFile = new System.Windows.Forms.Button();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.btnSendCloseWriteFile = new System.Windows.Forms.Button();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.btnSendErase = new System.Windows.Forms.Button();
			this.groupBox8 = new System.Windows.Forms.GroupBox();
			this.btnEnable = new System.Windows.Forms.Button();
			this.btnDisable = new System.Windows.Forms.Button();
			this.txtStatus = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.serialPort = new System.IO.Ports.SerialPort(this.components);
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.groupBox7.SuspendLayout();
			this.groupBox8.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnSendReadOpen);
			this.groupBox1.Controls.Add(this.txtSendReadFileName);
			this.groupBox1.Location = new System.Drawing.Point(16, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(288, 100);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			// 
			// btnSendReadOpen
			// 
			this.btnSendReadOpen.Location = new System.Drawing.Point(192, 24);
			this.btnSendReadOpen.Name = "btnSendReadOpen";
			this.btnSendReadOpen.Size = new System.Drawing.Size(80, 23);
			this.btnSendReadOpen.TabIndex = 1;
			this.btnSendReadOpen.Text = "Read Open";
			this.btnSendReadOpen.Click += new System.EventHandler(this.btnSendReadOpen_Click);
			// 
			// txtSendReadFileName
			// 
			this.txtSendReadFileName.Location = new System.Drawing.Point(16, 24);
			this.txtSendReadFileName.Name = "txtSendReadFileName";
			this.txtSendReadFileName.Size = new System.Drawing.Size(168, 19);
			this.txtSendReadFileName.TabIndex = 0;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.btnSendWriteOpen);
			this.groupBox2.Controls.Add(this.txtSendWriteFileName);
			this.groupBox2.Controls.Add(this.btnSendAppendOpen);
			this.groupBox2.Location = new System.Drawing.Point(304, 16);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(288, 100);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			// 
			// btnSendWriteOpen
			// 
			this.btnSendWriteOpen.Location = new System.Drawing.Point(192, 24);
			this.btnSendWriteOpen.Name = "btnSendWriteOpen";
			this.btnSendWriteOpen.Size = new System.Drawing.Size(80, 23);
			this.btnSendWriteOpen.TabIndex = 1;
			this.btnSendWriteOpen.Text = "Write Open";
			this.btnSendWriteOpen.Click += new System.EventHandler(this.btnSendWriteOpen_Click);
			// 
			// txtSendWriteFileName
			// 
			this.txtSendWriteFileName.Location = new System.Drawing.Point(16, 24);
			this.txtSendWriteFileName.Name = "txtSendWriteFileName";
			this.txtSendWriteFileName.Size = new System.Drawing.Size(168, 19);
			this.txtSendWriteFileName.TabIndex = 0;
			// 
			// btnSendAppendOpen
			// 
			this.btnSendAppendOpen.Location = new System.Drawing.Point(192, 56);
			this.btnSendAppendOpen.Name = "btnSendAppendOpen";
			this.btnSendAppendOpen.Size = new System.Drawing.Size(80, 23);
			this.btnSendAppendOpen.TabIndex = 1;
			this.btnSendAppendOpen.Text = "AppendOpen";
			this.btnSendAppendOpen.Click += new System.EventHandler(this.btnSendAppendOpen_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.chkFileSave);
			this.groupBox3.Controls.Add(this.btnSendGetData);
			this.groupBox3.Controls.Add(this.txtGetDataSize);
			this.groupBox3.Controls.Add(this.btnGetFileClose);
			this.groupBox3.Controls.Add(this.btnGetFileSelect);
			this.groupBox3.Controls.Add(this.txtGetFileName);
			this.groupBox3.Controls.Add(this.txtGetData);
			this.groupBox3.Location = new System.Drawing.Point(16, 104);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(288, 272);
			this.groupBox3.TabIndex = 0;
			this.groupBox3.TabStop = false;
			// 
			// chkFileSave
			// 
			this.chkFileSave.Location = new System.Drawing.Point(16, 64);
			this.chkFileSave.Name = "chkFileSave";
			this.chkFileSave.Size = new System.Drawing.Size(72, 24);
			this.chkFileSave.TabIndex = 2;
			this.chkFileSave.Text = "file save";
			// 
			// btnSendGetData
			// 
			this.btnSendGetData.Location = new System.Drawing.Point(192, 32);
			this.btnSendGetData.Name = "btnSendGetData";
			this.btnSendGetData.Size = new System.Drawing.Size(80, 23);
			this.btnSendGetData.TabIndex = 1;
			this.btnSendGetData.Text = "Get Data";
			this.btnSendGetData.Click += new System.EventHandler(this.btnSendGetData_Click);
			// 
			// txtGetDataSize
			// 
			this.txtGetDataSize.Location = new System.Drawing.Point(16, 32);
			this.txtGetDataSize.Name = "txtGetDataSize";
			this.txtGetDataSize.Size = new System.Drawing.Size(168, 19);
			this.txtGetDataSize.TabIndex = 0;
			// 
			// btnGetFileClose
			// 
			this.btnGetFileClose.Location = new System.Drawing.Point(192, 112);
			this.btnGetFileClose.Name = "btnGetFileClose";
			this.btnGetFileClose.Size = new System.Drawing.Size(80, 23);
			this.btnGetFileClose.TabIndex = 1;
			this.btnGetFileClose.Text = "Close";
			this.btnGetFileClose.Click += new System.EventHandler(this.btnGetFileClose_Click);
			// 
			// btnGetFileSelect
			// 
			this.btnGetFileSelect.Location = new System.Drawing.Point(104, 112);
			this.btnGetFileSelect.Name = "btnGetFileSelect";
			this.btnGetFileSelect.Size = new System.Drawing.Size(80, 23);
			this.btnGetFileSelect.TabIndex = 1;
			this.btnGetFileSelect.Text = "Select";
			this.btnGetFileSelect.Click += new System.EventHandler(this.btnGetFileSelect_Click);
			// 
			// txtGetFileName
			// 
			this.txtGetFileName.Enabled = false;
			this.txtGetFileName.Location = new System.Drawing.Point(16, 88);
			this.txtGetFileName.Name = "txtGetFileName";
			this.txtGetFileName.ReadOnly = true;
			this.txtGetFileName.Size = new System.Drawing.Size(256, 19);
			this.txtGetFileName.TabIndex = 0;
			// 
			// txtGetData
			// 
			this.txtGetData.Location = new System.Drawing.Point(16, 160);
			this.txtGetData.Multiline = true;
			this.txtGetData.Name = "txtGetData";
			this.txtGetData.ReadOnly = true;
			this.txtGetData.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtGetData.Size = new System.Drawing.Size(256, 96);
			this.txtGetData.TabIndex = 0;
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.rdbFromFile);
			this.groupBox4.Controls.Add(this.btnSendPutData);
			this.groupBox4.Controls.Add(this.txtPutDataSize);
			this.groupBox4.Controls.Add(this.btnPutFileClose);
			this.groupBox4.Controls.Add(this.btnPutFileSelect);
			this.groupBox4.Controls.Add(this.txtPutFileName);
			this.groupBox4.Controls.Add(this.txtPutConsole);
			this.groupBox4.Controls.Add(this.rdbFromConsole);
			this.groupBox4.Location = new System.Drawing.Point(304, 104);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(288, 272);
			this.groupBox4.TabIndex = 0;
			this.groupBox4.TabStop = false;
			// 
			// rdbFromFile
			// 
			this.rdbFromFile.Location = new System.Drawing.Point(16, 64);
			this.rdbFromFile.Name = "rdbFromFile";
			this.rdbFromFile.Size = new System.Drawing.Size(88, 24);
			this.rdbFromFile.TabIndex = 2;
			this.rdbFromFile.Text = "from file";
			// 
			// btnSendPutData
			// 
			this.btnSendPutData.Location = new System.Drawing.Point(192, 32);
			this.btnSendPutData.Name = "btnSendPutData";
			this.btnSendPutData.Size = new System.Drawing.Size(80, 23);
			this.btnSendPutData.TabIndex = 1;
			this.btnSendPutData.Text = "Put Data";
			this.btnSendPutData.Click += new System.EventHandler(this.btnSendPutData_Click);
			// 
			// txtPutDataSize
			// 
			this.txtPutDataSize.Location = new System.Drawing.Point(16, 32);
			this.txtPutDataSize.Name = "txtPutDataSize";
			this.txtPutDataSize.Size = new System.Drawing.Size(168, 19);
			this.txtPutDataSize.TabIndex = 0;
			// 
			// btnPutFileClose
			// 
			this.btnPutFileClose.Location = new System.Drawing.Point(192, 112);
			this.btnPutFileClose.Name = "btnPutFileClose";
			this.btnPutFileClose.Size = new System.Drawing.Size(80, 23);
			this.btnPutFileClose.TabIndex = 1;
			this.btnPutFileClose.Text = "Close";
			this.btnPutFileClose.Click += new System.EventHandler(this.btnPutFileClose_Click);
			// 
			// btnPutFileSelect
			// 
			this.btnPutFileSelect.Location = new System.Drawing.Point(104, 112);
			this.btnPutFileSelect.Name = "btnPutFileSelect";
			this.btnPutFileSelect.Size = new System.Drawing.Size(80, 23);
			this.btnPutFileSelect.TabIndex = 1;
			this.btnPutFileSelect.Text = "Select";
			this.btnPutFileSelect.Click += new System.EventHandler(this.btnPutFileSelect_Click);
			// 
			// txtPutFileName
			// 
			this.txtPutFileName.Enabled = false;
			this.txtPutFileName.Location = new System.Drawing.Point(16, 88);
			this.txtPutFileName.Name = "txtPutFileName";
			this.txtPutFileName.ReadOnly = true;
			this.txtPutFileName.Size = new System.Drawing.Size(256, 19);
			this.txtPutFileName.TabIndex = 0;
			// 
			// txtPutConsole
			// 
			this.txtPutConsole.Location = new System.Drawing.Point(16, 160);
			this.txtPutConsole.Multiline = true;
			this.txtPutConsole.Name = "txtPutConsole";
			this.txtPutConsole.Size = new System.Drawing.Size(256, 96);
			this.txtPutConsole.TabIndex = 0;
			// 
			// rdbFromConsole
			// 
			this.rdbFromConsole.Checked = true;
			this.rdbFromConsole.Location = new System.Drawing.Point(16, 136);
			this.rdbFromConsole.Name = "rdbFromConsole";
			this.rdbFromConsole.Size = new System.Drawing.Size(112, 24);
			this.rdbFromConsole.TabIndex = 2;
			this.rdbFromConsole.TabStop = true;
			this.rdbFromConsole.Text = "from console";
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.btnSendCloseReadFile);
			this.groupBox5.Location = new System.Drawing.Point(16, 368);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(288, 64);
			this.groupBox5.TabIndex = 0;
			this.groupBox5.TabStop = false;
			// 
			// btnSendCloseReadFile
			// 
			this.btnSendCloseReadFile.Location = new System.Drawing.Point(200, 24);
			this.btnSendCloseReadFile.Name = "btnSendCloseReadFile";
			this.btnSendCloseReadFile.Size = new System.Drawing.Size(75, 23);
			this.btnSendCloseReadFile.TabIndex = 1;
			this.btnSendCloseReadFile.Text = "Close";
			this.btnSendCloseReadFile.Click += new System.EventHandler(this.btnSendCloseReadFile_Click);
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.btnSendCloseWriteFile);
			this.groupBox6.Location = new System.Drawing.Point(304, 368);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(288, 64);
			this.groupBox6.TabIndex = 0;
			this.groupBox6.TabStop = false;
			// 
			// btnSendCloseWriteFile
			// 
			this.btnSendCloseWriteFile.Location = new System.Drawing.Point(200, 24);
			this.btnSendCloseWriteFile.Name = "btnSendCloseWriteFile";
			this.btnSendCloseWriteFile.Size = new System.Drawing.Size(75, 23);
			this.btnSendCloseWriteFile.TabIndex = 1;
			this.btnSendCloseWriteFile.Text = "Close";
			this.btnSendCloseWriteFile.Click += new System.EventHandler(this.btnSendCloseWriteFile_Click);
			// 
			// groupBox7
			// 
			this.groupBox7.Controls.Add(this.btnSendErase);
			this.groupBox7.Location = new System.Drawing.Point(304, 424);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(288, 72);
			this.groupBox7.TabIndex = 0;
			this.groupBox7.TabStop = false;
			// 
			// btnSendErase
			// 
			this.btnSendErase.Location = new System.Drawing.Point(200, 24);
			this.btnSendErase.Name = "btnSendErase";
			this.btnSendErase.Size = new System.Drawing.Size(75, 23);
			this.btnSendErase.TabIndex = 1;
			this.btnSendErase.Text = "All Erase";
			this.btnSendErase.Click += new System.EventHandler(this.btnSendErase_Click);
			// 
			// groupBox8
			// 
			this.groupBox8.Controls.Add(this.btnEnable);
			this.groupBox8.Controls.Add(this.btnDisable);
			this.groupBox8.Location = new System.Drawing.Point(304, 488);
			this.groupBox8.Name = "groupBox8";
			this.groupBox8.Size = new System.Drawing.Size(288, 72);
			this.groupBox8.TabIndex = 0;
			this.groupBox8.TabStop = false;
			this.groupBox8.Visible = false;
			// 
			// btnEnable
			// 
			this.btnEnable.Location = new System.Drawing.Point(200, 24);
			this.btnEnable.Name = "btnEnable";
			this.btnEnable.Size = new System.Drawing.Size(75, 23);
			this.btnEnable.TabIndex = 1;
			this.btnEnable.Text = "Enable";
			this.btnEnable.Visible = false;
			this.btnEnable.Click += new System.EventHandler(this.btnEnable_Click);
			// 
			// btnDisable
			// 
			this.btnDisable.Location = new System.Drawing.Point(112, 24);
			this.btnDisable.Name = "btnDisable";
			this.btnDisable.Size = new System.Drawing.Size(75, 23);
			this.btnDisable.TabIndex = 1;
			this.btnDisable.Text = "Disable";
			this.btnDisable.Visible = false;
			this.btnDisable.Click += new System.EventHandler(this.btnDisable_Click);
			// 
			// txtStatus
			// 
			this.txtStatus.Location = new System.Drawing.Point(16, 456);
			this.txtStatus.Multiline = true;
			this.txtStatus.Name = "txtStatus";
			this.txtStatus.ReadOnly = true;
			this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtStatus.Size = new System.Drawing.Size(272, 104);
			this.txtStatus.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 440);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "status";
			// 
			// frmCFCommand
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(608, 574);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox6);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.groupBox7);
			this.Controls.Add(this.groupBox8);
			this.Controls.Add(this.txtStatus);
			this.Name = "frmCFCommand";
			this.Text = "CFCommand";
			this.Load += new System.EventHandler(this.frmCFCommand_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			this.groupBox4.ResumeLayout(false);
			this.groupBox4.PerformLayout();
			this.groupBox5.ResumeLayout(false);
			this.groupBox6.ResumeLayout(false);
			this.groupBox7.ResumeLayout(false);
			this.groupBox8.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.Run(new frmCFCommand());
		}

		private void frmCFCommand_Load(object sender, System.EventArgs e)
		{
			// ポート、通信速度、パリティの入力
			try 
			{
				using (ComInit init =new ComInit())
				{
					init.ShowDialog(this);
					// The link is created from the dialog's port, baud rate and parity before the
					// dialog is disposed.
					cfLink = new CFLink(serialPort, init.PortName, init.BaudRate, init.Parity);
				}
				// The command object must be bound to the link before any button is used. Unbound,
				// every command returns -1 without sending.
				cfCommand = new CFCommand();
				cfCommand.CFLinkBinding(cfLink);

			}
			catch (System.IO.FileNotFoundException ex)
			{
				MessageBox.Show(this, ex.Message, "CFFile", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				// On failure the handlers below are never registered and cfLink and cfCommand may
				// stay null.
				System.Windows.Forms.Application.Exit();
				return;
			}
			catch
			{
				MessageBox.Show(this, "シーケンスクラスの生成に失敗しました。", "CFFile", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				System.Windows.Forms.Application.Exit();
				return;

			}
			// イベント登録
			cfLink.OnResultCreated  += new CFLink.ResultCreated (ResultCreated);
			// Handlers must be attached after the link exists. Without them, results, timeouts and
			// sent data are never shown.
			cfLink.OnTimeOut        += new CFLink.TimeOut       (TimeOut);
			cfLink.OnDataSent       += new CFLink.DataSent      (DataSent);
		}


		/// <summary>
		/// For example, "256" is parsed to 256, and GetData sends it as hex, "GD100".
		/// </summary>
		private void btnSendGetData_Click(object sender, System.EventArgs e)
		{
			uint size;

			try
			{
				// Only base-10 unsigned text is accepted. A negative, empty or overflowing value
				// shows the warning and sends nothing.
				size = System.Convert.ToUInt32(txtGetDataSize.Text, 10);
			}
			catch
			{
				MessageBox.Show("正しいバイト数を指定してください", "CFCommand", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
		
			// The 0 or -1 result is ignored. A failed send shows nothing except the missing "S/"
			// log line.
			cfCommand.GetData(size);
		}

		/// <summary>
		/// Sends at most the entered number of bytes, taken from the opened file or from the
		/// console text depending on the radio button.
		/// </summary>
		private void btnSendPutData_Click(object sender, System.EventArgs e)
		{
			Int64 size;
			try
			{
				// A size of zero sends an empty array in console mode. A negative size shows the
				// warning, as in Get Data.
				size = System.Convert.ToInt64(txtPutDataSize.Text, 10);
				if (size < 0) throw new FormatException();
			}
			catch
			{
				MessageBox.Show("正しいバイト数を指定してください", "CFCommand", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			
				return;
			}

			//ファイルからの場合
			if (rdbFromFile.Checked && read_file_stream != null && binary_reader !=null)
			{
				// Caps the request to the bytes left in the file. For example, a 100-byte file at
				// position 80 with size 50 sends only 20 bytes.
				if ( read_file_stream.Length - read_file_stream.Position < size)
					size = read_file_stream.Length - read_file_stream.Position;
					

				byte[] filedata = new byte[size];
				// The buffer length comes from the capped size, which is cast to int for Read.
				read_file_stream.Read(filedata, 0, (int)size);
				// Each click continues from where the previous one stopped. A 100-byte file with
				// size 40 sends 40, 40, then 20, and the file closes after the last chunk.
				cfCommand.PutData(filedata);
				//全てのデータを出力したらリードファイルをクローズ
				if (read_file_stream.Length == read_file_stream.Position)
				{	txtPutFileName.Enabled = false; PutFileClose(); }

			}
			//コンソールからの場合
			else if (rdbFromConsole.Checked)
			{
				// Empty console text sends nothing.
				if (txtPutConsole.Text.Length  ==0) return;
				
				string putData = txtPutConsole.Text;
				// CRLF becomes LF before the length cap, so size counts characters after the
				// conversion. For example, "ab\r\ncd" is 6 characters and becomes 5, so a size of
				// 10 sends 5.
				putData = putData.Replace("\r\n","\n");
				putData = putData.Replace("\r\n","\n");

				if (putData.Length < size) size = putData.Length;

				// After the cap, size is no larger than the string length, so Substring always
				// stays in range.
				putData = putData.Substring(0,(int)size);
				Byte[] filedata = MelviLio.Utility.StringToByteArray(putData);
				cfCommand.PutData(filedata);

			}
		

			return;
		}

		/// <summary>
		/// The text box contents go into the command as they are, with no check. An empty name
		/// sends just "RO".
		/// </summary>
		private void btnSendReadOpen_Click(object sender, System.EventArgs e)
		{
			cfCommand.ReadOpen(txtSendReadFileName.Text);
		}

		private void btnSendCloseWriteFile_Click(object sender, System.EventArgs e)
		{
			cfCommand.WriteClose();
		}

		private void btnSendCloseReadFile_Click(object sender, System.EventArgs e)
		{
			cfCommand.ReadClose();
		}

		private void btnSendErase_Click(object sender, System.EventArgs e)
		{
			cfCommand.Erase();

		}

		private void btnSendWriteOpen_Click(object sender, System.EventArgs e)
		{
			cfCommand.WriteOpen(this.txtSendWriteFileName.Text);
		}

		private void btnSendAppendOpen_Click(object sender, System.EventArgs e)
		{
			cfCommand.AppendWriteOpen(this.txtSendWriteFileName.Text);
		}


		/// <summary>
		/// Both buttons and their group box are hidden in the designer, so these handlers run only
		/// if the controls are made visible.
		/// </summary>
		private void btnDisable_Click(object sender, System.EventArgs e)
		{
			cfCommand.SpecialCardDisable();
		}

		private void btnEnable_Click(object sender, System.EventArgs e)
		{
			cfCommand.SpecialCardEnable();
		}



		/// <summary>
		/// Chooses a local file for saving received data. Cancel leaves any file that is already
		/// open untouched.
		/// </summary>
		private void btnGetFileSelect_Click(object sender, System.EventArgs e)
		{

			SaveFileDialog sfd = new SaveFileDialog();
			sfd.OverwritePrompt = true;
			DialogResult dr =	sfd.ShowDialog();
			if (dr == DialogResult.Cancel)
			{
				return;
			}

			txtGetFileName.Text = sfd.FileName;
			
			try
			{
				// FileMode.Create truncates an existing file. The overwrite prompt above is the
				// only guard. A file selected before is closed first.
				GetFileClose();
				write_file_stream = new System.IO.FileStream (txtGetFileName.Text, System.IO.FileMode.Create, System.IO.FileAccess.Write);
				binary_writer = new System.IO.BinaryWriter (write_file_stream);
				// Enabled is used as the visible sign that a save file is open.
				txtGetFileName.Enabled = true;
			}
			catch 
			{
				MessageBox.Show ("ファイルをオープンできませんでした。", "CFCommand", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
		}

		/// <summary>
		/// FileMode.Open requires an existing file. The new stream starts at position 0, so Put
		/// Data sends from the start of the file.
		/// </summary>
		private void btnPutFileSelect_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			DialogResult dr =	ofd.ShowDialog();

			if (dr == DialogResult.Cancel)
			{
				return ;
			}

			txtPutFileName.Text = ofd.FileName;
			
			try
			{
				PutFileClose();
				read_file_stream = new System.IO.FileStream (txtPutFileName.Text, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				binary_reader = new System.IO.BinaryReader (read_file_stream);
				txtPutFileName.Enabled = true;
				

			}
			catch 
			{
				MessageBox.Show ("ファイルをオープンできませんでした。", "CFCommand", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
	
		}

		private void btnGetFileClose_Click(object sender, System.EventArgs e)
		{
			txtGetFileName.Text = "";
			GetFileClose();
		}

		private void btnPutFileClose_Click(object sender, System.EventArgs e)
		{
			txtPutFileName.Text = "";
			PutFileClose();
		}

        public void PutFileClose()
		{
            // The reader is closed before its stream. Both fields are set to null afterwards, so
            // the null checks elsewhere treat the file as closed.
            if (binary_reader != null) binary_reader.Close();
            if (read_file_stream != null) read_file_stream.Close();

			binary_reader = null;
			read_file_stream = null;
		}

        /// <summary>
        /// Mirrors PutFileClose. BinaryWriter.Close also closes the underlying stream, and a second
        /// Close on a FileStream has no effect.
        /// </summary>
        public void GetFileClose()
		{
            if (binary_writer != null) binary_writer.Close();
            if (write_file_stream != null) write_file_stream.Close();
			binary_writer = null;
			write_file_stream = null;
		}

		/// <summary>
		/// txtGetDataにテキストを出力する
		/// </summary>
		/// <param name="txt"></param>
		private delegate void SetTextTxtGetDataCallback(string txt);

		/// <summary>
		/// txtGetDataにテキストを出力する
		/// </summary>
		/// <param name="txt"></param>
		private void SetTextTxtGetData(string txt)
		{
			// The link events may arrive on a non-UI thread. Controls are touched only on the UI
			// thread, through Invoke.
			if (this.InvokeRequired)
			{
				// Invoke blocks the link's thread until the UI thread has run the same method
				// again, where InvokeRequired is false.
				SetTextTxtGetDataCallback d = new SetTextTxtGetDataCallback(SetTextTxtGetData);
				this.Invoke(d, new object[] { txt });
			}
			else
			{
				
				// This replaces the box contents, so only the latest reply's data is shown.
				this.txtGetData.Text = txt;
			}

		}
		/// <summary>
		/// txtStatusの先頭にテキストを出力する
		/// </summary>
		/// <param name="txt"></param>
		private delegate void AppendTopTextTxtStatusCallback(string txt);

		/// <summary>
		/// txtStatusの先頭にテキストを出力する
		/// </summary>
		/// <param name="txt"></param>
		private void AppendTopTextTxtStatus(string txt)
		{
			if (this.InvokeRequired)
			{
				// Same marshalling pattern as SetTextTxtGetData.
				AppendTopTextTxtStatusCallback d = new AppendTopTextTxtStatusCallback(AppendTopTextTxtStatus);
				this.Invoke(d, new object[] { txt });
			}
			else
			{
				// New entries go on top, so the newest exchange is always first and trimming from
				// the end drops the oldest text.
				this.txtStatus.Text =   txt + this.txtStatus.Text;
			}
		}

		/// <summary>
		/// 指定した最大長より長い文字を削除します。
		/// </summary>
		/// <param name="max"></param>
		private delegate void TrimTextTxtStatusCallback(int max);

		/// <summary>
		/// 指定した最大長より長い文字を削除します。
		/// </summary>
		/// <param name="max"></param>
		private void TrimTextTxtStatus(int max)
		{
			if (this.InvokeRequired)
			{
				// Same marshalling pattern. The trim runs on the UI thread after the entry added
				// just before it.
				TrimTextTxtStatusCallback d = new TrimTextTxtStatusCallback(TrimTextTxtStatus);
				this.Invoke(d, new object[] {max});
			}
			else
			{
				int length = txtStatus.Text.Length;
				if (length > max)
				{
					// Removes length - max characters starting at index max, so the result is
					// exactly max long. For example, with 10005 characters and max 10000, 5
					// characters are removed from index 10000 and 10000 remain.
					txtStatus.Text = txtStatus.Text.Remove (max, length - max);
				}
			}
		}
	}
}
