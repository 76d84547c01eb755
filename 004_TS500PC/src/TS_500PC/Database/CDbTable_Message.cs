/*
 * Reads and updates message-channel records in the SQLite table t_Message through CSqLite, and
 * reads and writes per-channel comments kept in a separate Jet database file through OleDb. The
 * parameterless constructor makes every SQLite-backed method open its own CSqLite connection (plus
 * a transaction for writes) and close it before returning; the CSqLite constructor reuses the
 * caller's connection and leaves opening, transactions and closing to the caller. The unfiltered
 * list read loads all rows and then overlays each row's MessageChannelName with the matching
 * comment from tblMessage. After a failure the text of the error is left in ErrorMessage.
 */
namespace TS_500PC.Database
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Drawing;
	using System.Data;
	using System.Data.OleDb;

	using TS_500PC.Base;
	using TS_500PC.SoundLogic;

	using F = System.IO.File;
	using D = System.IO.Directory;
	using P = System.IO.Path;
	using RE = System.Text.RegularExpressions.Regex;
	using RO = System.Text.RegularExpressions.RegexOptions;
	using TS_500PC.Entities;

	//***********************************************************************************
	//! @file   CDbTable_Message.cs
	//! @brief  t_Message テーブルクラス
	//***********************************************************************************
	public class CDbTable_Message
	{
		/// <summary>
		/// True when each SQLite-backed call must create, open and close its own CSqLite; false
		/// when _Db is supplied by the caller and stays open between calls.
		/// </summary>
		private bool _ConnectMode = true;
		/// <summary>
		/// In connect mode this is replaced by a fresh instance on every call, so no state carries
		/// over between calls.
		/// </summary>
		private CSqLite _Db;
		private string _ErrorMessage = string.Empty;
		/// <summary>
		/// {0} is the table, {1} to {9} the columns being set and {10} the key column; the values
		/// bind positionally to :p01..:p10, so the order of param.Value must follow this order.
		/// </summary>
		private const string SQL_UPDATE_MESSAGE = "UPDATE \"{0}\" SET \"{1}\" = :p01" +
													", \"{2}\" = :p02" +
													", \"{3}\" = :p03" +
													", \"{4}\" = :p04" +
													", \"{5}\" = :p05" +
													", \"{6}\" = :p06" +
													", \"{7}\" = :p07" +
													", \"{8}\" = :p08" +
													", \"{9}\" = :p09" +
													" WHERE \"{10}\" = :p10";
		private const string MASTER_DB_NAME = @"Master.dat";
		private const string WORK_DB_NAME = @"Work.dat";
		private const string REGIST_DB_NAME = @"Regist.dat";

		/// <summary>
		/// The read paths copy the CSqLite error text even on success, so this is only meaningful
		/// after a false return.
		/// </summary>
		public string ErrorMessage { get { return _ErrorMessage; } }

		//***********************************************************************************
		//! @brief		リソース管理なしのコンストラクタ
		//! @note		呼出し後は 使用側での Open/Close処理が必要
		//***********************************************************************************
		public CDbTable_Message()
		{
			_ConnectMode = true;
		}

		//***********************************************************************************
		//! @brief		リソース管理版のコンストラクタ
		//! @note		Open/Close処理は不要
		//***********************************************************************************
		public CDbTable_Message(CSqLite db)
		{
			_ConnectMode = false;
			_Db = db;
		}

		//***********************************************************************************
		//! @brief		message情報の取得
		//! @param[out]	messageTbl				取得データ
		//! @retval		true					成功
		//! @retval		false					失敗
		//***********************************************************************************
		public bool ReadMessageTbl(ref DataTable messageTbl)
		{
			if (_ConnectMode)
			{
				//DB接続
				_Db = new CSqLite();
				if (!_Db.Open())
				{
					_ErrorMessage = _Db.ErrorMessage;
					return false;
				}
			}

			// SQL文
			string sql = "SELECT * FROM \"t_Message\"";

			// Fills the caller's DataTable in place; ret carries the success flag past the Close
			// below.
			bool ret = _Db.ExecFill(sql, ref messageTbl);
			_ErrorMessage = _Db.ErrorMessage;

			if (_ConnectMode)
			{
				_Db.Close(true);
			}

			return ret;
		}

		public bool ReadMessageTbl(ref List<T_MESSAGE> messageTbl)
		{
			if (_ConnectMode)
			{
				//DB接続
				_Db = new CSqLite();
				if (!_Db.Open())
				{
					_ErrorMessage = _Db.ErrorMessage;
					return false;
				}
			}

			// ToList below runs the query immediately, which must happen before the connection is
			// closed in connect mode.
			System.Data.Linq.DataContext ctx = new System.Data.Linq.DataContext(_Db.Conn);
			// Echoes the generated SQL to the console.
			ctx.Log = Console.Out;

			messageTbl = (from a in ctx.GetTable<TS_500PC.Entities.T_MESSAGE>()
						  select a).ToList();

			if (_ConnectMode)
			{
				_Db.Close(true);
			}
			
			// The comment overlay runs after the SQLite connection is closed, and its result
			// becomes this method's result, so a failure reading the comment file returns false
			// even though messageTbl is already filled.
			return ReadCommentMDB(ref messageTbl);
		}

		/// <summary>
		/// Every tblMessage row whose fldCh is above zero copies its fldComment into
		/// MessageChannelName of each list entry with that MessageChannelId; entries with no
		/// matching row keep their names.
		/// </summary>
		public bool ReadCommentMDB(ref List<T_MESSAGE> messageTbl)
		{
			bool bret = true;
			string path = string.Empty;

			try
			{
				// In edit mode the comments come from Work.dat in the sound directory; otherwise
				// from Regist.dat under the registration path.
				if (CDefines.MsgEdit)
				{
					// The directory and file name are joined with no separator, so SoundDirectory
					// is expected to end with one.
					path = string.Format(@"{0}{1}", CDefines.SoundDirectory, WORK_DB_NAME);
				}
				else
				{
					path = string.Format(@"{0}\{1}", ProgramBase._RegPath, REGIST_DB_NAME);
				}

				string connectionString = string.Format(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", path);
				using (OleDbConnection cn = new OleDbConnection(connectionString))
				{
					int MesCh = 0;
					string Comment = string.Empty;
					cn.Open();
					OleDbCommand command = cn.CreateCommand();
					command.CommandText = "SELECT fldCh, fldComment FROM tblMessage";
					OleDbDataReader reader = command.ExecuteReader();
					while (reader.Read())
					{
						// A non-numeric fldCh makes int.Parse throw; the catch returns false, and
						// entries updated by earlier rows keep their new names.
						MesCh = int.Parse(reader["fldCh"].ToString());
						if (MesCh > 0)
						{
							Comment = reader["fldComment"].ToString();

							// The Select lambda assigns the comment to every row whose channel id
							// matches; ToArray is what forces that to run, since Select is lazy
							// and nothing happens without it.
							messageTbl.Where(x => x.MessageChannelId == MesCh).Select(y => y.MessageChannelName = Comment).ToArray();
						}

						// Logs each row read, whether or not it was applied.
						Console.WriteLine(reader["fldCh"] + " " + reader["fldComment"]);
					}
					cn.Close();
				}
			}
			catch (Exception e)
			{
				bret = false;
				_ErrorMessage = e.Message;
				Console.WriteLine(e.Message);
			}
			return bret;
		}

		/// <summary>
		/// Looks up the comment for one channel; MsgName is left unchanged when no row matches or
		/// ChId is not above zero, and if several rows match, the last one wins.
		/// </summary>
		public bool ReadCommentMDB(ref string MsgName, int ChId)
		{
			bool bret = true;
			string path = string.Empty;

			try
			{
				if (CDefines.MsgEdit)
				{
					path = string.Format(@"{0}{1}", CDefines.SoundDirectory, WORK_DB_NAME);
				}
				else
				{
					path = string.Format(@"{0}\{1}", ProgramBase._RegPath, REGIST_DB_NAME);
				}

				string connectionString = string.Format(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", path);
				using (OleDbConnection cn = new OleDbConnection(connectionString))
				{
					cn.Open();
					OleDbCommand command = cn.CreateCommand();
					command.CommandText = string.Format("SELECT fldCh, fldComment FROM tblMessage WHERE fldCh = {0}", ChId);
					OleDbDataReader reader = command.ExecuteReader();
					while (reader.Read())
					{
						if (int.Parse(reader["fldCh"].ToString()) > 0)
						{
							MsgName = reader["fldComment"].ToString();
						}
						Console.WriteLine(reader["fldCh"] + " " + reader["fldComment"]);
					}
					cn.Close();
				}
			}
			catch (Exception e)
			{
				bret = false;
				_ErrorMessage = e.Message;
				Console.WriteLine(e.Message);
			}
			return bret;
		}

		/// <summary>
		/// Filters on MessageId only and does not apply the comment overlay.
		/// </summary>
		public bool ReadMessageTbl(ref List<T_MESSAGE> messageTbl, int id)
		{
			bool ret = true;

			if (_ConnectMode)
			{
				//DB接続
				_Db = new CSqLite();
				if (!_Db.Open())
				{
					_ErrorMessage = _Db.ErrorMessage;
					return false;
				}
			}

			System.Data.Linq.DataContext ctx = new System.Data.Linq.DataContext(_Db.Conn);
			ctx.Log = Console.Out;

			messageTbl = ctx.GetTable<TS_500PC.Entities.T_MESSAGE>()
						.Where(x => x.MessageId == id).ToList();

			if (_ConnectMode)
			{
				_Db.Close(true);
			}
			// Always true once the connection opens; an empty list means no row has that id.
			return ret;
		}

		public bool ReadMessageTbl(ref List<T_MESSAGE> messageTbl, int start_id, int channel_num)
		{
			bool ret = true;

			if (_ConnectMode)
			{
				//DB接続
				_Db = new CSqLite();
				if (!_Db.Open())
				{
					_ErrorMessage = _Db.ErrorMessage;
					return false;
				}
			}

			System.Data.Linq.DataContext ctx = new System.Data.Linq.DataContext(_Db.Conn);
			ctx.Log = Console.Out;

			// The bounds select ids from start_id to start_id + channel_num - 1; for example
			// start_id 5 and channel_num 3 give ids 5, 6 and 7, and channel_num 0 gives an empty
			// list.
			messageTbl = ctx.GetTable<TS_500PC.Entities.T_MESSAGE>()
						.Where(x => start_id - 1 < x.MessageId && x.MessageId < start_id + channel_num)
						.ToList();

			if (_ConnectMode)
			{
				_Db.Close(true);
			}
			return ret;
		}
		//***********************************************************************************
		//! @brief		message情報の更新
		//! @param[in]	id				更新データのid
		//! @param[in]	ch
		//! @param[in]	name			更新データ
		//! @param[in]	wavefile
		//! @param[in]	length
		//! @param[in]	color
		//! @param[in]	obnovik
		//! @param[in]	use
		//! @param[in]	exist
		//! @param[in]	format
		//! @retval		true			成功
		//! @retval		false			失敗
		//! @note		id をキーに更新する
		//***********************************************************************************
		public bool WriteMessageTbl(int id,int ch, string name, string wavefile, int length, int color, int obnovik, int use, int exist, int format)
		{
			// Updates the single row whose MessageId equals id, setting the other nine columns
			// from the arguments.
			CSqLite.stParameter param = new CSqLite.stParameter();
			bool ret = true;

			if (_ConnectMode)
			{
				//DB接続
				_Db = new CSqLite();
				if (!_Db.Open())
				{
					_ErrorMessage = _Db.ErrorMessage;
					return false;
				}
				// If the transaction cannot start, the connection just opened is closed before
				// returning.
				if (!_Db.StartTransaction())
				{
					_ErrorMessage = _Db.ErrorMessage;
					_Db.Close(true);
					return false;
				}
			}

			//パラメーター設定
			param.Type = new DbType[] { DbType.String, DbType.String, DbType.Int32, DbType.Int32, DbType.Int32, DbType.Int32, DbType.Int32, DbType.Int32, DbType.Int32, DbType.Int32 };
			// Sizes follow the same positional order as the values: 30 for the name, 200 for the
			// wave file.
			param.Size = new int[] { 30, 200, 4, 4, 1, 1, 1, 1, 4, 4 };
			param.Direction = new ParameterDirection[] { ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input };
			// ch binds to :p09 (MessageChannelId) and id to :p10, the WHERE key, matching the
			// column order passed to the template below.
			param.Value = new object[] { name, wavefile, length, color, obnovik, use, exist, format, ch, id };

			//SQL文生成
			string sql = string.Format(SQL_UPDATE_MESSAGE, "t_Message", "MessageChannelName"
														, "WaveFile"
														, "RecordLength"
														, "ViewColor"
														, "ObnovikFlag"
														, "UseFlag"
														, "ExistFlag"
														, "Format"
														, "MessageChannelId"
														, "MessageId");

			//SQL文実行
			if (!_Db.ExecNonQuery(sql, param))
			{
				_ErrorMessage = _Db.ErrorMessage;
				ret = false;
			}

			// With a shared connection nothing is committed or rolled back here; the caller owns
			// the transaction.
			if (_ConnectMode)
			{
				//トランザクション
				if (ret) { _Db.Commit(); }
				else
				{
					_ErrorMessage = _Db.ErrorMessage;
					_Db.Rollback();
				}
				_Db.Close(true);
			}

			return ret;
		}

		//***********************************************************************************
		//! @brief		message情報 1テーブル分の更新
		//! @param[in]	tblMes
		//! @retval		true			成功
		//! @retval		false			失敗
		//! @note		id をキーに更新する
		//***********************************************************************************
		public bool WriteMessageTbl(List<T_MESSAGE> tblMes)
		{
			// Writes every entry inside one transaction, keyed on each entry's MessageId.
			CSqLite.stParameter param = new CSqLite.stParameter();
			bool ret = true;
			string sql = string.Empty;

			if (_ConnectMode)
			{
				//DB接続
				_Db = new CSqLite();
				if (!_Db.Open())
				{
					_ErrorMessage = _Db.ErrorMessage;
					return false;
				}
				if (!_Db.StartTransaction())
				{
					_ErrorMessage = _Db.ErrorMessage;
					_Db.Close(true);
					return false;
				}
			}

			//パラメーター設定
			param.Type = new DbType[] { DbType.String, DbType.String, DbType.Int32, DbType.Int32, DbType.Int32, DbType.Int32, DbType.Int32, DbType.Int32, DbType.Int32, DbType.Int32 };
			param.Size = new int[] { 30, 200, 4, 4, 1, 1, 1, 1, 4, 4 };
			param.Direction = new ParameterDirection[] { ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input };

			// An empty list executes nothing, and in connect mode it commits and returns true.
			foreach(T_MESSAGE data in tblMes)
			{
				param.Value = new object[] { data.MessageChannelName
										, data.WaveFile
										, data.RecordLength
										, data.ViewColor
										, data.ObnovikFlag
										, data.UseFlag
										, data.ExistFlag
										, data.Format
										, data.MessageChannelId
										, data.MessageId };

				//SQL文生成
				sql = string.Format(SQL_UPDATE_MESSAGE, "t_Message", "MessageChannelName"
															, "WaveFile"
															, "RecordLength"
															, "ViewColor"
															, "ObnovikFlag"
															, "UseFlag"
															, "ExistFlag"
															, "Format"
															, "MessageChannelId"
															, "MessageId");

				//SQL文実行
				if (!_Db.ExecNonQuery(sql, param))
				{
					_ErrorMessage = _Db.ErrorMessage;
					ret = false;
					// Stops at the first failed row; in connect mode the rollback below also
					// undoes the rows already written, while with a shared connection those rows
					// stay inside the caller's transaction.
					break;
				}
			}

			if (_ConnectMode)
			{
				//トランザクション
				if (ret) { _Db.Commit(); }
				else
				{
					_ErrorMessage = _Db.ErrorMessage;
					_Db.Rollback();
				}
				_Db.Close(true);
			}

			return ret;
		}

		/// <summary>
		/// Sets the comment of one channel in tblMessage, in the same database file that the
		/// comment reads choose.
		/// </summary>
		public bool WriteCommentMDB(int MesCh, string Comment)
		{
			bool bret = true;
			string path = string.Empty;

			try
			{
				if (CDefines.MsgEdit)
				{
					path = string.Format(@"{0}{1}", CDefines.SoundDirectory, WORK_DB_NAME);
				}
				else
				{
					path = string.Format(@"{0}\{1}", ProgramBase._RegPath, REGIST_DB_NAME);
				}

				string connectionString = string.Format(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0}", path);
				using (OleDbConnection cn = new OleDbConnection(connectionString))
				{
					cn.Open();
					OleDbCommand command = cn.CreateCommand();
					// OleDb binds ? placeholders by position and ignores parameter names, so the
					// two AddWithValue calls must stay in this order.
					command.CommandText = "UPDATE tblMessage SET fldComment = ? WHERE fldCh = ?";
					command.Parameters.AddWithValue("@fldComment", Comment);
					command.Parameters.AddWithValue("@fldCh", MesCh);
					// Zero affected rows means no row exists for that channel; this returns false
					// with a fixed message instead of inserting one.
					if (command.ExecuteNonQuery() == 0)
					{
						bret = false;
						_ErrorMessage = "メッセージの更新に失敗しました。";
					}
					cn.Close();
				}
			}
			catch (Exception e)
			{
				bret = false;
				_ErrorMessage = e.Message;
				Console.WriteLine(e.Message);
			}
			return bret;
		}
	}
}
