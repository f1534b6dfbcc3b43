/*
 * Sends command frames through the SerialCom base and rebuilds the incoming bytes into responses.
 * Each response is a hex header line (a three-digit result code, then the data length) ended by
 * LF, followed by that many raw data bytes. Send counts the frames still waiting for a response
 * and restarts a one-shot 3000 ms timer. Each complete response lowers the count, and if the timer
 * runs out the count is cleared and OnTimeOut is raised. The send, receive and timer threads share
 * waiting_count and the timer under waiting_lock.
 */
using System;
using System.IO.Ports;
using MelviLio;

namespace CFLib
{
	/// <summary>
	/// CFカード装置とのリンクを保持するクラス。
	/// コマンドフレームを送信し、受信データを応答ごとにまとめて通知する。
	/// 応答の形式は CFCommandLib.CFCommand を参照。
	/// </summary>
	public class CFLink : SerialCom
	{
		/// <summary>
		/// 応答待ちのタイムアウト [m秒]
		/// </summary>
		private const int TIMEOUT_INTERVAL = 3000;

		/// <summary>
		/// OnResultCreatedイベント用引数クラス。
		/// </summary>
		public class ResultCreatedInfo : EventArgs
		{
			/// <summary>
			/// 結果コード（符号付き12bitを符号拡張した値）
			/// </summary>
			public readonly int result_code;
			/// <summary>
			/// データ長 [bytes]
			/// </summary>
			public readonly int data_length;
			/// <summary>
			/// データ
			/// </summary>
			public readonly byte[] binary;

			/// <summary>
			/// Keeps the array as given; DataReceived builds a new one for each response, so
			/// handlers never share a buffer.
			/// </summary>
			public ResultCreatedInfo( int code, int length, byte[] data )
			{
				result_code = code;
				data_length = length;
				binary = data;
			}
		}

		/// <summary>
		/// OnDataSentイベント用引数クラス。
		/// </summary>
		public class DataSentInfo : EventArgs
		{
			/// <summary>
			/// 送信したフレーム
			/// </summary>
			public readonly byte[] data;

			public DataSentInfo( byte[] d )
			{
				data = d;
			}
		}

		public delegate void ResultCreated( object sender, ResultCreatedInfo info );
		public delegate void TimeOut( object sender, EventArgs info );
		public delegate void DataSent( object sender, DataSentInfo info );
		/// <summary>
		/// 応答を受信した時のイベント（受信スレッドで発生）。
		/// </summary>
		public event ResultCreated OnResultCreated;
		/// <summary>
		/// 応答がタイムアウトした時のイベント（タイマースレッドで発生）。
		/// </summary>
		public event TimeOut OnTimeOut;
		/// <summary>
		/// フレームを送信した時のイベント。
		/// </summary>
		public event DataSent OnDataSent;

		/// <summary>
		/// Bytes after the last complete response; a response split over several reads is gathered
		/// here until its header and data are all present.
		/// </summary>
		private byte[] received = new byte[0];		// 応答にまとまっていない受信データ（受信スレッドのみ使用）
		/// <summary>
		/// Never below zero: DataReceived lowers it only when it is positive, and a timeout resets
		/// it to 0.
		/// </summary>
		private int waiting_count = 0;				// 応答待ちのフレーム数
		private readonly object waiting_lock = new object();
		private System.Timers.Timer tmrTimeOut = new System.Timers.Timer( TIMEOUT_INTERVAL );

		/// <summary>
		/// CFLinkクラスの初期化メソッド。ポートをオープンする。
		/// </summary>
		/// <param name="port">使用するシリアルポート</param>
		/// <param name="port_name">ポート名</param>
		/// <param name="baudrate">通信速度</param>
		/// <param name="parity">パリティ</param>
		public CFLink( SerialPort port, string port_name, uint baudrate, PARITY parity )
		{
			// One-shot, so a lost response raises OnTimeOut once rather than every 3000 ms.
			tmrTimeOut.AutoReset = false;
			tmrTimeOut.Elapsed += new System.Timers.ElapsedEventHandler( tmrTimeOut_Elapsed );
			OnDataReceive += new DataReceive( DataReceived );
			serial_stream = new NorreRex.IO.SerialStream( port );
			Open( port_name, baudrate, parity );
		}

		/// <summary>
		/// フレームを送信し、応答待ちのタイマーを開始する。
		/// </summary>
		/// <param name="frame">コマンドフレーム</param>
		public void Send( byte[] frame )
		{
			lock( waiting_lock ){
				// Counted before SendData so that a response arriving at once still finds its
				// frame waiting; Stop then Start makes the 3000 ms run from this send even if the
				// timer was already going.
				waiting_count++;
				tmrTimeOut.Stop();
				tmrTimeOut.Start();
			}
			SendData( frame );
			DataSent handler = OnDataSent;
			if( handler != null ){
				handler( this, new DataSentInfo( frame ) );
			}
		}

		/// <summary>
		/// 受信データを応答ごとにまとめ、OnResultCreatedを発生させる。
		/// </summary>
		private void DataReceived( object sender, DataReceiveInfo info )
		{
			received = Utility.JointByteArray( received, info.data );
			while( true ){
				int lf = Array.IndexOf( received, (byte)10 );
				if( lf < 0 ){
					return;
				}
				string header = System.Text.Encoding.ASCII.GetString( received, 0, lf );
				// The header needs more than three hex characters, three for the code and at least
				// one for the length, so "0003" means code 000 with 3 data bytes; an empty or
				// non-hex line is dropped together with its LF.
				if( header.Length <= 3 || !Utility.IsHexDigitString( header ) ){
					// 応答の形でない行は捨てる
					received = Skip( received, lf + 1 );
					continue;
				}
				int length = Convert.ToInt32( header.Substring( 3 ), 16 );
				// The data is not all here yet, so received is left whole and the header is parsed
				// again when more bytes arrive.
				if( received.Length < lf + 1 + length ){
					return;
				}
				byte[] data = new byte[length];
				Array.Copy( received, lf + 1, data, 0, length );
				received = Skip( received, lf + 1 + length );

				lock( waiting_lock ){
					if( waiting_count > 0 ){
						waiting_count--;
					}
					tmrTimeOut.Stop();
					// With frames still waiting, the timer restarts so the next response also gets
					// a full 3000 ms.
					if( waiting_count > 0 ){
						tmrTimeOut.Start();
					}
				}
				ResultCreated handler = OnResultCreated;
				if( handler != null ){
					// Raised on the receive thread before the loop looks for the next response;
					// the code is the first three digits sign-extended, so "FFF" gives -1.
					handler( this, new ResultCreatedInfo( Utility.ToSigned12bit( header.Substring( 0, 3 ) ), length, data ) );
				}
			}
		}

		/// <summary>
		/// Returns the bytes after the first count bytes; a count equal to the length gives an
		/// empty array.
		/// </summary>
		private static byte[] Skip( byte[] array, int count )
		{
			byte[] rest = new byte[array.Length - count];
			Array.Copy( array, count, rest, 0, rest.Length );
			return rest;
		}

		private void tmrTimeOut_Elapsed( object sender, System.Timers.ElapsedEventArgs e )
		{
			lock( waiting_lock ){
				// Cleared so that responses arriving late do not restart the timer.
				waiting_count = 0;
			}
			TimeOut handler = OnTimeOut;
			if( handler != null ){
				handler( this, EventArgs.Empty );
			}
		}

		protected override void Dispose( bool disposing )
		{
			tmrTimeOut.Dispose();
			base.Dispose( disposing );
		}
	}
}
