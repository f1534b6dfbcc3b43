using System;
using System.Timers;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;
using CFLib;
using CFCommandLib;

namespace CFCommand_File
{
	/// <summary>
	/// ファイル転送シーケンスを制御するクラス。
	/// </summary>
	public class CFFileSequence
	{
        /// <summary>
        /// Each PutData or GetData moves at most this many bytes. A 1300-byte file is sent as 512,
        /// 512 and then 276.
        /// </summary>
        private const int  MAX_BINARY_SIZE	= 512;		//バイナリデータ転送単位　[bytes]
        /// <summary>
        /// Every command that waits for a device result starts this 40-second timer again.
        /// </summary>
        private const int  TIMEOUT_INTERVAL = 40000;    //タイムアウトの間隔      [m秒]
		/// <summary>
		/// SendFileシーケンス終了時に
		/// 呼び出されるイベントハンドラのデリゲート。
		/// </summary>
		/// <param name="sender">シーケンス通知を送信したオブジェクト。</param>
		/// <param name="info">終了ステータス情報。<see cref="CFFileSequence.EndSequenceInfo"/></param>
		public delegate void EndSequence( object sender, EndSequenceInfo info );
		/// <summary>
		/// シーケンスの終了ステータス。
		/// </summary>
		public enum END_STATES
		{
			/// <summary>
			/// 正常終了
			/// </summary>
			OK					= 0x00,
			/// <summary>
			/// 異常終了（タイムアウト）
			/// </summary>
			ERROR_TIME_OUT		= 0x01,
			/// <summary>
			/// 異常終了（装置からの結果異常）
			/// </summary>
			ERROR_RESULT		= 0x02,
			/// <summary>
			/// 異常終了（通信エラー）
			/// </summary>
			ERROR_SEND_FAULT	= 0x04,
			/// <summary>
			/// 異常終了（未知のエラー）
			/// </summary>
			ERROR_UNKNOWN		= 0x80,
		}
		/// <summary>
		/// シーケンスのステップ。
		/// </summary>
		public enum SEQUENCE_STEP
		{
			/// <summary>
			/// シーケンス待機
			/// </summary>
			WAIT,
			/// <summary>
			/// 送信ファイルオープン
			/// </summary>
			SEND_OPEN,
			/// <summary>
			/// 送信データ送信
			/// </summary>
			SEND_SENDING,
			/// <summary>
			/// 送信ファイルクローズ
			/// </summary>
			SEND_CLOSE,
			/// <summary>
			/// 送信終了
			/// </summary>
			SEND_END,
			/// <summary>
			/// 受信データ開始通知
			/// </summary>
			RECEIVE_OPEN,
			/// <summary>
			/// 受信データ送信中
			/// </summary>
			RECEIVE_RECEIVING,
			/// <summary>
			/// 受信ファイルクローズ
			/// </summary>
			RECEIVE_CLOSE,
			/// <summary>
			/// 受信終了
			/// </summary>
			RECEIVE_END
		}

		/// <summary>
		/// シーケンスの状態を格納するクラス [Internal use]
		/// </summary>
		private class SequenceState
		{
			public SEQUENCE_STEP Step = SEQUENCE_STEP.WAIT;		// シーケンスのステップ
			public string FileName = "";	//	今回処理を行ったファイル名
			/// <summary>
			/// This is set when the timer fires. A result that arrives after that ends the sequence
			/// without a notification (see error_flg).
			/// </summary>
			public bool time_out_flg = false;   //タイムアウトしたか
			/// <summary>
			/// ResultCreatedErrProc がエラー後のクローズを送った時に立つ。その結果は終了として通知しない。
			/// </summary>
			public bool error_flg = false;   //エラーを通知済みか
			/// <summary>
			/// 状態を初期化する。
			/// </summary>
			public void Clear()
			{
				Step = SEQUENCE_STEP.WAIT;
				FileName = "";
				time_out_flg = false;
				error_flg = false;
			}

		}
		/// <summary>
		/// OnEndSequenceイベント用引数クラス。
		/// </summary>
		public class EndSequenceInfo : EventArgs
		{
			/// <summary>
			/// 終了ステータス
			/// </summary>
			public readonly END_STATES status;
			/// <summary>
			/// 終了時ステップ
			/// </summary>
			public readonly SEQUENCE_STEP step;
			/// <summary>
			/// EndSequenceInfoクラスの初期化メソッド。
			/// </summary>
			/// <param name="e_states">終了ステータス</param>
			/// <param name="s_step">終了時ステップ</param>
			public EndSequenceInfo( END_STATES e_states, SEQUENCE_STEP s_step )
			{
				status = e_states;
				step = s_step;
			}
		}
		/// <summary>
		/// EndSequenceを発生させるメソッド。
		/// </summary>
		/// <param name="e_status">終了ステータス</param>
		/// <param name="s_step">終了時ステップ</param>
		private void NotifyEndSequence( END_STATES e_status, SEQUENCE_STEP s_step )
		{
			if( OnEndSequence != null ){
				EndSequenceInfo info = new EndSequenceInfo( e_status, s_step );
				OnEndSequence( this, info );
			}
		}
		/// <summary>
		/// シーケンスの終了を通知するためのイベント。
		/// </summary>
		public event EndSequence OnEndSequence;
		/// <summary>
		/// タイムアウト処理メソッド．
		/// OnEndSequenceイベントの発生と，sequence_stateのmembers 初期化を行う．
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		private void tmrTimeOut_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
		    // This runs on a thread-pool thread. The error is reported first, and then the
		    // sequence tries to close the file on the card.
		    NotifyEndSequence(END_STATES.ERROR_TIME_OUT, sequence_state.Step);
		    //TimeOut処理
		    sequence_state.time_out_flg = true;
			ResultCreatedErrProc();
		    return;
		}
		private System.Timers.Timer tmrTimeOut = new System.Timers.Timer();

		/// <summary>
		/// CFFileSequenceクラスの初期化メソッド。
		/// </summary>
		public CFFileSequence()
		{
			tmrTimeOut.Elapsed += new System.Timers.ElapsedEventHandler( tmrTimeOut_Elapsed );
		}

		/// <summary>
		/// ResultCreated 通知を受け取った時に呼び出されるイベントハンドラ。
		/// </summary>
		/// <param name="sender">レスポンス受信通知を送信したオブジェクト。</param>
		/// <param name="info">コマンドのレスポンス情報。 <see cref="CFLink.ResultCreatedInfo"/></param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void ResultCreated( object sender,CFLink.ResultCreatedInfo info )
		{
			//Timer が有効だったら（タイムアウト前だったら）、Timerを止める
			tmrTimeOut.Stop();
			try{
				// A negative result code or an earlier timeout counts as failure for every step
				// that checks it.
				bool success = !sequence_state.time_out_flg && info.result_code >= 0;
				// エラーを通知済みなら、これはその後に送ったクローズの結果なので、通知せずに終える
				if( sequence_state.error_flg ){
					SequenceInitialize();
					return;
				}
				switch( sequence_state.Step ){
					case SEQUENCE_STEP.SEND_OPEN:
					case SEQUENCE_STEP.SEND_SENDING:
						if( !success ){
							throw new Exception();
						}
						// After a successful open, the open step and each later block result are
						// handled the same way: send the next block, or close when nothing is
						// left.
						sequence_state.Step = SEQUENCE_STEP.SEND_SENDING;

						long SendSize = MAX_BINARY_SIZE;
						// Position reaching Length means the last block has already been
						// acknowledged. An empty file goes straight to WriteClose without any
						// PutData.
						if( file_stream.Length == file_stream.Position ){
							//すべて送信が読んだ場合、ファイルをクローズ
							binary_reader.Close();
							file_stream.Close();
							sequence_state.Step = SEQUENCE_STEP.SEND_CLOSE;
							if( cf_command.WriteClose() == -1 ){
							    throw new Exception();   //ここでは意味なし
							}
							//Timeoutの時間を設定
							tmrTimeOut.Interval = TIMEOUT_INTERVAL;
							tmrTimeOut.Start();
							break;
						}
						if( file_stream.Length - file_stream.Position < MAX_BINARY_SIZE ){
							SendSize = file_stream.Length - file_stream.Position;
						}
						byte[] w_data = new byte[SendSize];
						// The reader is not used here, because the blocks are read straight from
						// the stream. SendSize is never more than 512, so the int cast cannot
						// overflow.
						file_stream.Read( w_data, 0, (int)SendSize );
						if( cf_command.PutData( w_data ) == -1 ){
							throw new Exception();   //ここでは意味なし
						}
						//Timeoutの時間を設定
						tmrTimeOut.Interval = TIMEOUT_INTERVAL;
						tmrTimeOut.Start();
						break;

					// A successful close result is the only path that reports OK for a send.
					case SEQUENCE_STEP.SEND_CLOSE:
						if( !success ){
							throw new Exception();
						}
						// シーケンス終了通知
						NotifyEndSequence( END_STATES.OK, sequence_state.Step );
						// 各段階で使用した変数をクリア
						sequence_state.Clear();
						break;

					case SEQUENCE_STEP.RECEIVE_OPEN:
						if( !success ){
							throw new Exception();
						}
						sequence_state.Step = SEQUENCE_STEP.RECEIVE_RECEIVING;
						if( cf_command.GetData( MAX_BINARY_SIZE ) == -1 ){
							throw new Exception();   //ここでは意味なし
						}
						//Timeoutの時間を設定
						tmrTimeOut.Interval = TIMEOUT_INTERVAL;
						tmrTimeOut.Start();
						break;
					case SEQUENCE_STEP.RECEIVE_RECEIVING:
						// The masked code 0x0D01 marks end of file. It is checked before the
						// failure test, so a negative code with this value still closes normally.
						if( ( info.result_code & 0x0FFF ) == 0x0D01 ){
							//レスポンスコードがEOFの場合
							//ファイルを閉じる（EOF情報を記録し、ファイルをクローズさせるため
							binary_writer.Close();
							file_stream.Close();
							// EOFシーケンス終了通知を待つ受信クローズコマンドを送信
							if( cf_command.ReadClose() == -1 ){
								throw new Exception();   //ここでは意味なし
							}
							//状態をクローズに移行
							sequence_state.Step = SEQUENCE_STEP.RECEIVE_CLOSE;
							//Timeoutの時間を設定
							tmrTimeOut.Interval = TIMEOUT_INTERVAL;
							tmrTimeOut.Start();
							break;
						}
						if( sequence_state.time_out_flg || info.result_code < 0 ){
							throw new Exception();   //ここでは意味なし
						}
						// Only data_length bytes of info.binary are written. That relies on binary
						// holding at least that many bytes.
						file_stream.Write( info.binary, 0, info.data_length);
						if( cf_command.GetData( MAX_BINARY_SIZE ) == -1 ){
							throw new Exception();   //ここでは意味なし
						}
						//Timeoutの時間を設定
						tmrTimeOut.Interval = TIMEOUT_INTERVAL;
						tmrTimeOut.Start();
						break;
					// A successful close result is the only path that reports OK for a receive.
					case SEQUENCE_STEP.RECEIVE_CLOSE:
						if( !success ){
							throw new Exception();
						}
						// シーケンス終了通知
						NotifyEndSequence( END_STATES.OK, sequence_state.Step );
						// 各段階で使用した変数をクリア
						sequence_state.Clear();
						break;
				}
			} catch{
				// Any failure or exception in a step reports a send fault and then tries an
				// orderly close on the card.
				NotifyEndSequence( END_STATES.ERROR_SEND_FAULT, sequence_state.Step );
				ResultCreatedErrProc();
			}
		}
		// シーケンスのステップを保存する構造体。
		SequenceState	sequence_state = new SequenceState();
		/// <summary>
		/// FormからSendFileシーケンスを開始するメソッド．
        /// ファイルの転送を開始する．
		/// </summary>
		/// <param name="PCFileName">PCのファイル名 フルパス</param>
		/// <param name="CardFileName">Card上のファイル名</param>
		/// <returns>送信成功  0 を返す。<br />送信失敗	-1 を返す。</returns>
		public int SendFile( string PCFileName, string CardFileName )
		{
			if( cf_command == null ){
				return -1;
			}
			try{
				// The stream and the reader stay open across callbacks and are closed when the
				// sequence reaches SEND_CLOSE or on error.
				file_stream = new FileStream( PCFileName, FileMode.Open, FileAccess.Read );
				binary_reader = new BinaryReader( file_stream );
				if( cf_command.WriteOpen( CardFileName ) == -1 ){
					throw new Exception();   //ここでは意味なし
				}
				sequence_state.FileName = CardFileName;
				sequence_state.Step = SEQUENCE_STEP.SEND_OPEN;
				//Timeoutの時間を設定
				tmrTimeOut.Interval = TIMEOUT_INTERVAL;
				tmrTimeOut.Start();
			} catch {
				// The streams from a previous sequence may still be set here. Close on an already
				// closed stream does nothing.
				if( binary_reader != null ){
					binary_reader.Close();
				}
				if( file_stream != null ){
					file_stream.Close();
				}
				return -1;
			}
			return 0;
		}
		private FileStream		file_stream;		// FileStreamクラスのインスタンスを格納するフィールド
		private BinaryWriter	binary_writer;
		private BinaryReader	binary_reader;
		private CFCommand		cf_command;			// CFCommandクラスのインスタンスを格納するフィールド
		private CFLink			cf_link;
		/// <summary>
		/// FormからReceiveFileシーケンスを開始するメソッド。
        /// ファイルの受信を開始する。
		/// </summary>
		/// <param name="PCFileName">PCのファイル名 フルパス</param>
		/// <param name="CardFileName">Card上のファイル名</param>
		/// <returns>受信成功	 0 を返す。<br />受信失敗 	-1 を返す。</returns>
		public int ReceiveFile( string PCFileName, string CardFileName )
		{
			if( cf_command == null ){
				return -1;
			}
			try{
				// FileMode.Create truncates an existing file, so a failed receive still leaves the
				// target empty or partly written.
				file_stream = new FileStream( PCFileName, FileMode.Create, FileAccess.Write );
				binary_writer = new BinaryWriter( file_stream );
				if( cf_command.ReadOpen( CardFileName ) == -1 ){
					throw new Exception();   //ここでは意味なし
				}
				sequence_state.FileName = CardFileName;
				sequence_state.Step = SEQUENCE_STEP.RECEIVE_OPEN;
				//Timeoutの時間を設定
				tmrTimeOut.Interval = TIMEOUT_INTERVAL;
				tmrTimeOut.Start();
			} catch {	//通信でエラーが発生
				if( binary_writer != null ){
					binary_writer.Close();
				}
				if( file_stream != null ){
					file_stream.Close();
				}
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// CFLinkクラスのインスタンスをバインドする。
		/// </summary>
		public void BindCFLink( CFLink	link )
		{
			cf_link = link;
			// This handler runs on whatever thread the link raises results on, which is separate
			// from the timer's thread.
			cf_link.OnResultCreated += new CFLink.ResultCreated( ResultCreated );
		}

		/// <summary>
		/// CFCommandクラスのインスタンスをバインドするメソッド。
		/// </summary>
		public void BindCFCommand( CFCommand command )
		{
			cf_command = command;
		}
		/// <summary>
		/// ResultCreatedでTimeOutが発生した際のProcメソッド．
        /// シーケンスを終了させる．
		/// </summary>
		private void ResultCreatedErrProc()
		{
			// Only the data-transfer steps try to close on the card. The close result then arrives
			// through ResultCreated, which ends the sequence without another notification.
			sequence_state.error_flg = true;
			switch( sequence_state.Step ){
				case SEQUENCE_STEP.SEND_SENDING:
					sequence_state.Step = SEQUENCE_STEP.SEND_CLOSE;
					if( cf_command.WriteClose() == -1 ){
						NotifyEndSequence( END_STATES.ERROR_SEND_FAULT, sequence_state.Step );
						SequenceInitialize();
						break;
					}
					tmrTimeOut.Interval = TIMEOUT_INTERVAL;
					tmrTimeOut.Start();
					break;
				case SEQUENCE_STEP.RECEIVE_RECEIVING:
					// The PC file is closed by SequenceInitialize, when the close result arrives,
					// times out or cannot be sent.
					sequence_state.Step = SEQUENCE_STEP.RECEIVE_CLOSE;
					if( cf_command.ReadClose() == -1 ){
						NotifyEndSequence( END_STATES.ERROR_SEND_FAULT, sequence_state.Step );
						SequenceInitialize();
						break;
					}
					tmrTimeOut.Interval = TIMEOUT_INTERVAL;
					tmrTimeOut.Start();
					break;
				default :
					SequenceInitialize();
					break;
			}
		}

		/// <summary>
		/// シーケンス使用する変数を初期化するメソッド．
		/// </summary>
		private void SequenceInitialize()
		{
			sequence_state.Clear();
			if( binary_reader != null ){
				binary_reader.Close();
			}
			if( file_stream != null ){
				file_stream.Close();
			}
			// The timer is stopped last, so a timeout that fires during cleanup can still raise a
			// second end notification.
			tmrTimeOut.Stop();
		}
	}
}
