/*
 * Runs a window for moving files between the PC and a card over a serial link. Load asks for port
 * settings, builds the link, the command object and the file-transfer sequence, and binds them.
 * The Write and Read buttons start a sequence and disable every button. The sequence's end event
 * shows the result and re-enables them. The link's send and result events prepend log lines to the
 * status box. Handlers can run off the UI thread, so the helpers that touch controls check
 * InvokeRequired and re-enter through Invoke.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Timers;
using MelviLio;
using CFLib;
using CFCommandLib;

namespace CFCommand_File
{
	/// <summary>
	/// frmCFFile の概要の説明です。
	/// </summary>
	public class frmCFFile : System.Windows.Forms.Form
	{
		/// <summary>
		/// Character cap for the status log. Trimming runs before each new line is prepended, so
		/// right after an append the text can exceed this by that line's length.
		/// </summary>
		private const int maxLength = 10000;

		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtWriteFilePC;
		private System.Windows.Forms.TextBox txtWriteFileCard;
		private System.Windows.Forms.Button btnSelectWriteFile;
		private System.Windows.Forms.Button btnWrite;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button btnSelectReadFile;
		private System.Windows.Forms.TextBox txtReadFilePC;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox txtReadFileCard;
		private System.Windows.Forms.Button btnRead;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Button btnAllErase;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Button btnEnable;
		private System.Windows.Forms.Button btnDisable;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.TextBox txtStatus;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.Button btnPurge;
		private System.IO.Ports.SerialPort serialPort;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// These three objects stay null until CFFile_Load builds them. The button handlers assume
		/// they exist.
		/// </summary>
		private CFFileSequence cf_file_sequence;
		private CFLink cf_link;
		private CFCommand cf_command;

		public frmCFFile()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}            

			// The link is disposed whether or not disposing is true, and only if load got far
			// enough to create it.
			if( cf_link != null )
			{
				cf_link.Dispose();
			}	
			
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
			this.btnSelectWriteFile = new System.Windows.Forms.Button();
			this.txtWriteFilePC = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtWriteFileCard = new System.Windows.Forms.TextBox();
			this.btnWrite = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.btnSelectReadFile = new System.Windows.Forms.Button();
			this.txtReadFilePC = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.txtReadFileCard = new System.Windows.Forms.TextBox();
			this.btnRead = new System.Windows.Forms.Button();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.btnAllErase = new System.Windows.Forms.Button();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.btnEnable = new System.Windows.Forms.Button();
			this.btnDisable = new System.Windows.Forms.Button();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.txtStatus = new System.Windows.Forms.TextBox();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.btnPurge = new System.Windows.Forms.Button();
			this.serialPort = new System.IO.Ports.SerialPort(this.components);
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.groupBox5.SuspendLayout();
			this.groupBox6.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.btnSelectWriteFile);
			this.groupBox1.Controls.Add(this.txtWriteFilePC);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.label2);
			this.groupBox1.Controls.Add(this.txtWriteFileCard);
			this.groupBox1.Controls.Add(this.btnWrite);
			this.groupBox1.Location = new System.Drawing.Point(8, 16);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(592, 120);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Write";
			// 
			// btnSelectWriteFile
			// 
			this.btnSelectWriteFile.Location = new System.Drawing.Point(496, 32);
			this.btnSelectWriteFile.Name = "btnSelectWriteFile";
			this.btnSelectWriteFile.Size = new System.Drawing.Size(75, 23);
			this.btnSelectWriteFile.TabIndex = 2;
			this.btnSelectWriteFile.Text = "Select";
			this.btnSelectWriteFile.Click += new System.EventHandler(this.btnSelectWriteFile_Click);
			// 
			// txtWriteFilePC
			// 
			this.txtWriteFilePC.Location = new System.Drawing.Point(72, 32);
			this.txtWriteFilePC.Name = "txtWriteFilePC";
			this.txtWriteFilePC.ReadOnly = true;
			this.txtWriteFilePC.Size = new System.Drawing.Size(400, 19);
			this.txtWriteFilePC.TabIndex = 1;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(48, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "on pc";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 72);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 23);
			this.label2.TabIndex = 0;
			this.label2.Text = "on card";
			this.label2.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// txtWriteFileCard
			// 
			this.txtWriteFileCard.Location = new System.Drawing.Point(72, 72);
			this.txtWriteFileCard.Name = "txtWriteFileCard";
			this.txtWriteFileCard.Size = new System.Drawing.Size(400, 19);
			this.txtWriteFileCard.TabIndex = 1;
			// 
			// btnWrite
			// 
			this.btnWrite.Location = new System.Drawing.Point(496, 72);
			this.btnWrite.Name = "btnWrite";
			this.btnWrite.Size = new System.Drawing.Size(75, 23);
			this.btnWrite.TabIndex = 2;
			this.btnWrite.Text = "Write";
			this.btnWrite.Click += new System.EventHandler(this.btnWrite_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.btnSelectReadFile);
			this.groupBox2.Controls.Add(this.txtReadFilePC);
			this.groupBox2.Controls.Add(this.label3);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.Controls.Add(this.txtReadFileCard);
			this.groupBox2.Controls.Add(this.btnRead);
			this.groupBox2.Location = new System.Drawing.Point(8, 152);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(592, 120);
			this.groupBox2.TabIndex = 0;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Read";
			// 
			// btnSelectReadFile
			// 
			this.btnSelectReadFile.Location = new System.Drawing.Point(496, 32);
			this.btnSelectReadFile.Name = "btnSelectReadFile";
			this.btnSelectReadFile.Size = new System.Drawing.Size(75, 23);
			this.btnSelectReadFile.TabIndex = 2;
			this.btnSelectReadFile.Text = "Select";
			this.btnSelectReadFile.Click += new System.EventHandler(this.btnSelectReadFile_Click);
			// 
			// txtReadFilePC
			// 
			this.txtReadFilePC.Location = new System.Drawing.Point(72, 32);
			this.txtReadFilePC.Name = "txtReadFilePC";
			this.txtReadFilePC.ReadOnly = true;
			this.txtReadFilePC.Size = new System.Drawing.Size(400, 19);
			this.txtReadFilePC.TabIndex = 1;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 32);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(48, 23);
			this.label3.TabIndex = 0;
			this.label3.Text = "on pc";
			this.label3.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 72);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(48, 23);
			this.label4.TabIndex = 0;
			this.label4.Text = "on card";
			this.label4.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// txtReadFileCard
			// 
			this.txtReadFileCard.Location = new System.Drawing.Point(72, 72);
			this.txtReadFileCard.Name = "txtReadFileCard";
			this.txtReadFileCard.Size = new System.Drawing.Size(400, 19);
			this.txtReadFileCard.TabIndex = 1;
			// 
			// btnRead
			// 
			this.btnRead.Location = new System.Drawing.Point(496, 72);
			this.btnRead.Name = "btnRead";
			this.btnRead.Size = new System.Drawing.Size(75, 23);
			this.btnRead.TabIndex = 2;
			this.btnRead.Text = "Read";
			this.btnRead.Click += new System.EventHandler(this.btnRead_Click);
			// 
			// groupBox3
			// 
			this.groupBox3.Controls.Add(this.btnAllErase);
			this.groupBox3.Location = new System.Drawing.Point(160, 288);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(144, 64);
			this.groupBox3.TabIndex = 1;
			this.groupBox3.TabStop = false;
			this.groupBox3.Text = "All files erase";
			// 
			// btnAllErase
			// 
			this.btnAllErase.Location = new System.Drawing.Point(48, 24);
			this.btnAllErase.Name = "btnAllErase";
			this.btnAllErase.Size = new System.Drawing.Size(75, 23);
			this.btnAllErase.TabIndex = 0;
			this.btnAllErase.Text = "All Erase";
			this.btnAllErase.Click += new System.EventHandler(this.btnAllErase_Click);
			// 
			// groupBox4
			// 
			this.groupBox4.Controls.Add(this.btnEnable);
			this.groupBox4.Controls.Add(this.btnDisable);
			this.groupBox4.Location = new System.Drawing.Point(312, 288);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(288, 64);
			this.groupBox4.TabIndex = 1;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Card contorol";
			this.groupBox4.Visible = false;
			// 
			// btnEnable
			// 
			this.btnEnable.Location = new System.Drawing.Point(192, 24);
			this.btnEnable.Name = "btnEnable";
			this.btnEnable.Size = new System.Drawing.Size(75, 23);
			this.btnEnable.TabIndex = 0;
			this.btnEnable.Text = "Enable";
			this.btnEnable.Visible = false;
			this.btnEnable.Click += new System.EventHandler(this.btnEnable_Click);
			// 
			// btnDisable
			// 
			this.btnDisable.Location = new System.Drawing.Point(104, 24);
			this.btnDisable.Name = "btnDisable";
			this.btnDisable.Size = new System.Drawing.Size(75, 23);
			this.btnDisable.TabIndex = 0;
			this.btnDisable.Text = "Disable";
			this.btnDisable.Visible = false;
			this.btnDisable.Click += new System.EventHandler(this.btnDisable_Click);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.txtStatus);
			this.groupBox5.Location = new System.Drawing.Point(8, 368);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(592, 128);
			this.groupBox5.TabIndex = 2;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Status";
			// 
			// txtStatus
			// 
			this.txtStatus.Location = new System.Drawing.Point(8, 16);
			this.txtStatus.Multiline = true;
			this.txtStatus.Name = "txtStatus";
			this.txtStatus.ReadOnly = true;
			this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.txtStatus.Size = new System.Drawing.Size(576, 104);
			this.txtStatus.TabIndex = 0;
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.btnPurge);
			this.groupBox6.Location = new System.Drawing.Point(8, 288);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(144, 64);
			this.groupBox6.TabIndex = 1;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Purge";
			// 
			// btnPurge
			// 
			this.btnPurge.Location = new System.Drawing.Point(48, 24);
			this.btnPurge.Name = "btnPurge";
			this.btnPurge.Size = new System.Drawing.Size(75, 23);
			this.btnPurge.TabIndex = 0;
			this.btnPurge.Text = "Purge";
			this.btnPurge.Click += new System.EventHandler(this.btnPurge_Click);
			// 
			// frmCFFile
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(624, 510);
			this.Controls.Add(this.groupBox5);
			this.Controls.Add(this.groupBox3);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox4);
			this.Controls.Add(this.groupBox6);
			this.Name = "frmCFFile";
			this.Text = "CFFile";
			this.Load += new System.EventHandler(this.CFFile_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			this.groupBox6.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// 応用プログラムのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new frmCFFile());
		}

		/// <summary>
		/// SendFileシーケンス終了時に呼び出されるイベントハンドラ。
		/// </summary>
		/// <param name="sender">ステータスを通知したクラスのインスタンス。</param>
		/// <param name="info">ステータス情報。<see cref="CFFileSequence.EndSequenceInfo"/></param>
		private void
			cf_file_sequence_OnEndSequence( object sender,CFFileSequence.EndSequenceInfo info )
		{
			// Both values are shown by their enum member names, for example "ERROR_TIME_OUT" and
			// "SEND_SENDING". Every status other than OK gets the error icon.
			string status = info.status.ToString();
			string step = info.step.ToString();
            MessageBoxIcon icon = ( info.status == CFFileSequence.END_STATES.OK ? MessageBoxIcon.None : MessageBoxIcon.Error );
            
            // The sequence raises this event from inside its synchronized ResultCreated or timer
            // handler. MessageBox.Show blocks that thread, so the sequence object stays locked
            // until the box is closed.
            MessageBox.Show( "シーケンス処理が終了しました。" +
            				 "\n終了時コード\t：" + status +
							 "\n終了時ステップ\t：" + step, "CFFile",
							 MessageBoxButtons.OK, icon );
			// Reached for every end notification, successful or not. This is the only place the
			// buttons come back after a transfer.
			EnableOperate();
		}
        
        /// <summary>
        /// cf_link_ResultCreated処理で発生したイベントを処理するイベントハンドラ。
        /// </summary>
        /// <param name="sender">イベント処理を通知したクラスのインスタンス。</param>
		/// <param name="info">ステータス情報。<see cref="CFLink.ResultCreatedInfo"/></param>
		private void cf_link_OnResultCreated( object sender, CFLink.ResultCreatedInfo info )
		{
			// Each result is logged as "R/" plus the code formatted by Utility.
			string result = Utility.Signed12bitToString( info.result_code );
			// Trimming comes first so the newest line is never cut off.
			TrimTextTxtStatus( maxLength );
			AppendTopTextTxtStatus( "R/" + result + "\r\n" );
		}

		/// <summary>
		/// cf_link_DataSent処理で発生したイベントを処理するイベントハンドラ。
		/// </summary>
		/// <param name="sender">イベント処理を通知したクラスのインスタンス。</param>
		/// <param name="info">ステータス情報。<see cref="CFLink.DataSentInfo"/></param>
		private void cf_link_OnDataSent( object sender, CFLink.DataSentInfo info )
		{
			// Each byte becomes the char with the same code, up to the first line feed (10). For
			// example, bytes 65, 66, 10, 67 give "AB".
			string send_data_str = "";
			foreach( byte ch in info.data ){
				if( ch == 10 ){
					break;
				}
				send_data_str += Convert.ToChar( ch );
			}
			TrimTextTxtStatus( maxLength );
			AppendTopTextTxtStatus( "S/" + send_data_str + "\r\n" );
		}

		/// <summary>
		/// frmCFFile ロード時に呼び出されるイベントハンドラ。
		/// </summary>
		/// <param name="sender">イベント処理を通知したクラスのインスタンス。</param>
		/// <param name="e">イベント情報。<see cref="System.EventArgs"/></param>
		private void CFFile_Load(object sender, System.EventArgs e)
        {
            try {
                // The settings dialog is modal. Its port name, baud rate and parity are read
                // before the using block disposes it.
                using (ComInit init = new ComInit()) {
                    init.ShowDialog(this);
                    cf_link = new CFLink( serialPort, init.PortName, init.BaudRate, init.Parity );
                }
                cf_file_sequence = new CFFileSequence();
                cf_command = new CFCommand();
    		} catch( System.IO.FileNotFoundException ex ){
    			MessageBox.Show( this, ex.Message, "CFFile" );
    			Application.Exit();
    			return;
			} catch {
				MessageBox.Show( this,
								 "シーケンスクラスの生成に失敗しました。",
								 "CFFile");
				Application.Exit();
				return;
			} 
            // cf_linkインスタンスのOnResultCreatedイベントに、イベントハンドラを設定。
			cf_link.OnResultCreated += new CFLink.ResultCreated( cf_link_OnResultCreated );
			// cf_linkインスタンスのOnDataSentイベントに、イベントハンドラを設定。
			cf_link.OnDataSent += new CFLink.DataSent( cf_link_OnDataSent );
			// cf_file_sequenceインスタンスのOnEndSequenceイベントに、イベントハンドラを設定。
			cf_file_sequence.OnEndSequence += new CFFileSequence.EndSequence( cf_file_sequence_OnEndSequence );
			// 各インスタンスにオブジェクトをバインド
			cf_command.CFLinkBinding( cf_link );
			// SendFile and ReceiveFile return -1 until a command object is bound.
			cf_file_sequence.BindCFCommand( cf_command );
			// The sequence subscribes to OnResultCreated after the form's logger. Event handlers
			// run in subscription order, so each result is logged before the sequence reacts to
			// it.
			cf_file_sequence.BindCFLink( cf_link );
        	
        }

		/// <summary>
		/// btnAllErase のクリック時に発生するイベントハンドラ。
		/// </summary>
		/// <param name="sender">イベント処理を通知したクラスのインスタンス。</param>
		/// <param name="e">イベント情報。<see cref="System.EventArgs"/></param>
		private void btnAllErase_Click(object sender, System.EventArgs e)
		{
			// Sent directly on the command object, outside the sequence. DisableOperate disables
			// this button while a transfer runs.
			cf_command.Erase();
		}

		/// <summary>
		/// CFカードに書き込むファイルを選択するボタン btnSelectWriteFile のクリック時に
		/// 発生するイベントハンドラ。
		/// </summary>
		/// <param name="sender">イベント処理を通知したクラスのインスタンス。</param>
		/// <param name="e">イベント情報。<see cref="System.EventArgs"/></param>
		private void btnSelectWriteFile_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			DialogResult result = ofd.ShowDialog();
			// Cancelling keeps the previous path. The text box is read-only, so this dialog is the
			// only way to fill it.
			if( result == DialogResult.Cancel ){
				return;
			}
			txtWriteFilePC.Text = ofd.FileName;
		}

		/// <summary>
		/// btnWrite のクリック時に発生するイベントハンドラ。
		/// </summary>
		/// <param name="sender">イベント処理を通知したクラスのインスタンス。</param>
		/// <param name="e">イベント情報。<see cref="System.EventArgs"/></param>
		private void btnWrite_Click(object sender, System.EventArgs e)
		{
			// Both names must be non-empty. The card name is typed freely and is not checked any
			// further.
			if( txtWriteFilePC.Text.Length <= 0 ){
				MessageBox.Show( "PC側のファイルを選択してください。", "CFFile" );
				return;
			}
			if( txtWriteFileCard.Text.Length <= 0 ){
				MessageBox.Show( "Card側のファイル名を入力してください。", "CFFile" );
				return;
			}
			// -1 means the PC file could not be opened or the open command could not be sent. In
			// that case the buttons stay enabled.
			if( cf_file_sequence.SendFile( txtWriteFilePC.Text, txtWriteFileCard.Text ) == -1 ){
				MessageBox.Show( "シーケンス処理開始に失敗しました。", "CFFile" );
				return;
			}
			// Buttons stay disabled until the sequence raises its end event.
			DisableOperate();
		}

		/// <summary>
		/// CFカードから読み出すファイルを選択するボタン btnSelectReadFile のクリック時に
		/// 発生するイベントハンドラ。
		/// </summary>
		/// <param name="sender">イベント処理を通知したクラスのインスタンス。</param>
		/// <param name="e">イベント情報。<see cref="System.EventArgs"/></param>
		private void btnSelectReadFile_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			// ReceiveFile opens the target with FileMode.Create, which truncates an existing file,
			// so the dialog asks before overwriting.
			sfd.OverwritePrompt = true;
			DialogResult result = sfd.ShowDialog();
			if( result == DialogResult.Cancel ){
				return;
			}
			txtReadFilePC.Text = sfd.FileName;
		}

		/// <summary>
		/// btnRead のクリック時に発生するイベントハンドラ。
		/// </summary>
		/// <param name="sender">イベント処理を通知したクラスのインスタンス。</param>
		/// <param name="e">イベント情報。<see cref="System.EventArgs"/></param>
		private void btnRead_Click(object sender, System.EventArgs e)
		{
			if( txtReadFilePC.Text.Length <= 0 ){
				MessageBox.Show( "PC側のファイルを選択してください。", "CFFile" );
				return;
			}
			if( txtReadFileCard.Text.Length <= 0 ){
				MessageBox.Show( "Card側のファイル名を入力してください。", "CFFile" );
				return;
			}
			if( cf_file_sequence.ReceiveFile( txtReadFilePC.Text, txtReadFileCard.Text ) == -1 ){
				MessageBox.Show( "シーケンス処理開始に失敗しました。", "CFFile" );
				return;
			}
			DisableOperate();
		}

		/// <summary>
		/// CFカード無効信号ボタン btnDisable のクリック時に発生するイベントハンドラ。
		/// </summary>
		/// <param name="sender">イベント処理を通知したクラスのインスタンス。</param>
		/// <param name="e">イベント情報。<see cref="System.EventArgs"/></param>
		private void btnDisable_Click(object sender, System.EventArgs e)
		{
            // This button and Enable are hidden in InitializeComponent, so these handlers are only
            // reachable if they are made visible.
            cf_command.SpecialCardDisable();
		}

		/// <summary>
		/// CFカード無効信号解除ボタン btnEnable のクリック時に発生するイベントハンドラ。
		/// </summary>
		/// <param name="sender">イベント処理を通知したクラスのインスタンス。</param>
		/// <param name="e">イベント情報。<see cref="System.EventArgs"/></param>
		private void btnEnable_Click(object sender, System.EventArgs e)
		{
            cf_command.SpecialCardEnable();
		}

		/// <summary>
		/// DisableOperate 呼び出し時に渡すメソッドのデリゲート。
		/// </summary>
		private delegate void DisableOperateCallback();

		/// <summary>
		/// ボタンを使用不可にするメソッド。
		/// </summary>
		private void DisableOperate()
		{
			if( this.InvokeRequired ){
			    DisableOperateCallback d = new DisableOperateCallback( DisableOperate );
                // Invoke is synchronous, so the calling thread waits until the UI thread has run
                // this.
                this.Invoke( d, null );
				return;
			}
			// Every button is switched off, including the select buttons, so the chosen paths
			// cannot change mid-transfer.
			btnSelectWriteFile.Enabled = false;
			btnSelectReadFile.Enabled = false;
			btnAllErase.Enabled = false;
			btnDisable.Enabled = false;
			btnEnable.Enabled = false;
			btnWrite.Enabled = false;
			btnPurge.Enabled = false;
			btnRead.Enabled = false;
		}

		/// <summary>
		/// EnableOperate 呼び出し時に渡すメソッドのデリゲート。
		/// </summary>
		private delegate void EnableOperateCallback();

		/// <summary>
		/// ボタンを使用可能にするメソッド。
		/// </summary>
		private void EnableOperate()
		{
			if( this.InvokeRequired ){
			    EnableOperateCallback d = new EnableOperateCallback( EnableOperate );
                this.Invoke( d, null );
				return;
			}
			btnSelectWriteFile.Enabled = true;
			btnSelectReadFile.Enabled = true;
			btnAllErase.Enabled = true;
			btnDisable.Enabled = true;
			btnEnable.Enabled = true;
			btnWrite.Enabled = true;
			btnPurge.Enabled = true;
			btnRead.Enabled = true;
		}

		/// <summary>
		/// btnPurge のクリック時に発生するイベントハンドラ。
		/// </summary>
		/// <param name="sender">イベント処理を通知したクラスのインスタンス。</param>
		/// <param name="e">イベント情報。<see cref="System.EventArgs"/></param>
		private void btnPurge_Click(object sender, System.EventArgs e)
		{
			cf_command.Purge();
		}

		/// <summary>
		/// txtStatus フィールドの一行目に文字列を追加するメソッド。
		/// 通信ログを表示する際に使用する．
		/// </summary>
		/// <param name="txt">txtStatus フィールドの一行目に追加する文字列。</param>
		private void AppendTopTextTxtStatus(string txt)
		{
			if( this.InvokeRequired ){
				AppendTopTextTxtStatusCallback d = new AppendTopTextTxtStatusCallback( AppendTopTextTxtStatus );
				this.Invoke( d, new object[]{ txt } );
				return;
			}
			// The newest entry goes at the top. This is why trimming from the end removes the
			// oldest lines.
			txtStatus.Text = txt + txtStatus.Text;
		}

		/// <summary>
		/// txtStatus フィールドの一行目に文字列を追加するメソッド呼び出し時用デリゲート。
		/// </summary>
		/// <param name="txt">txtStatus フィールドの一行目に追加する文字列。</param>
		private delegate void AppendTopTextTxtStatusCallback(string txt);

		/// <summary>
		/// txtStatus の通信ログ抑制用メソッド．
		/// <br>txtStatus の記録量を抑えるため、
		/// 記録量が引数を越えた場合内容消去を行う．</br>
		/// </summary>
		/// <param name="max">txtStatus の通信ログ最大記録量．</param>
		private void TrimTextTxtStatus(int max)
		{
			// Trim can be called from link events on other threads, so it marshals the call like
			// the other helpers.
			if( this.InvokeRequired ){
				TrimTextTxtStatusCallback d = new TrimTextTxtStatusCallback( TrimTextTxtStatus );
				this.Invoke( d, new object[]{ max } );
				return;
			}
			int text_length = txtStatus.Text.Length;
			if( text_length > max ){
				// Characters from index max onward are removed, which drops the oldest lines at
				// the bottom. For example, with 10050 characters and max 10000, 50 characters
				// starting at 10000 are removed, leaving 10000.
				txtStatus.Text = txtStatus.Text.Remove( max, text_length-max );
			}
		}

		/// <summary>
		/// TrimTextTxtStatus 呼び出し時のデリゲート．
		/// </summary>
		/// <param name="max">txtStatus の通信ログ最大記録量。</param>
		private delegate void TrimTextTxtStatusCallback(int max);
	}
}
