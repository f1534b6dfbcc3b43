/*
 * Builds one frame per call, a command line ending in LF followed by optional data bytes, and
 * passes it to the bound CFLink. Each public method fixes the command letters and returns 0 when
 * the send is handed off, or -1 otherwise.
 */
using System;
using CFLib;
using MelviLio;

namespace CFCommandLib
{
	/// <summary>
	/// CFカード装置へのコマンドを送信するクラス。1回の呼び出しで1フレームを送る。
	/// <br>コマンド: ASCIIの1行をLFで終える。PutDataはその行の後にデータが続く。</br>
	/// <br>  WO名前 書込オープン（ファイルを作成または空にする）、WA名前 追記オープン、
	/// RO名前 読出オープン、WC 書込クローズ、RC 読出クローズ、
	/// PD長さ データ書込、GD長さ データ読出（長さ以下）、ER 全ファイル消去、
	/// PG パージ（オープン中のファイルを放棄）、SD/SE カード無効/有効。長さは16進（大文字）。</br>
	/// <br>応答: 結果コード16進3桁、データ長16進、LF、データ。
	/// 結果コードは符号付き12bit: 000 正常、D01 ファイル終端（データなし）、負（FFF等）拒否。</br>
	/// </summary>
	public class CFCommand
	{
		/// <summary>
		/// Set by CFLinkBinding. Until then every command returns -1.
		/// </summary>
		private CFLink cf_link = null;

		/// <summary>
		/// CFLinkクラスのインスタンスをバインドする。
		/// </summary>
		public void CFLinkBinding( CFLink link )
		{
			cf_link = link;
		}

		/// <returns>送信成功 0、送信失敗 -1（以下同じ）</returns>
		public int WriteOpen( string file_name )
		{
			return SendCommand( "WO" + file_name, new byte[0] );
		}

		public int AppendWriteOpen( string file_name )
		{
			return SendCommand( "WA" + file_name, new byte[0] );
		}

		public int ReadOpen( string file_name )
		{
			return SendCommand( "RO" + file_name, new byte[0] );
		}

		public int WriteClose()
		{
			return SendCommand( "WC", new byte[0] );
		}

		public int ReadClose()
		{
			return SendCommand( "RC", new byte[0] );
		}

		public int PutData( byte[] data )
		{
			// The length goes out as uppercase hex. For example, 300 bytes gives "PD12C" followed
			// by the 300 data bytes.
			return SendCommand( "PD" + data.Length.ToString( "X" ), data );
		}

		public int GetData( uint size )
		{
			// For example, size 255 gives "GD" + "FF".
			return SendCommand( "GD" + size.ToString( "X" ), new byte[0] );
		}

		public int Erase()
		{
			return SendCommand( "ER", new byte[0] );
		}

		public int Purge()
		{
			return SendCommand( "PG", new byte[0] );
		}

		public int SpecialCardDisable()
		{
			return SendCommand( "SD", new byte[0] );
		}

		public int SpecialCardEnable()
		{
			return SendCommand( "SE", new byte[0] );
		}

		/// <summary>
		/// コマンド行とデータを1フレームにして送信する。
		/// </summary>
		private int SendCommand( string line, byte[] data )
		{
			// No frame is built when there is no link or the link is closed.
			if( cf_link == null || cf_link.Closed ){
				return -1;
			}
			try{
				// Any exception from conversion or Send becomes -1. The caller gets no detail.
				cf_link.Send( Utility.JointByteArray( Utility.StringToByteArray( line + "\n" ), data ) );
			} catch( Exception ){
				return -1;
			}
			return 0;
		}
	}
}
